/*
 * Gives the PlaneController a random new flight direction at random intervals of up to
 * timeToRethink seconds.
 */
using UnityEngine;

namespace  ZenriRo.WarOfPlanes
{
    public class TestRandomAI : MonoBehaviour
    {
        public float timeToRethink = 1.0f;
        private float currentTimeCounter;

        private PlaneController currentPlaneController;

        void Start()
        {
            currentPlaneController = GetComponent<PlaneController>();
        }

        void Update()
        {
            if (currentPlaneController == null)
                return;

            currentTimeCounter -= Time.deltaTime;

            if (currentTimeCounter < 0)  
            {
                // Float overload, so the next wait falls anywhere from 0 to timeToRethink.
                currentTimeCounter = UnityEngine.Random.Range(0, timeToRethink);

                // The int overload returns -1, 0 or 1; 0 is then mapped to -1, so the sign is -1
                // two times in three.
                float sign = UnityEngine.Random.Range(-1, 2);
                if (sign < Mathf.Abs(0.001f) )
                    sign = -1;

                Vector3 newDir = new Vector3(sign * UnityEngine.Random.Range(-1f, 2f), sign * UnityEngine.Random.Range(-1f, 1f), 0);
                newDir.Normalize();

                currentPlaneController.SetNewDirection(newDir);
            }
        }
    }
}
