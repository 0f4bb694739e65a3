/*
 * Creates popup windows from prefabs under "Popups" in Resources. Each public helper names a
 * prefab and passes text, callbacks and options to DrawPopUp. DrawPopUp instantiates the prefab
 * under the UI root, adds the ok and cancel callbacks to its PopUpWindow, and applies the
 * not-null-return flag and any timeout. The UI root is found by name first, falling back to the
 * first dfGUIManager in the scene. Helpers that return the PopUpWindow let callers adjust it
 * further.
 */
using UnityEngine;
using System;

namespace ZenriRo.WarOfPlanes
{
	public class PopUps : MonoBehaviour
	{
		/// <summary>
		/// The name GameObject.Find searches for; being public and static, it can be changed for
		/// every later popup.
		/// </summary>
		public static string uiRootName = "UI Root";

		private static GameObject InstantinateUIPrefabByName(string prefabName)
		{
			GameObject uiRoot = GameObject.Find(uiRootName);
			if (uiRoot == null) {
				// Used only when no object has that name; the found manager's game object becomes
				// the parent.
				uiRoot = (FindObjectOfType(typeof(dfGUIManager)) as dfGUIManager).gameObject;
			}
			
			GameObject popUpGameObject = null;
			// If neither lookup yields a root, nothing is created and null is returned.
			if (uiRoot != null) {
				popUpGameObject = Instantiate (Resources.Load(prefabName, typeof(GameObject))) as GameObject;
				// Parenting under the root puts the popup into the GUI hierarchy before
				// BringToFront and PerformLayout place it above other controls and lay it out.
				popUpGameObject.transform.parent = uiRoot.transform;
				popUpGameObject.SetActive(true);
				
				var dfControl = popUpGameObject.GetComponent<dfControl>();
				dfControl.BringToFront();
				dfControl.PerformLayout();
			}
			return popUpGameObject;
		}
		
		public static void DrawYesNoMsgBox(string	text, Action<string> okDelegate, Action nokDelegate = null)
		{
			DrawPopUp("Popups/YesNoPopup", text, okDelegate, nokDelegate, false);
		}

		public static void HCConvertMsgBox(string	text, Action<string> okDelegate, Action nokDelegate, float hcValue)
		{
			var popupWindow = DrawPopUp("Popups/HCConvertPopup", text, okDelegate, nokDelegate, false);
			// "{0:0}" rounds to a whole number, so 12.6 shows as "13".
			popupWindow.SetTextToOkButton(string.Format("{0:0}", hcValue));
		}

		public static void InfoMsgBox(string	text, Action<string> okDelegate = null)
		{
			DrawPopUp("Popups/InfoPopup", text, okDelegate, null, false);
		}

		public static void InfoMsgBoxTimed(string	text, Action<string> okDelegate, float secondsToShow)
		{	
			DrawPopUp("Popups/InfoPopup", text, okDelegate, null, false, secondsToShow);
		}


		public static void InputStringMsgBox(string	text, Action<string> okDelegate, Action nokDelegate = null, bool notNullReturn = true)
		{
			DrawPopUp("Popups/EnterTextPopup", text, okDelegate, nokDelegate, notNullReturn);
		}
		
		public static void OptionsWindow()
		{
			DrawPopUp("Popups/OptionsPopup", string.Empty, null, null, false);
		}

		public static void BankWindow()
		{
			DrawPopUp("Popups/BankPopup", string.Empty, null, null, false);
		}
		
		public static void WaitingPopup(string text, Action nokDelegate = null)
		{
			DrawPopUp("Popups/WaitingPopup", text, null, nokDelegate, false);
		}
		
		public static PopUpWindow WaitingPopupAutoCloseOff(string text, Action nokDelegate)
		{
			var popup = DrawPopUp("Popups/WaitingPopup", text, null, nokDelegate, false);
			// The timeout is set to 0 after DrawPopUp has run, and the window is returned so the
			// caller keeps a handle to it.
			popup.maxShowTime = 0;
			return popup;
		}
		
		public static void VictoryPopup(Action<string> okDelegate, Action nokDelegate)
		{
			DrawPopUp("Popups/VictoryPopup", string.Empty, okDelegate, nokDelegate, false);
		}

		public static void DrawPopup(Action<string> okDelegate, Action nokDelegate)
		{
			DrawPopUp("Popups/DrawPopup", string.Empty, okDelegate, nokDelegate, false);
		}

		public static void DefeatPopup(Action<string> okDelegate, Action nokDelegate)
		{
			DrawPopUp("Popups/DefeatPopup", string.Empty, okDelegate, nokDelegate, false);
		}

		public static void LevelUpPopup(string text, Action<string> okDelegate, Action nokDelegate)
		{
			DrawPopUp("Popups/LevelUpPopup", text, okDelegate, nokDelegate, false);
		}

		public static void FirstBattlePopup(string text, Action<string> okDelegate, Action nokDelegate)
		{
			DrawPopUp("Popups/FirstBattlePopup", text, okDelegate, nokDelegate, false);
		}

		public static void TutorialPopup(string text, Action<string> okDelegate)
		{
			DrawPopUp("Popups/TutorialPopup", text, okDelegate, null, false);
		}

		public static void TutorialPopup(string text, Action<string> okDelegate, Action nokDelegate)
		{
			DrawPopUp("Popups/TutorialPopup", text, okDelegate, nokDelegate, false);
		}
		
		public static void RateMePopup(Action<string> okDelegate, Action nokDelegate)
		{
			DrawPopUp("Popups/RateMePopup", string.Empty, okDelegate, nokDelegate, false);
		}
		
		private static PopUpWindow DrawPopUp(string prefabName, string text, Action<string> okDelegate, Action nokDelegate,
			bool requireNotNullReturn, float maxShowTime)
		{
			var popUp = InstantinateUIPrefabByName(prefabName);
			var popupWindow = popUp.GetComponent<PopUpWindow>();
			popupWindow.SetText(text);
			// The callbacks are added with +=, so a null argument adds nothing.
			popupWindow.okButtonPress += okDelegate;
			popupWindow.nokButtonPress += nokDelegate;
			popupWindow.RequireNotNullReturn(requireNotNullReturn);
			// Only a positive time overrides the prefab's own value: the -1 from the shorter
			// overload, or a 0 passed to InfoMsgBoxTimed, leaves it unchanged, while 3 sets it to
			// 3.
			if (maxShowTime > 0)
				popupWindow.maxShowTime = maxShowTime;
			return popupWindow;
		}

		private static PopUpWindow DrawPopUp(string prefabName, string text, Action<string> okDelegate, Action nokDelegate,
			bool requireNotNullReturn)
		{
			return DrawPopUp(prefabName, text, okDelegate, nokDelegate, requireNotNullReturn, -1);
		}	
	}
}
