/*
 * Wires the two buttons of an update prompt: exit quits the application, and update opens a
 * per-platform link and then quits. Handlers are attached at Start and detached at OnDestroy, each
 * only when its button is assigned.
 */
using UnityEngine;

	public class UpdateUI : MonoBehaviour
	{
        public dfButton exitButton;
        public dfButton updateButton;

        public string updateUrlAndroid = "http://game-updates.example";
        public string updateUrlIOS = "http://game-updates.example";
        public string updateUrlWindows = "http://game-updates.example";

		// Use this for initialization
		void Start ()
        {
            if (exitButton != null)
            {
                exitButton.MouseDown += OnExitClick;
            }

            if (updateButton != null)
            {
                updateButton.MouseDown += OnUpdateClick ;
            }
		}

        private void OnUpdateClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            //update and quit
            string updateUrl = updateUrlAndroid;
            // The Android link is the default, so every platform other than the iPhone and Windows
            // players gets it.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
                updateUrl = updateUrlIOS;
            else if (Application.platform == RuntimePlatform.WindowsPlayer)
                updateUrl = updateUrlWindows;
            Application.OpenURL(updateUrl);
            Application.Quit();
		}

        private void OnExitClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            Application.Quit();
        }

        void OnDestroy()
        {
            // These checks mirror Start, so only handlers that were attached get removed.
            if (exitButton != null)
            {
                exitButton.MouseDown -= OnExitClick;
            }

            if (updateButton != null)
            {
                updateButton.MouseDown -= OnUpdateClick;
            }
        }
        
        // Update is called once per frame
        void Update ()
        {
		
		}
	}
