/*
 * Checks two goal lists and the objects to protect each frame, setting latched win and loss flags,
 * and shows a centred button that resets time scale and loads a scene once either is set.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    public class WinConditionChecker : MonoBehaviour
    {
        public int _sceneIdxToLoad = -1;

        public GameObject[] objectsToDestroyPrimary;
        public GameObject[] objectsToDestroySecondary;

        public GameObject planeToSave;
        public GameObject[] objectsToSave;

        private bool gameWin;
        private bool gameLoose;

        void Start()
        {
        }

        void Update()
        {
            CheckWinConditions();
            CheckLooseCondition();
        }

        /// <summary>
        /// True only when the array is non-empty and every entry is null or inactive in the
        /// hierarchy; an empty array never counts as achieved.
        /// </summary>
        bool CheckGoal(GameObject[] objectsToDestroy)
        {
            int objectsDestoyed = 0;
            for (int index = 0; index < objectsToDestroy.Length; index++)
            {
                if (objectsToDestroy[index] == null ||
                    !objectsToDestroy[index].activeInHierarchy)
                    objectsDestoyed++;
            }

            if (objectsToDestroy.Length > 0 && objectsDestoyed == objectsToDestroy.Length)
                return true;

            return false;
        }

        /// <summary>
        /// Loss comes from the protected plane being missing or inactive, or from every object in
        /// objectsToSave being gone.
        /// </summary>
        void CheckLooseCondition()
        {
            if (planeToSave == null || planeToSave.activeInHierarchy == false ||
              CheckGoal(objectsToSave))
            {
                gameLoose = true;
            }
        }

        void CheckWinConditions()
        {
            if (CheckGoal(objectsToDestroyPrimary) == true ||
              CheckGoal(objectsToDestroySecondary) == true)
            {
                gameWin = true;
            }
        }

        void OnGUI()
        {
            // Reloads the current scene unless _sceneIdxToLoad is 0 or more.
            int levelIdx = Application.loadedLevel;

            if (_sceneIdxToLoad >= 0)
                levelIdx = _sceneIdxToLoad;

            if (gameWin == true)
            {
                if (GUI.Button(new Rect(Screen.width / 2 - 50, Screen.height / 2 - 40, 100, 80), "WIN!") == true)
                {
                    // Time.timeScale is global and carries over into the loaded scene, so normal
                    // speed is restored first.
                    Time.timeScale = 1.0f;

                    Application.LoadLevel(levelIdx);
                }
            }

            // Flags are never cleared, and a win in the same frame as a loss hides the loss
            // button.
            if (gameLoose == true && gameWin == false)
            {
                if (GUI.Button(new Rect(Screen.width / 2 - 50, Screen.height / 2 - 40, 120, 80), "You loose!") == true)
                {
                    Time.timeScale = 1.0f;

                    Application.LoadLevel(levelIdx);
                }
            }
        }
    }
}
