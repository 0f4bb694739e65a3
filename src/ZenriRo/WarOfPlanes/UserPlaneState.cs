/*
 * Tracks the selected plane's timed activity as a small state machine: Ready, Repairing, Upgrading
 * and NoActions. Starting a repair or upgrade sets an end time from the server clock, schedules a
 * local notification and saves. GetPlaneState finishes an expired timer when it is read, so
 * completion happens only when the state is next requested. State persists in PlayerPrefs under
 * the plane id plus "_state". Init binds the plane config that the repair, upgrade and save paths
 * read. cheaterCounter rises by 1 at a timer start and by 2 when an expired timer is found, if
 * server time is unreliable.
 */
using System;
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
	public class UserPlaneState{
		private PlaneState _currentState;
		private DateTime _stateEndTime;
		private bool _initialized = false;
		private string _currentPlaneId=string.Empty;
		private string _currentUpgradeIdInProgress=string.Empty;
		private string _appliedUpgrades = string.Empty;

		private PlaneCfg _currentPlaneConfig;
		private int _currentStateNotificationID=-1;

		public string appliedUpgradesIds{
			get{
				return _appliedUpgrades;
			}
		}
		
		/// <summary>
		/// Resets to Ready with no upgrades, then lets the saved values for this plane id override
		/// them, including the config's upgradeLevel; if nothing was saved, the reset values stay.
		/// </summary>
		public void Init(PlaneCfg planeCfg)
		 {
			_currentUpgradeIdInProgress = string.Empty;
			_appliedUpgrades = string.Empty;
			_currentState = PlaneState.Ready;
			_stateEndTime = DateTime.UtcNow;
			_currentPlaneId = planeCfg.id;
			_currentPlaneConfig = planeCfg;
			LoadFromPrefs();
			_initialized = true;
		}

		public PlaneState GetPlaneState(){
			UpdateStateToCurrentTime();
			return _currentState;
		}

		public void SetNoActions(){
			_currentState = PlaneState.NoActions;
		}
		
		/// <summary>
		/// Seconds left until the end time on the server clock, clamped to 0 once passed.
		/// </summary>
		public float GetRemainSecondsForState(){
			TimeSpan seconds = _stateEndTime - ServerTimeProvider.instance.GetTime();
			float remainSeconds = (float)seconds.TotalSeconds;
			if(remainSeconds < 0){
				remainSeconds = 0;
			}
			return remainSeconds;
		}

		//repair part
		public void StartRepair(){
			float repairTime = _currentPlaneConfig.repairTime;
			_currentState = PlaneState.Repairing;
			_stateEndTime = ServerTimeProvider.instance.GetTime().AddSeconds(repairTime);
			Debug.Log("Started repair at "+ServerTimeProvider.instance.GetTime().ToString()+" till "+_stateEndTime.ToString());

			if(!ServerTimeProvider.instance.IsTimeReliable()){
				Env.user.cheaterCounter += 1;
			}
			// The notification is set for the config's repairTime, cut to whole seconds.
			_currentStateNotificationID = LocalNotificationsManager.SendNotification(
					LocalizationUtil.Localize(UIGlobals.text_GameName), 
					LocalizationUtil.Localize(UIGlobals.text_NotificationRepairFinished), 
					(long)repairTime
					);
			SaveToPrefs();
		}
		
		/// <summary>
		/// Ends the repair now. The state becomes NoActions instead of Ready when the config
		/// reports no uninstalled upgrade left for the user's selected plane, and the scheduled
		/// notification is cancelled.
		/// </summary>
		public void FinishRepair( ){
			_stateEndTime = ServerTimeProvider.instance.GetTime();
			_currentState = PlaneState.Ready;
			
			var uninstalledUpgrades = Env.configs.GetFirstUninstalledUpgrades(Env.user.selectedPlane,Env.user.selectedPlaneState.appliedUpgradesIds,1);
			if(uninstalledUpgrades.Length <= 0){
				_currentState = PlaneState.NoActions;
			}
			SaveToPrefs();
			LocalNotificationsManager.CancelNotification(_currentStateNotificationID);
		}

		//upgrades
		private void UpdateStateToCurrentTime(){
			// Ready and NoActions run no timer, so there is nothing to finish or count.
			if(_currentState == PlaneState.Ready || _currentState == PlaneState.NoActions)return;
			
			float remainSeconds = GetRemainSecondsForState();
			
			// Finishing happens here rather than when the timer runs out, so completion waits
			// until the state is next read.
			if(remainSeconds <= 0){
				if(!ServerTimeProvider.instance.IsTimeReliable()){
					Env.user.cheaterCounter += 2;
				}
				if(_currentState == PlaneState.Upgrading){
					FinishCurrentUpgrade();
				}
				if(_currentState == PlaneState.Repairing){
					FinishRepair();
				}
			}
		}
		
		/// <summary>
		/// The config's upgradeLevel rises when the upgrade starts, not when it finishes, and is
		/// saved with the state.
		/// </summary>
		public void StartUpgrade(string upgradeId, float time){
			_currentUpgradeIdInProgress = upgradeId;
			float upgradeTime = time;
			_currentState = PlaneState.Upgrading;
			_stateEndTime = ServerTimeProvider.instance.GetTime().AddSeconds(upgradeTime);
			_currentPlaneConfig.upgradeLevel += 1;

			Debug.Log("Started upgrade: "+upgradeId+" at "+ServerTimeProvider.instance.GetTime().ToString()+" till "+_stateEndTime.ToString());
			
			if(!ServerTimeProvider.instance.IsTimeReliable()){
				Env.user.cheaterCounter += 1;
			}
			_currentStateNotificationID = LocalNotificationsManager.SendNotification(
					LocalizationUtil.Localize(UIGlobals.text_GameName), 
					LocalizationUtil.Localize(UIGlobals.text_NotificationUpgradeFinished), 
					(long)upgradeTime
					);
			SaveToPrefs();
		}
		
		/// <summary>
		/// Does nothing when no upgrade is in progress. Applied ids are joined with ";", so "u1"
		/// becomes "u1;u2". Afterwards the state is Ready, or NoActions when no uninstalled upgrade
		/// remains.
		/// </summary>
		public void FinishCurrentUpgrade()
		{
			if(string.IsNullOrEmpty(_currentUpgradeIdInProgress))return;
			
			if(_appliedUpgrades.Length>0){
				_appliedUpgrades+=";";
			}
			ApplyUpgrade(_currentUpgradeIdInProgress);
			_currentState = PlaneState.Ready;
			_currentUpgradeIdInProgress = string.Empty;
			
			var uninstalledUpgrades = Env.configs.GetFirstUninstalledUpgrades(Env.user.selectedPlane,Env.user.selectedPlaneState.appliedUpgradesIds,1);
			if(uninstalledUpgrades.Length <= 0){
				_currentState = PlaneState.NoActions;
			}
			SaveToPrefs();
			LocalNotificationsManager.CancelNotification(_currentStateNotificationID);
			
			UpdateUpgradePlaneAchievements();
		}
		
		public string GetCurrentUpgrade(){
			return _currentUpgradeIdInProgress;
		}
		
		/// <summary>
		/// Appends the in-progress id from the field; the caller adds the separator.
		/// </summary>
		private void ApplyUpgrade(string upgradeId){
			_appliedUpgrades += _currentUpgradeIdInProgress;
		}
		
		//SAVE LOAD
		private void SaveToPrefs(){
			string savePrefix = _currentPlaneId+"_state";
			PlayerPrefs.SetString(savePrefix+"_currentState", _currentState.ToString());
			PlayerPrefs.SetString(savePrefix+"_currentUpgradeIdInProgress", _currentUpgradeIdInProgress);
			PlayerPrefs.SetString(savePrefix+"_appliedUpgrades", _appliedUpgrades);
			// The end time is stored as text in the default DateTime format and read back with
			// TryParse. A failed parse gives DateTime.MinValue, which reads as an expired timer.
			PlayerPrefs.SetString(savePrefix+"_stateEndTime", _stateEndTime.ToString());
			PlayerPrefs.SetInt(savePrefix+"_currentStateNotificationID", _currentStateNotificationID);
			PlayerPrefs.SetInt(savePrefix+"_planeUpgradeLevel", _currentPlaneConfig.upgradeLevel);
			PlayerPrefs.Save();
		}
		
		/// <summary>
		/// Returns false and changes nothing when this plane has no saved state.
		/// </summary>
		private bool LoadFromPrefs(){
			string savePrefix = _currentPlaneId+"_state";
			if(!PlayerPrefs.HasKey( savePrefix+"_currentState" ))
			{
				return false;
			}
			
			_currentState = ParsePlaneStateString( PlayerPrefs.GetString(savePrefix+"_currentState") );
			_currentUpgradeIdInProgress = PlayerPrefs.GetString(savePrefix+"_currentUpgradeIdInProgress");
			_appliedUpgrades = PlayerPrefs.GetString(savePrefix+"_appliedUpgrades");
			_currentStateNotificationID = PlayerPrefs.GetInt(savePrefix+"_currentStateNotificationID");
			_currentPlaneConfig.upgradeLevel = PlayerPrefs.GetInt(savePrefix+"_planeUpgradeLevel");
			DateTime.TryParse(PlayerPrefs.GetString(savePrefix+"_stateEndTime"),out _stateEndTime);
			return true;
		}
		
		private void UpdateUpgradePlaneAchievements(){
			AchievementsController.instance.AddToAchievement("upgrade_1_time",1);
			AchievementsController.instance.AddToAchievement("upgrade_3_time",1);
		}
		
		/// <summary>
		/// Maps the enum names written by SaveToPrefs back to values; any other text becomes Ready.
		/// </summary>
		private PlaneState ParsePlaneStateString( string text )
		{
			switch( text ){
				case "Ready":return PlaneState.Ready;
				case "Repairing":return PlaneState.Repairing;
				case "Upgrading":return PlaneState.Upgrading;
				case "NoActions":return PlaneState.NoActions;
			}
			return PlaneState.Ready;
		}
	}
}
