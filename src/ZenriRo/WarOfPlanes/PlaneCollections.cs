/*
 * Holds the plane prefabs that SpawnPoint picks from by model index.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    public class PlaneCollections : MonoBehaviour
    {

        public GameObject[] planes;


        public GameObject GetPlaneByIndex(int index)
        {
            if (planes.Length == 0)
            {
                Debug.LogError("PlaneCollections.GetPlaneByIndex - planes[] array is empty ");
                return null;
            }

            // An index outside the array falls back to the first plane: with three planes, index 5
            // or -1 returns planes[0].
            if (index >= planes.Length ||
                index < 0)
            {
                index = 0;
                Debug.LogError("PlaneCollections.GetPlaneByIndex - index out of range ");
            }

            return planes[index];
        }
    }
}
