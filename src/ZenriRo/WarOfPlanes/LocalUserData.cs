/*
 * Holds the local player's profile and persists it to PlayerPrefs under the "LocalUser_" key
 * prefix. Most setters write the field, save the whole profile and then raise a change event, so
 * one assignment writes all stored values. Hard currency is not stored here; it is read from and
 * written to Unibiller balances. Loading checks a stored checksum from GetPlayerHash and falls
 * back to SetDefaultValues when it differs or nothing is saved. The spend and speed-up methods
 * report through success and failed callbacks, some only after the player answers a popup.
 */
using UnityEngine;
using System;

namespace ZenriRo.WarOfPlanes
{
	public class LocalUserData {
		
		public const string hardCurrencyName = "crystal";
		
		private string _name = string.Empty;
		public event Action<string> NameChanged;
		public string name {
			get { 
				return _name; 
			}
			set {
				_name=value;
				SaveToPreferences();
				if( NameChanged != null ) 
					NameChanged( _name );
			}
		}
		
		private PlaneCfg _selectedPlane;
		public event Action<PlaneCfg> SelectedPlaneChanged;
		/// <summary>
		/// Raises SelectedPlaneChanged before the plane state is re-initialised, so handlers still
		/// see the previous state. The state object is created on first use, and Init reads the
		/// value's id, so a null plane throws after the event.
		/// </summary>
		public PlaneCfg selectedPlane{
			get { return _selectedPlane; } 
			set {
				_selectedPlane = value;
				if(SelectedPlaneChanged!=null)SelectedPlaneChanged(value);
				if(_selectedPlaneState==null)_selectedPlaneState=new UserPlaneState();
				_selectedPlaneState.Init(_selectedPlane);
			}
		}
		
		private UserPlaneState _selectedPlaneState;
		public UserPlaneState selectedPlaneState{
			set{}
			get{return _selectedPlaneState;}
		}

		/// <summary>
		/// Reads and writes the Unibiller balance for hardCurrencyName. The setter credits or
		/// debits the difference: a balance of 30 set to 20 debits 10. The event gets the requested
		/// value.
		/// </summary>
		public int hcAmount {
			get { 
				return (int)Unibiller.GetCurrencyBalance( hardCurrencyName );  
			} 
			set {
				Debug.Log("set hcAmount = "+value);
				int diff = value - (int)Unibiller.GetCurrencyBalance( hardCurrencyName );
				if(diff < 0){
					Unibiller.DebitBalance(hardCurrencyName,-diff);
				}
				else{
					Unibiller.CreditBalance(hardCurrencyName,diff);
				}
				if( HCAmountChanged != null )
					HCAmountChanged( value );
			}
		}
		public event Action<float> HCAmountChanged;
		
		private int _scAmount;
		public int scAmount {
			get { 
				return _scAmount;
			} 
			set {
				_scAmount = value;
				SaveToPreferences();
				if( SCAmountChanged != null ) 
					SCAmountChanged( value );
			}
		}
		public event Action<float> SCAmountChanged;
		
		private int _level=-1;
		public int level {
			get { 
				return _level;
			}
			set {
				// Besides saving and raising LevelChanged, every assignment reports a level-up to
				// analytics and updates the level achievements, even when the value is unchanged.
				_level = value;
				SaveToPreferences();
				if( LevelChanged != null )
					LevelChanged(value);
				//analytics
				Env.analytic.LevelUpEvent(_level);
				UpdateLevelUpAchievements(_level);
			}
		}
		public event Action<int> LevelChanged;
		
		private float _currentXP;
		public float currentXP {
			get { 
				return _currentXP;
			}
			set {
				_currentXP = value;
				SaveToPreferences();
				// Level-ups earned by the new XP are applied, with their own saves and events,
				// before CurrentXPChanged fires.
				UpdatePlayerLevelByXP();
				if( CurrentXPChanged != null )
					CurrentXPChanged( value );
			}
		}
		public event Action<float> CurrentXPChanged;
		
		private string _selectedPlaneId = string.Empty;
		/// <summary>
		/// The selected plane's id, which SetDefaultValues seeds from startPlaneID; it is saved
		/// under the "selectedPlaneIndex" key.
		/// </summary>
		public string selectedPlaneId {
			get { 
				return _selectedPlaneId;
			}
			set {
				_selectedPlaneId = value;
				SaveToPreferences();
				if( SelectedPlaneIdChanged != null ) 
					SelectedPlaneIdChanged( value );
			}
		}
		public event Action<string> SelectedPlaneIdChanged;
		
		private float _victoryPointsAmount;
		public float victoryPointsAmount {
			get { 
				return _victoryPointsAmount;
			}
			set {
				_victoryPointsAmount = value;
				SaveToPreferences();
				if( VictoryPointsAmountChanged != null ) 
					VictoryPointsAmountChanged( value );
			}
		}
		public event Action<float> VictoryPointsAmountChanged;

		private float _pvpRating;
		public float pvpRating {
			get { 
				return _pvpRating;
			} 
			set {
				_pvpRating = value;
				SaveToPreferences();
				if( PvPRatingChanged != null ) 
					PvPRatingChanged( value );
			}
		}
		public event Action<float> PvPRatingChanged;
		
		private string _rankName="#rank_novice";
		public string rankName {
			get { 
				return _rankName;
			}
			set {
				_rankName = value;
				SaveToPreferences();
				if( RankNameChanged != null ) 
					RankNameChanged( value );
			}
		}
		public event Action<string> RankNameChanged;

		private int _winCount;
		public int winCounts {
			get { 
				return _winCount;
			}
			set {
				_winCount = value;
				SaveToPreferences();
				if( WinCountChanged != null ) 
					WinCountChanged( value );
			}
		}
		public event Action<int> WinCountChanged;
		
		private int _loseCount;
		public int loseCount {
			get { 
				return _loseCount;
			}
			set {
				_loseCount = value;
				SaveToPreferences();
				if( LoseCountChanged != null ) 
					LoseCountChanged( value );
			}
		}
		public event Action<int> LoseCountChanged;
		public int cheaterCounter=0;

		/// <summary>
		/// Time of the last first-win-of-day reward. OLE Automation date zero lies far in the past,
		/// so the first check always passes.
		/// </summary>
		private DateTime _winOfADayTime = DateTime.FromOADate(0);
		/// <summary>
		/// Owned plane ids separated by comma and space, built by AddUserPlane.
		/// </summary>
		private string _usersPlanes=string.Empty;
		
		private string _savePrefix = "LocalUser_";
		private float _dayIntervalInSeconds = 64800f;

		public event Action<string> PlaneAddedToUser;
		
		/// <summary>
		/// Writes every stored field, plus a checksum computed from the current values, then writes
		/// PlayerPrefs to disk.
		/// </summary>
		public void SaveToPreferences(){
			
			PlayerPrefs.SetString(_savePrefix+"name", _name);
			PlayerPrefs.SetString(_savePrefix+"selectedPlaneIndex", _selectedPlaneId);
			PlayerPrefs.SetInt(_savePrefix+"level", _level);
			PlayerPrefs.SetInt(_savePrefix+"scAmount", _scAmount);
			PlayerPrefs.SetFloat(_savePrefix+"currentXP", _currentXP);
			PlayerPrefs.SetFloat(_savePrefix+"pvpRating", _pvpRating);
			PlayerPrefs.SetFloat(_savePrefix+"victoryPointsAmount", _victoryPointsAmount);
			PlayerPrefs.SetString(_savePrefix+"rankName", _rankName);
			PlayerPrefs.SetString(_savePrefix+"usersPlanes", _usersPlanes);
			PlayerPrefs.SetInt(_savePrefix+"winCount",_winCount);
			PlayerPrefs.SetInt(_savePrefix+"loseCount",_loseCount);
			PlayerPrefs.SetString(_savePrefix+"winOfADayTime",_winOfADayTime.ToString());
			PlayerPrefs.SetInt(_savePrefix+"_cc",cheaterCounter);

			PlayerPrefs.SetInt(_savePrefix+"_sh",GetPlayerHash());
			PlayerPrefs.Save();
		}
		/// <summary>
		/// A missing "name" key means nothing was saved, so defaults are written. Otherwise fields
		/// are set directly, without events or saves, and if the recomputed checksum differs from
		/// the stored one, every value is reset to defaults.
		/// </summary>
		public void LoadFromPreferences(){
			if(!PlayerPrefs.HasKey(_savePrefix+"name")){
				Debug.Log("No data saved for "+_savePrefix+"name");
				SetDefaultValues();
				return;
			}
			
			_name = PlayerPrefs.GetString(_savePrefix+"name");
			_selectedPlaneId = PlayerPrefs.GetString(_savePrefix+"selectedPlaneIndex");
			_level = PlayerPrefs.GetInt(_savePrefix+"level");
			_scAmount = PlayerPrefs.GetInt(_savePrefix+"scAmount");
			_currentXP = PlayerPrefs.GetFloat(_savePrefix+"currentXP");
			_pvpRating = PlayerPrefs.GetFloat(_savePrefix+"pvpRating");
			_victoryPointsAmount = PlayerPrefs.GetFloat(_savePrefix+"victoryPointsAmount");
			_rankName = PlayerPrefs.GetString(_savePrefix+"rankName");
			_usersPlanes = PlayerPrefs.GetString(_savePrefix+"usersPlanes");
			_winCount = PlayerPrefs.GetInt(_savePrefix+"winCount");
			_loseCount = PlayerPrefs.GetInt(_savePrefix+"loseCount");
			// If parsing fails, TryParse leaves DateTime.MinValue.
			DateTime.TryParse(PlayerPrefs.GetString(_savePrefix+"winOfADayTime"),out _winOfADayTime);
			cheaterCounter = PlayerPrefs.GetInt(_savePrefix+"_cc");

			int loadedHash = PlayerPrefs.GetInt(_savePrefix+"_sh");

			if(loadedHash != GetPlayerHash()){
				SetDefaultValues();
			}
		}

		/// <summary>
		/// Checksum: sc plus XP plus rating plus the length of the owned-planes string plus
		/// cheaterCounter, divided by level and floored. For example, 100 + 50 + 1500 + 5 + 0 at
		/// level 2 is 1655 / 2 = 827.5, stored as 827.
		/// </summary>
		private int GetPlayerHash(){
			int usersPlanesLength = 0;
			if(_usersPlanes!=null){
				usersPlanesLength = _usersPlanes.Length;
			}
			int playerHash = Mathf.FloorToInt((_scAmount+_currentXP+_pvpRating+usersPlanesLength+cheaterCounter)/_level);
			return playerHash;
		}

		/// <summary>
		/// Each addition goes through its property, so every reward is saved or credited and raises
		/// its event; the XP reward may also raise the level.
		/// </summary>
		public void GetRewardsForFirstBattle(){
			currentXP += Env.configs.globals.xpForFirstBattle;
			scAmount += Env.configs.globals.scForFirstBattle;
			hcAmount += Env.configs.globals.hcForFirstBattle;
		}

		/// <summary>
		/// Returns true and records the server time when at least _dayIntervalInSeconds (18 hours)
		/// have passed since the stored time. It also returns true when the key was never saved,
		/// which matters only when the interval has not passed, since the recording path saves
		/// first.
		/// </summary>
		public bool IsFirstWinOfADay(){
			bool retVal = false;
			TimeSpan lastConnectionDifference = ServerTimeProvider.instance.GetTime() - _winOfADayTime;
			float totalSecondsFromLastConnection = (float)lastConnectionDifference.TotalSeconds;
			if(totalSecondsFromLastConnection >= _dayIntervalInSeconds){
				_winOfADayTime = ServerTimeProvider.instance.GetTime();
				SaveToPreferences();
				retVal = true;
			}
			if(!PlayerPrefs.HasKey(_savePrefix+"winOfADayTime")){
				retVal = true;
			}
			Debug.Log("IsFirstWinOfADay _winOfADayTime "+_winOfADayTime.ToString()+" retVal "+retVal);
			return retVal;
		}

		/// <summary>
		/// Every reward entry whose xpRequired is below the current XP and whose level is above the
		/// current level pays out, because level only changes after the loop. The target level is
		/// the last such entry in list order: at level 1, with entries for levels 2 and 3 both
		/// passed, both pay and the level becomes 3.
		/// </summary>
		public void UpdatePlayerLevelByXP(){
			int requiredLevel = level;
			foreach(RewardCfg r in Env.configs.rewards){
				if(r.xpRequired < currentXP && r.level > level){
					scAmount += r.scReward;
					hcAmount += r.hcReward;
					requiredLevel = r.level;
					Env.analytic.LevelUpIncomeEvent(r.level,r.scReward,r.hcReward);
				}
			}
			
			if(requiredLevel != level){
				level = requiredLevel;
			}
		}
		
		/// <summary>
		/// Appends ", " and the id, so "p1" becomes "p1, p2", then notifies and saves.
		/// </summary>
		public void AddUserPlane(string planeId){
			_usersPlanes += string.Format("{0}{1}",", ",planeId);
			if(PlaneAddedToUser!=null)PlaneAddedToUser(planeId);
			SaveToPreferences();
		}
		
		/// <summary>
		/// Splits on spaces, commas and other separators, so "p1, p2" gives "p1", "" and "p2"; the
		/// id must match one piece exactly.
		/// </summary>
		public bool IsPlaneBelongToUser(string planeId){
			char[] charsToTrim = {' ',',','"',';','\t','\n'};
			string[] res = _usersPlanes.Split(charsToTrim);
			for(int i = 0;i<res.Length;++i){
				if(res[i]==planeId)return true;
			}
			return false;
		}
		
		/// <summary>
		/// When SC falls short, the shortfall is offered for conversion from HC. On success SC is
		/// set to 0, because the conversion covers the rest of the cost: with 40 SC and a cost of
		/// 100, 60 SC is converted.
		/// </summary>
		public void SpendSC( int amount, Action success, Action failed ){
			if( amount > _scAmount )
			{
				int requiredHC = amount - _scAmount;
				ConvertHCtoSC( requiredHC, true, () => {
					scAmount = 0;
					if( success != null ) success();
				}, failed );
			} else {
				scAmount-=amount;
				if( success != null ) success();
			}
		}
		
		/// <summary>
		/// With too little HC, opens the bank window and calls failed; nothing is deducted.
		/// </summary>
		public void SpendHC( int amount, Action success, Action failed ){
			if( amount > hcAmount )
			{
				PopUps.BankWindow();
				if( failed != null ) failed();
			} else {
				hcAmount-=amount;
				if( success != null ) success();
			}
		}
		
		public void SpeedUp( float seconds, Action success, Action failed )
		{
			ConvertHCtoTime( seconds, success, failed );
		}
		
		/// <summary>
		/// Charges the speed-up price with no confirmation popup. With too little HC it goes
		/// through SpendHC, which opens the bank window and fails.
		/// </summary>
		public void ForceSpeedUp( float seconds, Action success, Action failed )
		{
			int hcAmount = GetSpeedUpPrice(seconds);
			if(hcAmount > this.hcAmount)
			{
				SpendHC(hcAmount,success,failed);
			}
			else
			{
				this.hcAmount -= hcAmount;
				if(success!=null)success();
			}
		}
		
		/// <summary>
		/// Minutes divided by log10 of the minutes (raised to at least 1), times hcForMinute, at
		/// least 1 and truncated. With hcForMinute 1, 6000 s is 100 min, log 2, price 50; 300 s is
		/// 5 min, log raised to 1, price 5.
		/// </summary>
		public int GetSpeedUpPrice(float seconds){
			float secondsInMinutes = seconds / 60;
			float logMinute = Mathf.Log10(secondsInMinutes);
			if(logMinute < 1) logMinute = 1;
			float result = secondsInMinutes/logMinute*Env.configs.globals.hcForMinute;
			if(result < 1) result = 1;
			return (int)result;
		}

		private void ConvertHCtoSC( int scAmountToConvert, bool spendImmediatly, Action success, Action failed ){
			float rate = Env.configs.globals.scForHCConversionRate;
			// HC needed is the SC divided by the conversion rate, rounded, plus one: 60 SC at rate
			// 10 costs 7 HC.
			int requiredHC = Mathf.RoundToInt(scAmountToConvert / rate) + 1;
			
			PopUps.HCConvertMsgBox( 
				LocalizationUtil.Localize(UIGlobals.text_ConvertHCtoSC)+
				"\n [color #AAAAFF] "+scAmountToConvert+" [sprite \""+UIGlobals.icon_SC+"\"][/color]  "+
				LocalizationUtil.Localize(UIGlobals.text_ConvertHCtoSC_End), 
				(returnValue) => {
					// The balance is checked again when the player confirms; if HC is now short,
					// SpendHC opens the bank and reports failure.
					if(requiredHC > hcAmount){
						SpendHC(requiredHC,success,failed);
					}else{
						hcAmount -= requiredHC;
						// When the caller spends the SC straight away, it is not credited here.
						if( !spendImmediatly )
							scAmount += scAmountToConvert;
						if( success != null ) 
							success(  );
						Env.analytic.HCConversionEvent(requiredHC,scAmountToConvert);
					}
				}, 
				() => {
					if( failed != null ) 
						failed(  );
				},
				requiredHC
				);
		}
		
		/// <summary>
		/// Same confirm flow as ConvertHCtoSC, priced by GetSpeedUpPrice; on confirmation it only
		/// deducts HC and calls success.
		/// </summary>
		private void ConvertHCtoTime( float secondsToConvert, Action success, Action failed ){
			int requiredHC = GetSpeedUpPrice(secondsToConvert);
			string beautyString = ServerTimeProvider.GetBeautyStringForSeconds(secondsToConvert);

			PopUps.HCConvertMsgBox( 
				LocalizationUtil.Localize(UIGlobals.text_ConvertHCtoTime)+
				"\n [color #AAAAFF] "+beautyString+"[/color]  "+
				LocalizationUtil.Localize(UIGlobals.text_ConvertHCtoTime_End), 
				(returnValue) => {
					if(requiredHC > hcAmount){
						SpendHC(requiredHC,success,failed);
					}else{
						hcAmount -= requiredHC;
						if( success != null ) success(  );
					}
				}, 
				() => {
					if( failed != null ) failed(  );
				},
				requiredHC
			);
		}
		
		/// <summary>
		/// Fields are set directly, so no change events fire, except hard currency: it goes through
		/// hcAmount, which moves the Unibiller balance to startHC and raises HCAmountChanged. One
		/// save at the end writes the new checksum.
		/// </summary>
		public void SetDefaultValues(){
			Debug.Log("Use default params for user");
			_name = string.Empty;
			_level = 1;
			// Starting XP is the first reward entry's threshold, so rewards needs at least one
			// entry.
			_currentXP = Env.configs.rewards[0].xpRequired;
			cheaterCounter = 0;

			_rankName = "#rank_novice";
			_selectedPlaneId = Env.configs.globals.startPlaneID;
			hcAmount = Env.configs.globals.startHC;
			_scAmount = Env.configs.globals.startSC;
			_pvpRating = 1500;
			_victoryPointsAmount = 0;
			_winCount = 0;
			_loseCount = 0;
			_usersPlanes = Env.configs.globals.startPlaneID;
			_winOfADayTime = DateTime.FromOADate(0);
			SaveToPreferences();
		}
		
		/// <summary>
		/// Sends the current level to each level achievement; skipped when no
		/// AchievementsController instance exists.
		/// </summary>
		private void UpdateLevelUpAchievements(int level){
			if( AchievementsController.instance == null )
			{
				return;
			}
			
			AchievementsController.instance.UpdateAchievement( "get_level_2", level );
			AchievementsController.instance.UpdateAchievement( "get_level_3", level );
			AchievementsController.instance.UpdateAchievement( "get_level_5", level );
			AchievementsController.instance.UpdateAchievement( "get_level_10", level );
		}
	}
}
