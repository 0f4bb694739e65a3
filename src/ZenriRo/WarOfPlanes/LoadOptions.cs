/*
 * At scene start, applies the saved options: music and sound muting, local notifications and the
 * localization language.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
	public class LoadOptions : MonoBehaviour 
	{
		public bool useForceLocale = false;
		public string forceLocale = "English";	

		// Use this for initialization
		void Start () 
		{
			SetCurrentOptions();	
		}
		
		// Update is called once per frame
		void Update () 
		{
		
		}
		
		/// <summary>
		/// Each setting is applied only when its key exists, so with no saved value the sound and
		/// notification managers keep their own state. A stored 0 or 1 means off or on.
		/// </summary>
		void SetCurrentOptions()
		{
			if (PlayerPrefs.HasKey("MusicOn")){
				SoundManager.MuteMusic(!UtilsTools.IntToBool(PlayerPrefs.GetInt("MusicOn")));
			}
			
			if (PlayerPrefs.HasKey("SoundOn")){
				SoundManager.MuteSFX(!UtilsTools.IntToBool(PlayerPrefs.GetInt("SoundOn")));
			}
			
			if (PlayerPrefs.HasKey("NotificationsOn")){
				if (UtilsTools.IntToBool(PlayerPrefs.GetInt("NotificationsOn"))){
					LocalNotificationsManager.EnableNotifications();
				}else{
					LocalNotificationsManager.DisableNotifications();
				}
			}

			// Priority runs force flag, then saved Locale, then system language. Example: with no
			// saved key and an English system, "English" is used unless useForceLocale is set.
			string locale;
			if (PlayerPrefs.HasKey("Locale")){
				locale = PlayerPrefs.GetString("Locale");	
				Debug.Log("Language in preferences is: " + locale);
			}else{
				locale = Application.systemLanguage.ToString();	
				Debug.Log("System language is: " + locale);
			}

			if (useForceLocale) { 
				locale = forceLocale;
				Debug.Log("Using force locale: " + locale);
			}
			
			Debug.Log("Trying language for localization : " + locale);	
			UIGlobals.SetSupportedLocalization(locale);
			Debug.Log("Loaded language for localization : " + UIGlobals.currentLocalizationCode.ToString());	
		}
		
		
	}
}
