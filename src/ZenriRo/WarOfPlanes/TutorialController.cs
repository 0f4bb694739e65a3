using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    public class TutorialController
    {
        private const string _savePrefix = "LocalUser_tutorial_";

        /// <summary>
        /// Shows the tutorial popup of a step the first time the step comes; later calls do nothing.
        /// </summary>
        public static void ShowTutorialForStep(TutorialStep step)
        {
            if (PlayerPrefs.GetInt(_savePrefix + step) != 0)
                return;
            PlayerPrefs.SetInt(_savePrefix + step, 1);
            PlayerPrefs.Save();
            Env.analytic.TutorialStepEvent(step.ToString());
            PopUps.TutorialPopup(LocalizationUtil.Localize("#tutorial_" + step.ToString().ToLower()), null);
        }
    }
}
