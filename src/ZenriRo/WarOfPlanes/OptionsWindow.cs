/*
 * Options screen. Start shows the saved values in the music, sound and notification checkboxes and
 * then subscribes handlers. Each toggle applies the change immediately and saves it to PlayerPrefs
 * as 0 or 1, under the same keys LoadOptions reads. Start also shows the first connected gamepad's
 * name, if there is one.
 */
using UnityEngine;


namespace ZenriRo.WarOfPlanes
{
	public class OptionsWindow : MonoBehaviour 
	{
		public dfCheckbox soundCheckBox;
		public dfCheckbox musicCheckBox;
		public dfCheckbox notificationsCheckBox;
		public dfLabel gamepadInfoLabel;

		// Use this for initialization
		void Start ()
		{
			// Handlers are attached, and detached in OnDestroy, only when all three boxes are set.
			if (musicCheckBox != null && soundCheckBox != null && notificationsCheckBox != null)
			{
				// Runs before subscribing, so showing the saved values fires no handler; the
				// options are already applied at scene start by LoadOptions.
				SetCurrentOptions();
				
				musicCheckBox.CheckChanged += OnMusicToggle;
				soundCheckBox.CheckChanged += OnSoundToggle;
				notificationsCheckBox.CheckChanged += OnNotificationsToggle;
			}
			// Runs even when the checkboxes are missing, but it needs gamepadInfoLabel to be set.
			CheckForGamepads();
			
		}
		
		// Update is called once per frame
		void Update () 
		{
		
		}
		
		void OnDestroy()
		{
			if (musicCheckBox != null && soundCheckBox != null && notificationsCheckBox != null)
			{
				musicCheckBox.CheckChanged -= OnMusicToggle;
				soundCheckBox.CheckChanged -= OnSoundToggle;
				notificationsCheckBox.CheckChanged -= OnNotificationsToggle;
			}
		}
		
		
		/// <summary>
		/// The label stays hidden unless at least one joystick name is reported. Only the first
		/// name is shown, as "gamepad: name ".
		/// </summary>
		void CheckForGamepads()
		{
			gamepadInfoLabel.IsVisible = false;
			string[] joystickslist = Input.GetJoystickNames();
			if (joystickslist.Length > 0 ){
				gamepadInfoLabel.IsVisible = true;
				string gamepadName = joystickslist[0];
				gamepadInfoLabel.Text =  string.Format("gamepad: {0} ", gamepadName);
			}				
		
		}
		
		/// <summary>
		/// All three boxes default to checked, so a missing key reads as on.
		/// </summary>
		void SetCurrentOptions()
		{
			musicCheckBox.IsChecked = true;
			soundCheckBox.IsChecked = true;
			notificationsCheckBox.IsChecked = true;
			
			if (PlayerPrefs.HasKey("MusicOn")){
				musicCheckBox.IsChecked = IntToBool(PlayerPrefs.GetInt("MusicOn"));
			}
			
			if (PlayerPrefs.HasKey("SoundOn")){
				soundCheckBox.IsChecked = IntToBool(PlayerPrefs.GetInt("SoundOn"));
			}			
			
			if (PlayerPrefs.HasKey("NotificationsOn")){
				notificationsCheckBox.IsChecked = IntToBool(PlayerPrefs.GetInt("NotificationsOn"));
			}	
		}
		
		/// <summary>
		/// Only 1 maps to true. Any other stored value, for example 2, reads as off.
		/// </summary>
		bool IntToBool(int val)
		{
			if (val == 0)
				return false;
			
			if (val == 1) 
				return true;
			return false;
		}
		
		int BoolToInt(bool val)
		{
			if (val == false) 
				return 0;
			if (val == true) 
				return 1;
			return 0;
		}
		
		/// <summary>
		/// A checked box means music on, so the negation is passed to mute.
		/// </summary>
		void OnMusicToggle( dfControl control, bool  toogle )
		{
			Debug.Log("Music toogled to " + toogle);
			SoundManager.MuteMusic(!toogle);
			PlayerPrefs.SetInt("MusicOn", BoolToInt(toogle));
		}
		
		void OnSoundToggle( dfControl control, bool toogle )
		{
			Debug.Log("Sound toogled to " + toogle);	
			SoundManager.MuteSFX(!toogle);
			PlayerPrefs.SetInt("SoundOn", BoolToInt(toogle));
		}
				
		void OnNotificationsToggle( dfControl control, bool toogle )
		{
			Debug.Log("Notificatios toogled to " + toogle);
			if (toogle){
				LocalNotificationsManager.EnableNotifications();
			}else{
				LocalNotificationsManager.DisableNotifications();
			}
			
			PlayerPrefs.SetInt("NotificationsOn", BoolToInt(toogle));
		}
				
		
	}
}
