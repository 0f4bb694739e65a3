/*
 * Drives the planes shop screen: it shows the player's stats, lets the player page through
 * configured planes, and buys, upgrades, repairs or speeds up the selected plane before starting a
 * battle. Binder_OnBindFinished looks up every scene control and then selects the last plane
 * played, and every later refresh writes to those cached controls. UpdateInfoForSelectedPlane
 * turns the selected plane's stored state into the shared _selectedPlaneState field, and the Play
 * and action buttons branch on it. User events (currency, XP, level, name) update the top panel
 * live. Levelling up runs through CheckIsLevelUp, which compares against _previousLevel to decide
 * whether to show the level-up popup.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using SmartBinder.Unity.DFGUI;
using SmartBinder.Unity;
using ZenriRo.UnityExtentions;

namespace ZenriRo.WarOfPlanes
{
	/// <summary>
	/// Holds the shop's view state in fields. It must be bound before most methods run, because
	/// they dereference controls cached by the Update*References / UpdateLinks* lookups.
	/// </summary>
	public class GUIShopModel : BaseSelfBindModel 
	{
		/// <summary>
		/// Which of the two shop views is active. Play and Back branch on it.
		/// </summary>
		public enum ShopState
		{
			Planes,
			Consumables
		}
		
		/// <summary>
		/// Switched to Consumables only by ShowConsumablesPanel and back to Planes by
		/// CloseConsumablesPanel or by a fresh bind.
		/// </summary>
		private ShopState _shopState = ShopState.Planes;
			
	    private dfPanel	 _multPanel;
		//plane refferences
		[BindGetTransform("planeSpawnPosition")]
		private Transform _planeStartPosition;
		/// <summary>
		/// Where the selected plane sits while shown. Fly-ins end here and fly-outs start here.
		/// </summary>
		[BindGetTransform("planeShopPosition")]
		private Transform _planeShopPosition;
		/// <summary>
		/// The far end of the carousel path. A forward change flies the old plane out to here, and
		/// a backward change flies the new plane in from here.
		/// </summary>
		[BindGetTransform("planeDestroyPosition")]
		private Transform _planeDestroyPosition;	
		/// <summary>
		/// Despite the name, this button steps the index up (SelectLeftPlane increments it). It is
		/// hidden at the last index.
		/// </summary>
		[BindGetComponent(typeof(dfButton), "LeftSelectButton")]
		private dfButton  _selectLeftPlaneButton;
		/// <summary>
		/// This button steps the index down and is hidden at index 0.
		/// </summary>
		[BindGetComponent(typeof(dfButton), "RightSelectButton")]
		private dfButton  _selectRightPlaneButton;	
		
		//player references
		private dfLabel	_playerNameLabel;
		/// <summary>
		/// The player labels stay null until UpdatesReferencesToUpperPanelControls runs. The
		/// user-event handlers null-check them, so events that fire early are ignored.
		/// </summary>
		private dfLabel	_playerLevelLabel;
		private dfLabel	_playerRankLabel;
		private dfLabel	_playerHCLabel;
		private dfLabel	_playerSCLabel;
		
		/// <summary>
		/// Shows the tier multiplier, for example "x3", inside _multPanel.
		/// </summary>
		private dfLabel	_multValLabel;
		private dfProgressBar _xpProgressBar;
		
        /// <summary>
        /// Written after every selection change, and never read in this class.
        /// </summary>
        private int 		   _prevSelectedPlaneIdx = 0;
		/// <summary>
		/// Index into the "Planes" config array. Select buttons clamp it to 0.._maxPlanesIndex, and
		/// UpdateSelectedPlane wraps it by the array length.
		/// </summary>
		private int 		   _selectedPlaneIdx = 0;
		/// <summary>
		/// The plane model currently shown. A new selection flies this one out and replaces it.
		/// </summary>
		private GameObject 	   _planeGO;
		/// <summary>
		/// Set by CheckIfNewPlaneUnlocked when a plane's unlock level equals the user's level. It
		/// is cleared once ShowUnlockInfo has run.
		/// </summary>
		private bool		   _newPlaneUnlocked = false;
		
		//content controll
		private dfPanel 	  _selectPlanePanel;
		private dfSprite 	  _planeActionTypeSprite;
		private dfSprite	  _planeActionProgress;
		private dfLabel	 	  _actionPriceLabel;
		private dfLabel 	  _actionTimeLabel;
		private dfLabel 	  _actionPlaneStateLabel;
		private dfSprite 	  _actionPriceCurrencyIcon;
		private dfButton 	  _actionButton;
		
		/// <summary>
		/// Handle to the running countdown coroutine. SetPanelForActionState stops it before
		/// starting another, so only one loop writes the time and price labels.
		/// </summary>
		private StopableCoroutine _updateTimeAndPriceForAction;
		
		private dfPanel 	   _planeInfoPanel;
		private dfLabel		   _planeNameLabel;
		private dfLabel	 	   _planeTierLabel;
		private dfLabel	 	   _planeUpgradeLevelLabel;
		private dfLabel	 	   _planeHealthLabel;
		private dfLabel	 	   _planeControlLabel;
		private dfLabel	 	   _planeGunsLabel;
		private dfLabel	 	   _planeBombsLabel;
		private dfSprite 	   _planeClassSprite;
		
		/// <summary>
		/// Id of the plane unlocked at the current level. ShowUnlockInfo's popup jumps to it.
		/// </summary>
		private string 		   _unlockedPlaneID = string.Empty;
		
		private dfPanel		   _upgradePlanePanel;
		private UpgradeListElemntEvents[] _upgradeSlots;
		/// <summary>
		/// Number of upgrade slot objects looked up in the scene (UpgradeListElemnt0..4). It also
		/// caps how many upgrades the panel offers.
		/// </summary>
		private int 		   _upgradeSlostCount = 5;
		
		private dfPanel    _consumablesPanel;
		
		public GUIShopModel() : base()
		{
		}
		
		/// <summary>
		/// Subscribes to user data events and seeds _previousLevel with the current level. This way
		/// the first CheckIsLevelUp sees no change and shows no level-up popup.
		/// </summary>
		public override void OnStart()
		{
			Env.user.HCAmountChanged += OnPlayerHCChanged;
			Env.user.SCAmountChanged += OnPlayerSCChanged;
			Env.user.CurrentXPChanged += OnPlayerCurrentXPChanged;
			Env.user.LevelChanged += OnPlayerLevelChanged;
			Env.user.NameChanged += OnPlayerNameChanged;			
			_previousLevel = Env.user.level;			
			Debug.LogWarning("OnStart _previousLevel " + _previousLevel);
		}
		
		public override string GetViewObjectName()
		{
			return "UI Root";
		}
		
		/// <summary>
		/// Runs after scene binding. The lookups must come first, because
		/// SetDefaultPanelVisibility, UpdateUpgradeSlotsBinding and UpdatePlaneById all dereference
		/// the controls they cache.
		/// </summary>
		public void Binder_OnBindFinished()
		{
			_binder.UpdateAllBindings();
			LocalizationUtil.Init();
			UpdatePanelsReferences();
			UpdateReferencesForPlaneInfo();
			UpdatesReferencesToUpperPanelControls();
			UpdateLinksForActionPanel();
			UpdateLinksForMultPanel();
			SetDefaultPanelVisibility();
			UpdateUpgradeSlotsBinding();
			
			
			// A new bind always opens on the planes view, even if the consumables view was open
			// before.
			_shopState = ShopState.Planes;
			
			//check if we returns from battle with previously destroyed plane
			if (Env.game.activeGameMode != null && Env.game.activeGameMode.gameResults.userResult.planeDestroyed) 
			{
				//if so, setup repair
				Env.user.selectedPlaneState.StartRepair();
				//and reset flag
				Env.game.activeGameMode.gameResults.userResult.planeDestroyed = false;
			}
			//select last plane player played with
			UpdatePlaneById(Env.user.selectedPlaneId);		
			// Fills the top panel and runs the level-up check. The check only does anything now
			// that the labels are bound.
			UpdatePlayerInfoInUI();
		}		
		
		/// <summary>
		/// Caches the panels by scene object name. A missing object would make GetComponent fail on
		/// null here.
		/// </summary>
		private void UpdatePanelsReferences()
		{
			_selectPlanePanel = GameObject.Find("PlaneSelectPanel").GetComponent<dfPanel>();
			_upgradePlanePanel = GameObject.Find ("UpgradesPanel").GetComponent<dfPanel>();
			_planeInfoPanel = GameObject.Find ("PlaneInfoPanel").GetComponent<dfPanel>();
			_consumablesPanel = GameObject.Find ("ConsumablesPanel").GetComponent<dfPanel>();
			_multPanel = GameObject.Find ("MultPanel").GetComponent<dfPanel>();
		}		
		
		/// <summary>
		/// The planes view: plane selection and info visible, upgrades and consumables hidden. The
		/// multiplier panel starts hidden and is shown again by UpdatePlaneInfoPanel for tiers
		/// above 1.
		/// </summary>
		private void SetDefaultPanelVisibility()
		{
			_selectPlanePanel.IsVisible = true;
			_planeInfoPanel.IsVisible = true;		
			_upgradePlanePanel.IsVisible = false;
			_consumablesPanel.IsVisible = false;
			_multPanel.IsVisible = false;
		}
		
		/// <summary>
		/// Leaves _multPanel as it is. Only the four content panels are hidden.
		/// </summary>
		private void HideAllPanels()
		{
			_selectPlanePanel.IsVisible = false;
			_planeInfoPanel.IsVisible = false;
			_upgradePlanePanel.IsVisible = false;
			_consumablesPanel.IsVisible = false;			
		}
		
		#region button events processing
		[BindToButtonClick("AchievementsButton")]
		private void AchievementsButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
		{ 
			PopUps.WaitingPopup(LocalizationUtil.Localize("#loading"));
			Env.gui.achievements.Show();
		}
				
		[BindToControlMouseDown("PlayButton")]
		private void PlayButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
		{
			StartGame();
		}
		
		/// <summary>
		/// Play flow. From the consumables view it launches. From the planes view it first resolves
		/// whatever blocks the selected plane (buy, finish upgrade, finish repair), and then
		/// re-enters itself so the refreshed state is evaluated again.
		/// </summary>
		private void StartGame()
		{
			Env.game.ClearGameMode();
			
			// Consumables view is the second Play press. The consumable choice is made, so the
			// game starts.
			if (_shopState == ShopState.Consumables)
				LaunchGame();
			
			if (_shopState == ShopState.Planes)
			{
				// A plane that is free to fly goes to the consumables view if its tier is at least
				// the configured minimum. Below that tier the game starts directly. For example,
				// with a minimum of 2 a tier-1 plane launches at once.
				if ((_selectedPlaneState == SelectedPlaneState.NoActionsAvaiable) || (_selectedPlaneState == SelectedPlaneState.ReadyForUpgrade))
				{
					int tierForConsumables = Env.configs.globals.minimalTierForConsumables;
					if (Env.user.selectedPlane.tier >= tierForConsumables)
					{
						ShowConsumablesPanel();
					} else {
						LaunchGame();
					}
				}
					
				// Buying re-enters StartGame after a successful purchase. The plane is then owned
				// and takes one of the flyable branches.
				if (_selectedPlaneState == SelectedPlaneState.HaveToBuy) 
				{
					PopUps.DrawYesNoMsgBox(LocalizationUtil.Localize(UIGlobals.text_WantBuyThisPlane), 
					(string input) => 
					{ 
						TryToBuySelectedPlane(() => { StartGame();} );
					
					}, null);
					return;
				}
				
				// Pays to skip the remaining upgrade time, finishes the upgrade, and then retries
				// the launch.
				if (_selectedPlaneState == SelectedPlaneState.Upgrading)
				{			
					Env.user.SpeedUp(Env.user.selectedPlaneState.GetRemainSecondsForState(), 
					() => 
					{
						FinishUpgrade();
						StartGame();
					}, null);
					return;
				}
				
				// Same as the upgrade case, but it finishes a repair. It refreshes the panel
				// before retrying, so the state read by the retry is no longer Repairing.
				if (_selectedPlaneState == SelectedPlaneState.Repairing)
				{
					
					Env.user.SpeedUp(Env.user.selectedPlaneState.GetRemainSecondsForState(), () => 
					{
						Env.user.selectedPlaneState.FinishRepair();
						ShowFxForUpgrade();
						UpdateInfoForSelectedPlane();
						StartGame();
					},null);
					return;
				}
				
				// A level-locked plane only shows a message. No purchase path is offered.
				if (_selectedPlaneState == SelectedPlaneState.LockedByLevel)
				{
					
					PopUps.InfoMsgBox(LocalizationUtil.Localize(UIGlobals.text_PlaneLocked));
					return;
				}
			}
		}	
		
		/// <summary>
		/// Shows the loading popup before the game starts loading.
		/// </summary>
		private void LaunchGame()
		{
			PopUps.WaitingPopup(LocalizationUtil.Localize("#loading"));
			Env.game.StartGame();			
		}
			
		private void SocialButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
		{ 
			PopUps.InfoMsgBox("Social features are our long term goal");			
		}
		
		/// <summary>
		/// Back unwinds one layer at a time: consumables view, then upgrade panel, then a quit
		/// confirmation.
		/// </summary>
		[BindToControlMouseDown("BackButton")]
		private void BackButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
		{  
			if (_shopState == ShopState.Consumables)
			{
				CloseConsumablesPanel();
				return;
			}
			
			if ((_shopState == ShopState.Planes) && _upgradePlanePanel.IsVisible)
			{
				ShowUpgradesPanel(false);
				return;
			}
			PopUps.DrawYesNoMsgBox(LocalizationUtil.Localize("#quit_question"), Quit);
		}
		
		[BindToControlMouseDown("OptionsButton")]
		private void OptionsButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
		{  
			PopUps.OptionsWindow();
		}
			
		[BindToControlMouseDown("AddMoneyButton")]
		private void AddMoneyButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
		{  
			PopUps.BankWindow();
		}
		
		/// <summary>
		/// Bound to LeftSelectButton, and calls SelectLeftPlane.
		/// </summary>
		[BindToControlMouseDown("LeftSelectButton")]
		private void NextPlaneButtonClick(dfControl control, dfMouseEventArgs mouseEvent )
		{  
			SelectLeftPlane();
		}
		
		[BindToControlMouseDown("RightSelectButton")]
		private void PrevPlaneButtonClick(dfControl control, dfMouseEventArgs mouseEvent )
		{  
			SelectRightPlane();
		}
	    
		[BindToControlMouseDown("UpgradesCloseButton")]
		private void CloseUpgradesButtonClick(dfControl control, dfMouseEventArgs mouseEvent )
		{  
			ShowUpgradesPanel(false);
		}
		
		/// <summary>
		/// The action button does whatever the current state offers: open upgrades, pay to finish
		/// an upgrade or repair, or buy.
		/// </summary>
		[BindToControlMouseDown("PlaneActionButton")]
		private void ActionButtonClick( dfControl control, dfMouseEventArgs mouseEvent )
		{  
			Debug.Log("OnActionButtonClick");
				
			if (_selectedPlaneState == SelectedPlaneState.ReadyForUpgrade)
			{
				FillUpgradesSlotsInfo();
				ShowUpgradesPanel(true);
			}
			
			if (_selectedPlaneState == SelectedPlaneState.Upgrading)
			{		
				// The remaining time and the upgrade are read before the speed-up, so the analytics
				// event reports the upgrade, price and time as they were when paid.
				float remainTime = Env.user.selectedPlaneState.GetRemainSecondsForState();
				string upgradeId = Env.user.selectedPlaneState.GetCurrentUpgrade();
				Env.user.ForceSpeedUp(remainTime, 
				() => 
				{
					FinishUpgrade();
					Env.analytic.PlaneUpgradeSpeedupEvent(Env.user.selectedPlane.id, upgradeId, 
					                                      Env.user.GetSpeedUpPrice(remainTime), remainTime);
				}, null);
			}
			
			if (_selectedPlaneState == SelectedPlaneState.Repairing)
			{
				// The time is captured before paying, so the analytics event reports the duration
				// and the price that was charged.
				float remainTime = Env.user.selectedPlaneState.GetRemainSecondsForState();
				Env.user.ForceSpeedUp(remainTime,() => 
				{
					Env.user.selectedPlaneState.FinishRepair();
					ShowFxForUpgrade();
					UpdateInfoForSelectedPlane();
					Env.analytic.PlaneRepairEvent(Env.user.selectedPlane.id, 
					                              Env.user.GetSpeedUpPrice(remainTime), remainTime);
				},null);
			}
			
			if (_selectedPlaneState == SelectedPlaneState.HaveToBuy)
			{
				// No follow-up action after buying. The purchase callback refreshes the panel
				// itself.
				TryToBuySelectedPlane(null);
			}
		}
		
		//bind controls
		private void UpdateLinksForMultPanel()
		{
			_multValLabel 	  = GameObject.Find("MultValLabel" ).GetComponent<dfLabel>();
		}
		
		/// <summary>
		/// Caches the top-panel controls. The empty prefix leaves the names unchanged.
		/// </summary>
		private void UpdatesReferencesToUpperPanelControls()
		{
			var prefix = "";
			_playerNameLabel  = GameObject.Find(prefix + "NameLabel" ).GetComponent<dfLabel>();
			_playerLevelLabel = GameObject.Find(prefix + "LevelValLabel" ).GetComponent<dfLabel>();
			_playerRankLabel  = GameObject.Find(prefix + "RankLabel" ).GetComponent<dfLabel>();
			_playerHCLabel    = GameObject.Find(prefix + "HCValLabel" ).GetComponent<dfLabel>();
			_playerSCLabel    = GameObject.Find(prefix + "SCValLabel" ).GetComponent<dfLabel>();			 		
			_xpProgressBar    = GameObject.Find(prefix + "LevelProgressBar" ).GetComponent<dfProgressBar>();
		}		
		
		#endregion
		
		#region Player panel
		/// <summary>
		/// Level seen at the last CheckIsLevelUp. The value -1 means "not yet known" and suppresses
		/// the popup.
		/// </summary>
		private int _previousLevel = -1;
	
		/// <summary>
		/// Returns early until the labels are bound. The "{0:0}" format rounds currency to a whole
		/// number, so 1234.6 shows as "1235".
		/// </summary>
		public void UpdatePlayerInfoInUI()
		{
			if (_playerNameLabel == null)
				return;
			
			_playerNameLabel.Text = string.Format("{0}", 
			                          Env.user.name);
			_playerLevelLabel.Text = string.Format("{0}", 
			                          Env.user.level);
			_playerRankLabel.Text = string.Format("{0}", 
			                          Env.user.rankName);
			_playerHCLabel.Text = string.Format("{0:0}", 
			                          Env.user.hcAmount);	
			_playerSCLabel.Text = string.Format("{0:0}", 
			                          Env.user.scAmount);	
			UpdateXPProgressBar();
			CheckIsLevelUp();
		}
		
		/// <summary>
		/// Shows the level-up popup only when the level rose since the last check. Both popup
		/// callbacks run the same follow-ups: unlock info, tutorial step and rate prompt. It also
		/// refreshes the plane panel, because the level can change the lock state. The early return
		/// means _previousLevel is only updated once the UI is bound.
		/// </summary>
		private void CheckIsLevelUp()
		{
			if (_playerNameLabel == null)
				return;
			
			Debug.Log("CheckIsLevelUp " + _previousLevel + " -> " + Env.user.level);
			int curLevel = Env.user.level;
			if (_playerLevelLabel != null)
				_playerLevelLabel.Text = "" + curLevel;
			
			// Run before the popup, so the flag and the plane id are ready when the popup's
			// callbacks call ShowUnlockInfo.
			CheckIfNewPlaneUnlocked();
			
			if ((_previousLevel >= 0) && (curLevel > _previousLevel))
			{
				PopUps.LevelUpPopup("" + curLevel, 
				(string input) => 
				{ 
					ShowUnlockInfo();
					TutorialController.ShowTutorialForStep(TutorialStep.LevelUp);
					ShowRateMe();
				} , 
				()=>
				{
					ShowUnlockInfo();
					TutorialController.ShowTutorialForStep(TutorialStep.LevelUp);
					ShowRateMe();
				});
				// A level-up finishes a running repair; a running upgrade keeps its timer.
				if (Env.user.selectedPlaneState.GetPlaneState() == PlaneState.Repairing)
					Env.user.selectedPlaneState.FinishRepair();
			}
			// The panel is refreshed after a possible FinishRepair, so it no longer shows the
			// repair countdown.
			UpdateInfoForSelectedPlane();
			_previousLevel = curLevel;
		}
		
		/// <summary>
		/// Prompts for a rating only on reaching levels 3, 4 or 6.
		/// </summary>
		private void ShowRateMe()
		{
			switch (Env.user.level)
			{
				case 3: PopUps.RateMePopup(null, null); break;
				case 4: PopUps.RateMePopup(null, null); break;
				case 6: PopUps.RateMePopup(null, null); break;		
			}
		}
		
		/// <summary>
		/// The bar spans the XP needed for the current level to the XP needed for the next. For
		/// example, at level 3 it runs from rewards[2].xpRequired to rewards[3].xpRequired. At the
		/// last level the next index is clamped, so min and max are equal.
		/// </summary>
		private void UpdateXPProgressBar()
		{
			if (_xpProgressBar == null)
				return;
			
			GameConfigs configs = Env.configs;
			int currentLevelIndex = Env.user.level - 1;
			int nextLevelIndex = Env.user.level;
			if (nextLevelIndex >= configs.rewards.Length)
				nextLevelIndex = configs.rewards.Length - 1;
			
			_xpProgressBar.MinValue = configs.rewards[currentLevelIndex].xpRequired;//xp required for current level
			_xpProgressBar.MaxValue = configs.rewards[nextLevelIndex].xpRequired;//xp required for next level			
			
			_xpProgressBar.Value = Env.user.currentXP;
		}
		#endregion
		
		#region user data change delegates
		
		void OnPlayerNameChanged (string name)
		{
			if (_playerNameLabel != null)
				_playerNameLabel.Text = name;
		}
		
		/// <summary>
		/// Level changes go through CheckIsLevelUp so the popup logic and _previousLevel stay in
		/// one place.
		/// </summary>
		void OnPlayerLevelChanged (int val)
		{
			Debug.Log ("OnPlayerLevelChanged " + _previousLevel + " -> " + val);
			CheckIsLevelUp();
		}
		
		void OnPlayerRankChanged (string val)
		{
			if (_playerRankLabel != null)
				_playerRankLabel.Text = val;
		}
		
		void OnPlayerHCChanged (float val)
		{
			if (_playerHCLabel != null)
				_playerHCLabel.Text = string.Format("{0:0}", val);
		}
		
		void OnPlayerSCChanged (float val)
		{
			if (_playerSCLabel != null)
				_playerSCLabel.Text = string.Format("{0:0}", val);			
		}
		
		void OnPlayerCurrentXPChanged (float val)
		{
			UpdateXPProgressBar();
		}
		
		
		
		#endregion
	
		#region panel for planes selection
		
		/// <summary>
		/// Scans every plane config. If several planes unlock at the same level, the last one in
		/// config order is the one remembered.
		/// </summary>
		void CheckIfNewPlaneUnlocked()
		{
			object[] cfgs = Env.configs["Planes"];
			_newPlaneUnlocked = false;
			_unlockedPlaneID = string.Empty;
			foreach (PlaneCfg p in cfgs)
			{
				if (p.unlockLevel == Env.user.level)
				{
					_newPlaneUnlocked = true;
					_unlockedPlaneID = p.id;
					Debug.Log("Unlocked plane " + _unlockedPlaneID);
				}
			}
		}
		
		/// <summary>
		/// Offers a jump to the newly unlocked plane, then clears the flag so the same unlock is
		/// not announced twice.
		/// </summary>
		void ShowUnlockInfo()
		{
			Debug.Log("ShowUnlockInfo ()");
			if (_newPlaneUnlocked == true)
			{
				PopUps.InfoMsgBox(LocalizationUtil.Localize("#new_plane_unlocked"),
				(string input) => 
				{ 
					UpdatePlaneById(_unlockedPlaneID);
				});
				Debug.Log ("_newPlaneUnlocked");
			}
			_newPlaneUnlocked = false;
		}
		
		/// <summary>
		/// SpendSC runs the callback only when the purchase goes through. The callback grants the
		/// plane, refreshes the panel (which clears HaveToBuy), adds the plane's XP reward and
		/// checks for a level-up. Only after that does it invoke okDelegate, which may be null.
		/// </summary>
		void TryToBuySelectedPlane(System.Action okDelegate)
		{
			Env.user.SpendSC((int)Env.user.selectedPlane.price, () => 
			{
				Env.user.AddUserPlane(Env.user.selectedPlane.id);
				UpdateInfoForSelectedPlane();				
				//add xp for buy plane
				Env.user.currentXP += Env.user.selectedPlane.xpGainForBuy;
				CheckIsLevelUp();
				if (okDelegate != null)
					okDelegate();
				TutorialController.ShowTutorialForStep(TutorialStep.NewPlane);
				UpdateBuyPlaneAchievements(Env.user.selectedPlane.tier);
				
				Env.analytic.PlaneBuyEvent(Env.user.selectedPlane.id, (int)Env.user.selectedPlane.price, (int)Env.user.selectedPlane.xpGainForBuy);
			}, null);
		}
		/// <summary>
		/// Steps the index up, capped at _maxPlanesIndex, and flies forward. _maxPlanesIndex is
		/// computed in Show, so before Show it stays 0.
		/// </summary>
		private void SelectLeftPlane()
		{
			_selectedPlaneIdx++;
			if (_selectedPlaneIdx > _maxPlanesIndex)
				_selectedPlaneIdx = _maxPlanesIndex;
			
			UpdateSelectedPlane(false);
		}
		/// <summary>
		/// Steps the index down, floored at 0, and flies backward.
		/// </summary>
		private void SelectRightPlane()
		{
			_selectedPlaneIdx--;
			if (_selectedPlaneIdx < 0)
				_selectedPlaneIdx = 0;
			
			UpdateSelectedPlane(true);
		}
		
		/// <summary>
		/// Hides the arrow that would step past either end. With a single plane, both arrows are
		/// hidden.
		/// </summary>
		private void UpdateSelectButtonVisibility()
		{
			_selectLeftPlaneButton.IsVisible = true;
			_selectRightPlaneButton.IsVisible = true;
			
			if (_selectedPlaneIdx <= 0) 
			{
				 _selectRightPlaneButton.IsVisible = false;
			} 
			
			if (_selectedPlaneIdx >= _maxPlanesIndex) 
			{
				 _selectLeftPlaneButton.IsVisible = false;
			} 
		}
		
		private int _maxPlanesIndex = 0;
		/// <summary>
		/// Normalises the index, flies the old model out, and stores the chosen config as the
		/// user's selection. It then builds and flies in a new model and refreshes the panel and
		/// arrows. C# % keeps the sign, so -1 with 5 planes becomes 5 + (-1) = 4.
		/// </summary>
		private void UpdateSelectedPlane( bool flyInBackward)
		{			
			object[] planes = Env.configs["Planes"];
			int planesCount = planes.Length;
			
			if (_selectedPlaneIdx < 0)
			{
				_selectedPlaneIdx = planesCount + _selectedPlaneIdx % planesCount;
			} else {
				_selectedPlaneIdx = _selectedPlaneIdx % planesCount;
			}
			
			if (_planeGO)	
			{
				PlaneFlyOut(_planeGO, flyInBackward);
			}
			
			// Writes to the user object, so the next return to the shop (UpdatePlaneById with
			// selectedPlaneId) restores this plane.
			Env.user.selectedPlane = planes[_selectedPlaneIdx] as PlaneCfg;
			Env.user.selectedPlaneId = Env.user.selectedPlane.id;
			
			_planeGO = PlaneConstructor.Construct(new PlaneConstructor.ConstructionProfile() { context = PlaneConstructor.ConstructionContext.Shop, planeCfg = Env.user.selectedPlane }, _planeStartPosition);
			
			PlaneFlyIn(_planeGO, flyInBackward);
		
			UpdateInfoForSelectedPlane();
			
			UpdateSelectButtonVisibility();
			
			_prevSelectedPlaneIdx = _selectedPlaneIdx;
		}
		
		/// <summary>
		/// Maps the stored plane state to a SelectedPlaneState and configures the action panel. The
		/// checks run in sequence, so ownership and level lock come last and override the stored
		/// state. For example, an unowned plane with unlockLevel 5 at user level 3 ends as
		/// LockedByLevel.
		/// </summary>
		private void UpdateInfoForSelectedPlane()
		{
			TutorialController.ShowTutorialForStep(TutorialStep.EnterName);
			// Reading the state first finishes an expired upgrade, so the panel shows it applied.
			Env.user.selectedPlaneState.GetPlaneState();
			UpdatePlaneInfoPanel(Env.configs.GetUpgradedPlaneCfg(Env.user.selectedPlane.id, Env.user.selectedPlaneState.appliedUpgradesIds));
			
			if (Env.user.selectedPlaneState.GetPlaneState() == PlaneState.NoActions)
			{
				SetPanelForActionState(SelectedPlaneState.NoActionsAvaiable);
				_selectedPlaneState = SelectedPlaneState.NoActionsAvaiable;
			}
								
			if (Env.user.selectedPlaneState.GetPlaneState() == PlaneState.Upgrading)
			{
				SetPanelForActionState(SelectedPlaneState.Upgrading);
				_selectedPlaneState = SelectedPlaneState.Upgrading;
				
				TutorialController.ShowTutorialForStep(TutorialStep.UpgradeInProgress);
			}
			
			if (Env.user.selectedPlaneState.GetPlaneState() == PlaneState.Ready)
			{
				SetPanelForActionState(SelectedPlaneState.ReadyForUpgrade);
				_selectedPlaneState = SelectedPlaneState.ReadyForUpgrade;
				
				PlaneUpgradeCfg[] upgradesFound = Env.configs.GetFirstUninstalledUpgrades(Env.user.selectedPlane, 
				                                                                           Env.user.selectedPlaneState.appliedUpgradesIds, 1);
				// With no upgrade left, the plane is marked as having no actions. The recursive
				// call then redraws it as NoActionsAvaiable.
				if (upgradesFound.Length <= 0)
				{
					Env.user.selectedPlaneState.SetNoActions();
					UpdateInfoForSelectedPlane();
				}
			}
			
			if (Env.user.selectedPlaneState.GetPlaneState() == PlaneState.Repairing)
			{
				SetPanelForActionState(SelectedPlaneState.Repairing);
				_selectedPlaneState = SelectedPlaneState.Repairing;
			
				TutorialController.ShowTutorialForStep(TutorialStep.Repair);
			}
			
			if (!Env.user.IsPlaneBelongToUser(Env.user.selectedPlane.id))
			{
				SetPanelForActionState(SelectedPlaneState.HaveToBuy);
				_selectedPlaneState = SelectedPlaneState.HaveToBuy;
			}
			
			if (Env.user.selectedPlane.unlockLevel > Env.user.level)
			{
				SetPanelForActionState(SelectedPlaneState.LockedByLevel);
				_selectedPlaneState = SelectedPlaneState.LockedByLevel;
			}		
		}
		
		/// <summary>
		/// Selects by config id. A null, empty or unknown id falls back to the first plane.
		/// </summary>
		private void UpdatePlaneById(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				_selectedPlaneIdx = 0;
				UpdateSelectedPlane(false);
				return;	
			}
			
			object[] planes = Env.configs["Planes"];
			string planeId = string.Empty;
			
			for (int i=0; i < planes.Length; i ++)
			{
				PlaneCfg plane = planes[i] as PlaneCfg;
				planeId = plane.id;
				if (planeId == id)
				{
					_selectedPlaneIdx = i;				
					UpdateSelectedPlane(false);
					return;			
				}
			}		
			
			_selectedPlaneIdx = 0;			
			UpdateSelectedPlane(false);
		}
		
		/// <summary>
		/// Adds a fresh ObjectFlyBy to the new model. Forward moves take 0.7 s from the spawn point
		/// to the shop point; backward moves come from the destroy point instead.
		/// </summary>
		private void PlaneFlyIn(GameObject planeGO, bool backward)
		{
			float flyInTime = 0.7f;
						
			ObjectFlyBy fbComponent = planeGO.AddComponent<ObjectFlyBy>();
			
			if (backward)
			{
				fbComponent.LaunchFlyBy(_planeDestroyPosition.transform.position, _planeShopPosition.transform.position, flyInTime, false);
			} else {
				fbComponent.LaunchFlyBy(_planeStartPosition.transform.position, _planeShopPosition.transform.position, flyInTime, false);
			}
		}
		
		/// <summary>
		/// Reuses the ObjectFlyBy that PlaneFlyIn added, so it expects a model created by
		/// UpdateSelectedPlane. The outgoing plane goes to the destroy point when moving forward
		/// and back to the spawn point when moving backward.
		/// </summary>
		private void PlaneFlyOut(GameObject planeGO, bool backward)
		{
			float flyOutTime = 0.8f;
			
			ObjectFlyBy fbComponent = planeGO.GetComponent<ObjectFlyBy>();
			
			if (backward)
			{
				fbComponent.LaunchFlyBy(_planeShopPosition.transform.position, _planeStartPosition.transform.position, flyOutTime, true);
			} else {
				fbComponent.LaunchFlyBy(_planeShopPosition.transform.position, _planeDestroyPosition.transform.position, flyOutTime, true);
			}
			
			
		}
		
		#endregion
		#region action panel
		
		
		void UpdateLinksForActionPanel()
		{
			var prefix = "";
			_planeActionTypeSprite 	= GameObject.Find(prefix + "ActionIconSprite" ).GetComponent<dfSprite>();
			_planeActionProgress 	= GameObject.Find(prefix + "ActionProgress" ).GetComponent<dfSprite>();
			_actionTimeLabel 		= GameObject.Find(prefix + "ActionTimeLabel" ).GetComponent<dfLabel>();
			_actionPlaneStateLabel 	= GameObject.Find(prefix + "PlaneStateLabel" ).GetComponent<dfLabel>();
			_actionPriceLabel 		= GameObject.Find(prefix + "PlaneActionPriceLabel" ).GetComponent<dfLabel>();
			_actionPriceCurrencyIcon= GameObject.Find(prefix + "MoneyIconSprite" ).GetComponent<dfSprite>();
			_actionButton 		    = GameObject.Find(prefix + "PlaneActionButton" ).GetComponent<dfButton>();
			
		}
		
		/// <summary>
		/// Reconfigures the action panel for one state, and stops any running countdown first. Only
		/// the timed states (Upgrading, Repairing) start a new countdown.
		/// </summary>
		void SetPanelForActionState(SelectedPlaneState state)
		{
			if (_updateTimeAndPriceForAction != null)
				_updateTimeAndPriceForAction.Stop();
			
			if (state == SelectedPlaneState.ReadyForUpgrade)
			{
				HideAllElementsInActionPanel();
				_actionButton.IsVisible = true;
				_actionButton.NormalBackgroundColor = UIGlobals.color_ActionButtonUpgrade;				
				_actionButton.Text = LocalizationUtil.Localize(UIGlobals.text_ActionButtonUpgrade);
				_actionPlaneStateLabel.IsVisible = true;
				_actionPlaneStateLabel.Text = LocalizationUtil.Localize(UIGlobals.text_PlaneStateReady);	
				_actionPriceLabel.IsVisible = true;
				if (Env.user.selectedPlane.upgradesList != null)
				{
					// In this state the price label shows progress instead of a price. For
					// example, upgradeLevel 2 with a 5-entry list reads "2/4".
					_actionPriceLabel.Text = Env.user.selectedPlane.upgradeLevel + "/" + (Env.user.selectedPlane.upgradesList.Length - 1);	
				}
			}
			
			if (state == SelectedPlaneState.Upgrading)
			{
				ShowAllElementsInActionPanel();
				_planeActionTypeSprite.SpriteName = UIGlobals.icon_PlaneActionUpgrade;
				_planeActionProgress.FillAmount = 1f;
				_actionPlaneStateLabel.Text = LocalizationUtil.Localize(UIGlobals.text_PlaneStateUpgrading);
				_actionPriceCurrencyIcon.SpriteName = UIGlobals.icon_HC;
				_actionButton.NormalBackgroundColor = UIGlobals.color_ActionButtonUpgradeNow;
				_actionButton.Text 		  = LocalizationUtil.Localize(UIGlobals.text_ActionButtonUpgradeNow);
			
				// Upgrading shows hard-currency pricing. The countdown fills in time and speed-up
				// price every second.
				_updateTimeAndPriceForAction = ExternalCoroutine.Start(UpdateTimeAndPriceForAction());
			}
			
			if (state == SelectedPlaneState.Repairing)
			{
				ShowAllElementsInActionPanel();
				_planeActionTypeSprite.SpriteName = UIGlobals.icon_PlaneActionRepair;
								
				_planeActionProgress.FillAmount = 1f;
				
				_actionPlaneStateLabel.Text = LocalizationUtil.Localize(UIGlobals.text_PlaneStateRepairing);
				_actionPriceCurrencyIcon.SpriteName = UIGlobals.icon_HC;
				_actionButton.NormalBackgroundColor = UIGlobals.color_ActionButtonRepairNow;	
				_actionButton.Text 		  = LocalizationUtil.Localize(UIGlobals.text_ActionButtonRepairNow);
				_updateTimeAndPriceForAction = ExternalCoroutine.Start(UpdateTimeAndPriceForAction());
			}
			
			// Buying hides the timer and state text and prices the plane in soft currency.
			if (state == SelectedPlaneState.HaveToBuy)
			{
				ShowAllElementsInActionPanel();
				_actionTimeLabel.IsVisible = false;
				_planeActionProgress.FillAmount = 1f;
				
				_actionPlaneStateLabel.IsVisible = false;
				
				_planeActionTypeSprite.SpriteName = UIGlobals.icon_PlaneActionBuy;					
	
				_actionPriceCurrencyIcon.SpriteName = UIGlobals.icon_SC;
				_actionButton.NormalBackgroundColor = UIGlobals.color_ActionButtonBuy;
				_actionButton.Text = LocalizationUtil.Localize(UIGlobals.text_ActionButtonBuy);
				_actionPriceLabel.Text = string.Format("{0}",Env.user.selectedPlane.price);
			}
			
			// A locked plane still shows its price and the level it needs, but no timer.
			if (state == SelectedPlaneState.LockedByLevel)
			{
				ShowAllElementsInActionPanel();
				_planeActionProgress.FillAmount = 1f;					
				_actionPlaneStateLabel.Text = LocalizationUtil.Localize("#you_need_level") + " " + Env.user.selectedPlane.unlockLevel;
				_actionPriceLabel.Text = string.Format("{0}", Env.user.selectedPlane.price);
				_actionPriceCurrencyIcon.SpriteName = UIGlobals.icon_SC;
				
				_actionButton.NormalBackgroundColor = UIGlobals.color_ActionButtonLocked;
				_actionButton.Text = LocalizationUtil.Localize(UIGlobals.text_ActionButtonLocked);
				_actionTimeLabel.IsVisible = false;
				_planeActionTypeSprite.SpriteName = UIGlobals.icon_PlaneActionLocked;
				
			}
			
			// Only the MAXED text stays visible.
			if (state == SelectedPlaneState.NoActionsAvaiable)
			{
				HideAllElementsInActionPanel();
				_actionPriceLabel.IsVisible = true;
				_actionPriceLabel.Text = string.Format("{0}",LocalizationUtil.Localize("#MAXED"));
			}
		}
		
		void HideAllElementsInActionPanel()
		{
			_actionPriceLabel.IsVisible = false;
			_actionPriceCurrencyIcon.IsVisible = false;
			_actionTimeLabel.IsVisible = false;
			_planeActionProgress.IsVisible = false;
			_actionButton.IsVisible = false;
			_actionPlaneStateLabel.IsVisible = false;
		}
		
		void ShowAllElementsInActionPanel()
		{
			_actionPriceLabel.IsVisible = true;
			_actionPriceCurrencyIcon.IsVisible = true;
			_actionTimeLabel.IsVisible = true;
			_planeActionProgress.IsVisible = true;
			_actionButton.IsVisible = true;
			_actionPlaneStateLabel.IsVisible = true;
		}
		
		/// <summary>
		/// Every second it writes the remaining time and the current speed-up price. When the time
		/// reaches zero, it refreshes the panel, which moves the plane out of the timed state, and
		/// plays the sparks effect.
		/// </summary>
		IEnumerator UpdateTimeAndPriceForAction()
		{						
			while (Env.user.selectedPlaneState.GetRemainSecondsForState() > 0)
			{
				_actionTimeLabel.Text = ServerTimeProvider.GetBeautyStringForSeconds(Env.user.selectedPlaneState.GetRemainSecondsForState());
				_actionPriceLabel.Text = string.Format("{0:0}", Env.user.GetSpeedUpPrice(Env.user.selectedPlaneState.GetRemainSecondsForState()));		
				
				yield return new WaitForSeconds(1);
				
			}
			UpdateInfoForSelectedPlane();
			ShowFxForUpgrade();
		}		
		
		#endregion 
		#region Plane info panel
		
		void UpdateReferencesForPlaneInfo()
		{
			_planeNameLabel 			= GameObject.Find("PlaneNameLabel" ).GetComponent<dfLabel>();
			_planeTierLabel 			= GameObject.Find("TierValLabel" ).GetComponent<dfLabel>();
			_planeUpgradeLevelLabel 	= GameObject.Find("PlaneLevelValLabel" ).GetComponent<dfLabel>();
			_planeHealthLabel 			= GameObject.Find("HealthValLabel" ).GetComponent<dfLabel>();
			_planeControlLabel 			= GameObject.Find("ControlValLabel" ).GetComponent<dfLabel>();
			_planeGunsLabel 			= GameObject.Find("GunsValLabel" ).GetComponent<dfLabel>();
			_planeBombsLabel 			= GameObject.Find("BombsValLabel" ).GetComponent<dfLabel>();
			_planeClassSprite 			= GameObject.Find("PlaneClassSprite" ).GetComponent<dfSprite>();
		}
		
		/// <summary>
		/// Fills the stats panel from a config that already includes applied upgrades. Tiers above
		/// 1 also show the multiplier panel, for example "x3" for tier 3.
		/// </summary>
		void UpdatePlaneInfoPanel(PlaneCfg plane)
		{
			_planeNameLabel.Text = plane.uiName;
			_planeTierLabel.Text = string.Format("{0}", 
			                     plane.tier);
			_planeUpgradeLevelLabel.Text = string.Format("{0}", 
			                     plane.upgradeLevel);
			_planeHealthLabel.Text = string.Format("{0:0}", 
			                     plane.uiHealth);
			_planeControlLabel.Text = string.Format("{0:0}", 
			                     plane.flightParameters.uiParam);
			_planeGunsLabel.Text =string.Format("{0:0}", 
			                     plane.gunCfg.uiParam);
			_planeBombsLabel.Text = string.Format("{0:0}", 
			                     plane.bombCfg.uiParam);
		    _planeClassSprite.SpriteName = SelectSpriteForPlaneClass(plane.planeClass);
			
			if (plane.tier > 1)
			{ 
				_multPanel.IsVisible = true;
				_multValLabel.Text = string.Format("x{0}", plane.tier);
			}
			else 
			{
                _multPanel.IsVisible = false;
			}
		}
		
		/// <summary>
		/// Any class other than the three listed falls back to a fixed sprite name.
		/// </summary>
		string SelectSpriteForPlaneClass(PlaneCfg.PlaneClass planeClass)
		{
			switch (planeClass)
			{
				case PlaneCfg.PlaneClass.Fighter:	return UIGlobals.icon_PlaneClassFighter;
				case PlaneCfg.PlaneClass.Attacker:	return UIGlobals.icon_PlaneClassAttacker;
				case PlaneCfg.PlaneClass.Bomber: 	return UIGlobals.icon_PlaneClassBomber;
				default:							return "icon_damage_white_32";
			}
		}
		
		#endregion
		#region upgrade panel
		
		/// <summary>
		/// Looks up the numbered slot objects, tells each one its index, and subscribes to its
		/// select and apply events. It is called once per bind, so rebinding adds the handlers
		/// again.
		/// </summary>
		void UpdateUpgradeSlotsBinding()
		{
			string name = "UpgradeListElemnt";
			_upgradeSlots = new UpgradeListElemntEvents[_upgradeSlostCount];
			for (int i = 0; i < _upgradeSlostCount; i++)
			{
				_upgradeSlots[i] = GameObject.Find(name + i).GetComponent<UpgradeListElemntEvents>();
				_upgradeSlots[i].elementIndex = i;
			}
			foreach (UpgradeListElemntEvents ul in _upgradeSlots)
			{
				ul.ElementSelected += OnUpgradeSlotSelected;
				ul.UpgradeApplied += OnUpgradeSlotApplied;
			}	
		}
		
		/// <summary>
		/// Requests up to five not yet installed upgrades. Slots beyond the number found are
		/// deactivated, so with 3 found, slots 3 and 4 are hidden. Each shown slot gets an icon
		/// chosen by the upgrade's subtype, plus the upgrade itself.
		/// </summary>
		void FillUpgradesSlotsInfo()
		{
			int slotsCount = _upgradeSlostCount;//the only slots count for upgrading
			float newHealth = 0;
			float newControl = 0;
			float newGuns = 0;
			float newBombs = 0;
			
			PlaneUpgradeCfg[] upgradesFound = Env.configs.GetFirstUninstalledUpgrades(Env.user.selectedPlane, 
			                                                                          Env.user.selectedPlaneState.appliedUpgradesIds, slotsCount);
			
			for (int i = 0; i < slotsCount; i++)
			{
				newHealth = 0;
				newControl = 0;
				newGuns = 0;
				newBombs = 0;
				
				if (i >= upgradesFound.Length)
				{
					_upgradeSlots[i].gameObject.SetActive(false);
				} else {
					string sprite = string.Empty;
					PlaneUpgradeCfg found = upgradesFound[i];
					
					if (found is PlaneFlightUpgradeCfg)
					{
						sprite = UIGlobals.icon_PlaneControls;
						PlaneFlightUpgradeCfg fcfg = (PlaneFlightUpgradeCfg) found;
						newControl 	= fcfg.uiControlAddition;						
					}
					
					if (found is PlaneHealthUpgradeCfg)
					{ 
						sprite = UIGlobals.icon_PlaneHealth;
						PlaneHealthUpgradeCfg hcfg = (PlaneHealthUpgradeCfg) found;
						newHealth 	= hcfg.uiHealthAddition;						
					}
					
					if (found is PlaneGunUpgradeCfg)
					{ 
						sprite = UIGlobals.icon_PlaneGuns;
						PlaneGunUpgradeCfg gcfg = (PlaneGunUpgradeCfg) found;
						newGuns 	= gcfg.uiParamAddition;						
					}
					
					if (found is PlaneBombUpgradeCfg)
					{  
						sprite = UIGlobals.icon_PlaneBombs;
						PlaneBombUpgradeCfg bcfg = (PlaneBombUpgradeCfg) found;
						newBombs 	= bcfg.uiParamAddition;										
					}
					
					_upgradeSlots[i].gameObject.SetActive(true);					
					_upgradeSlots[i].SetElementContent(sprite, found);
				}
			}
		}
		
		/// <summary>
		/// Redraws the stats first so earlier previews are removed. It then appends the selected
		/// upgrade's gain in green to the matching label, for example "120 [color
		/// #AAFFAA]+15[/color]".
		/// </summary>
		private void OnUpgradeSlotSelected(int index, PlaneUpgradeCfg data)
		{
			UpdateInfoForSelectedPlane();
			PlaneHealthUpgradeCfg hcfg = data as PlaneHealthUpgradeCfg;
			PlaneFlightUpgradeCfg fcfg = data as PlaneFlightUpgradeCfg;
			PlaneGunUpgradeCfg gcfg = data as PlaneGunUpgradeCfg;
			PlaneBombUpgradeCfg bcfg = data as PlaneBombUpgradeCfg;
			string green = "[color #AAFFAA]";
			if (hcfg != null)
			{
				_planeHealthLabel.Text = _planeHealthLabel.Text + " " + green + "+"+ hcfg.uiHealthAddition + "[/color]";
			}
			if (fcfg != null)
			{
				_planeControlLabel.Text = _planeControlLabel.Text + " " + green + "+"+ fcfg.uiControlAddition + "[/color]";
			}
			
			if (gcfg != null)
			{
				_planeGunsLabel.Text = _planeGunsLabel.Text + " " + green + "+"+ gcfg.uiParamAddition + "[/color]";
			}
			
			if (bcfg != null)
			{
				_planeBombsLabel.Text = _planeBombsLabel.Text + " " + green + "+"+ bcfg.uiParamAddition + "[/color]";
			}	
		}
		
		/// <summary>
		/// Pays for the upgrade in soft currency. On success it starts the timed upgrade, grants XP
		/// and checks for a level-up, then closes the panel and logs analytics. The refresh after
		/// SpendSC runs whether or not payment succeeded.
		/// </summary>
		private void OnUpgradeSlotApplied(int index, PlaneUpgradeCfg data)
		{
			Env.user.SpendSC(data.price, 
			() => 
			{
				Env.user.selectedPlaneState.StartUpgrade(data.id, data.time);
				
				//add xp for upgrade
				Env.user.currentXP += data.xpGain;
				
				CheckIsLevelUp();
				
				ShowUpgradesPanel(false);
				UpdateInfoForSelectedPlane(); 
				
				Env.analytic.PlaneUpgradeEvent(Env.user.selectedPlane.id, data.id, 
				                               data.price, data.xpGain);
				
				Debug.Log ("Applied  " + data.id);
				
			}, null);
			UpdateInfoForSelectedPlane();
		}
		
		/// <summary>
		/// Swaps the plane selection panel with the upgrades panel and resets focus to the first
		/// slot. Closing refreshes the stats so preview text from OnUpgradeSlotSelected is cleared.
		/// </summary>
		private void ShowUpgradesPanel(bool show)
		{
			_selectPlanePanel.IsVisible = !show;
			_upgradePlanePanel.IsVisible = show;
			foreach (UpgradeListElemntEvents ul in _upgradeSlots)
			{
				ul.Unfocus();
			}
			_upgradeSlots[0].SetFocus();
			
			if (!show)
			{
				UpdateInfoForSelectedPlane();
			}
			
			if (show)
			{
				TutorialController.ShowTutorialForStep(TutorialStep.Upgrade);
			}
		}
		#endregion
		
		/// <summary>
		/// Applies the finished upgrade, plays the effect, and redraws the panel with the new
		/// stats.
		/// </summary>
		void FinishUpgrade()
		{			
			Env.user.selectedPlaneState.FinishCurrentUpgrade();
			ShowFxForUpgrade();
			UpdateInfoForSelectedPlane();
		}
		
		/// <summary>
		/// Entering consumables sets _shopState, which makes the next Play press launch the game.
		/// </summary>
		private void ShowConsumablesPanel()
		{
			HideAllPanels();			
			_consumablesPanel.IsVisible = true;
			_shopState = ShopState.Consumables;
		}
		
		private void CloseConsumablesPanel()
		{
			SetDefaultPanelVisibility();
			_shopState = ShopState.Planes;
		}
		
		/// <summary>
		/// UI-facing plane states. Unlike the stored PlaneState, it also covers ownership and level
		/// lock.
		/// </summary>
		public enum SelectedPlaneState
		{
		    NoActionsAvaiable = 0,
			ReadyForUpgrade   = 1,
			Repairing		  = 2,
			Upgrading         = 3,
			HaveToBuy		  = 4,
			LockedByLevel     = 5
		}
		
		/// <summary>
		/// Stays ReadyForUpgrade until UpdateInfoForSelectedPlane first runs.
		/// </summary>
		private SelectedPlaneState 	_selectedPlaneState = SelectedPlaneState.ReadyForUpgrade;
		
		/// <summary>
		/// Each purchase adds one to both purchase counters. The tier achievement receives the
		/// bought plane's tier.
		/// </summary>
		void UpdateBuyPlaneAchievements (int newPlaneTier)
		{
			AchievementsController.instance.AddToAchievement("buy_1_new_plane", 1);
			AchievementsController.instance.AddToAchievement("buy_3_new_plane", 1);
			AchievementsController.instance.UpdateAchievement("buy_tier_2_plane", newPlaneTier);
		}
		
		//achievements
		[BindGetComponent(typeof(dfSprite), "AchievementsCountBadge")]
		private dfSprite _achievementsCountBadge;
		[BindGetComponent(typeof(dfLabel), "AchievementsCountLabel")]
		private dfLabel _achievementsCount;
		
		/// <summary>
		/// Shows the badge with the count only while there are unclaimed achievements.
		/// </summary>
		void UpdateAchievementsBadge()
		{
			int count = AchievementsController.instance.GetUnClaimedAchievementsCount();
			if (count > 0)
			{
				_achievementsCountBadge.IsVisible = true;
				_achievementsCount.Text = count.ToString();
			} else {
				_achievementsCountBadge.IsVisible = false;
			}
		}
		
		/// <summary>
		/// Registers work to run once the shop level loads: rebinding, the badge, server init, and
		/// creating the user (if needed) before loading their data. It then starts loading that
		/// level. _maxPlanesIndex is the last config index, so 6 planes give 5.
		/// </summary>
		public void Show()
		{	
			string loadingScreenName = "Planes_Shop_UI";
			OnLevelLoadAction.Add(loadingScreenName, () => 
			                                   {  
				UpdateBind(); UpdateAchievementsBadge();
				Env.server.Init();
				Env.server.CreateUserIfNeed(Env.user.name, () => Env.server.LoadUserData(true, null, null), null);
											});
			LevelLoader.Load(new LevelLoader.LoadingCfg() { levelName = loadingScreenName});
			Debug.Log ("Show shop UI");
			CheckIsLevelUp();
			_maxPlanesIndex = Env.configs["Planes"].Length - 1;
		}
		#region FX
		/// <summary>
		/// Spawns the sparks effect at the current plane model. Nothing happens if the resource is
		/// missing.
		/// </summary>
		void ShowFxForUpgrade()
		{
			GameObject planeFx = (GameObject) Resources.Load("FX/UI/Sparks_FX");
			
			if (planeFx != null)
			{
				GameObject.Instantiate(planeFx, _planeGO.transform.position, Quaternion.identity );
			}
		}
		
		#endregion
		
		/// <summary>
		/// The dialog's input string is ignored.
		/// </summary>
		void Quit(string input)
		{
			Application.Quit();
		}
	}
}
