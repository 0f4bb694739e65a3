/*
 * Runs the in-match HUD: fields and handlers carry bind attributes naming UI controls and events,
 * and HUDOnLoadActions calls UpdateBind before Init, so Init can rely on those fields being set.
 * Init subscribes to game-mode, bombing-mode and quick-chat events, which keep the health, ammo,
 * reload countdowns, team power bars, time label, three-line chat and floating plane and
 * ground-target markers up to date. The user's plane is kept in _userWarPlane and replaced on each
 * user spawn, and control handlers send input to its flight and weapon controllers. OnDestroy
 * undoes Init's subscriptions. Game over opens a result popup whose callbacks leave the match.
 */
using ZenriRo.UnityExtentions;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{

	/// <summary>
	/// Created and driven by HUDOnLoadActions, whose Start binds and then initialises it and whose
	/// OnDestroy tears it down.
	/// </summary>
	public class HUDModel : BaseSelfBindModel
	{
		/// <summary>
		/// Kept out of binding because it comes from the game mode, not from the UI; it stays null
		/// until the user has a plane.
		/// </summary>
		[SmartBinder.BindIgnore]
		WarPlane _userWarPlane;

		[SmartBinder.Unity.BindGetComponent( typeof( dfPanel ), "ControlsPanel" )]
		private dfPanel _controlsPanel;

		[SmartBinder.Unity.BindGetComponent( typeof( dfPanel ), "EscMenuPanel" )]
		private dfPanel _escMenuPanel;

		[SmartBinder.Unity.BindGetComponent( typeof( dfPanel ), "ChatOptionsPanel" )]
		private dfPanel _chatOptionsPanel;

		[SmartBinder.Unity.BindGetComponent( typeof( dfPanel ), "DeathCameraPanel" )]
		private dfPanel _destroyCameraPanel;

		[SmartBinder.Unity.BindGetComponent( typeof( dfPanel ), "PlaneInfoPanel" )]
		private dfPanel _planeInfoPanel;

		[SmartBinder.Unity.BindGetComponent( typeof( dfLabel ), "ChatLabel" )]
		dfLabel _chatLabel;

		[SmartBinder.Unity.BindGetComponent( typeof( dfLabel ), "HealthLabel" )]
		dfLabel _healthLabel;

		[SmartBinder.Unity.BindGetComponent( typeof( dfLabel ), "MGunLabel" )]
		dfLabel _gunLabel;

		[SmartBinder.Unity.BindGetComponent( typeof( dfLabel ), "BombsLabel" )]
		dfLabel _bombLabel;

		[SmartBinder.Unity.BindGetComponent( typeof( dfLabel ), "InfoLabel" )]
		dfLabel _infoLabel;

		[SmartBinder.Unity.BindGetComponent( typeof( dfLabel ), "ScorePanel/Label" )]
		dfLabel _timeLimitLabel;

		/// <summary>
		/// The friendly bar is tied to the control named for the blue team and the enemy bar to the
		/// red one, whatever team the user is on; TeamPowerChanged picks the bar by isEnemy.
		/// </summary>
		[SmartBinder.Unity.BindGetComponent( typeof( dfProgressBar ), "BlueTeamProgress" )]
		dfProgressBar _friendsProgressBar;

		[SmartBinder.Unity.BindGetComponent( typeof( dfProgressBar ), "RedTeamProgress" )]
		dfProgressBar _foeProgressBar;

		/// <summary>
		/// Each weapon has a radial fill and a label on its button that appear only during a
		/// reload; CountDownCoroutine drains the fill from 1 toward 0.
		/// </summary>
		[SmartBinder.Unity.BindGetComponent( typeof( dfRadialSprite ), "BombsSectorFill" )]
		dfRadialSprite _bombsCountDownSprite;

		[SmartBinder.Unity.BindGetComponent( typeof( dfLabel ), "BombsCountDownLabel" )]
		dfLabel _bombsCountDownLabel;

		[SmartBinder.Unity.BindGetComponent( typeof( dfRadialSprite ), "GunsSectorFill" )]
		dfRadialSprite _gunsCountDownSprite;

		[SmartBinder.Unity.BindGetComponent( typeof( dfLabel ), "GunsCountDownLabel" )]
		dfLabel _gunsCountDownLabel;

		[SmartBinder.Unity.BindGetComponent( typeof( dfButton ), "Joystick" )]
		dfButton _joystickRoot;

		string _playerNickName = string.Empty;
		/// <summary>
		/// Colours put into the [color ...] markup of chat name tags, chosen by whether the sender
		/// is on the user's team.
		/// </summary>
		string _friendlyTeamColor = "#1111FF";
		string _enemyTeamColor = "#FF1111";
		/// <summary>
		/// The three most recent chat lines, oldest first; each ends in a newline, so joining them
		/// stacks them on the label.
		/// </summary>
		string _chatLine1 = string.Empty;
		string _chatLine2 = string.Empty;
		string _chatLine3 = string.Empty;

		/// <summary>
		/// Index within the user's team of the last camera target; starting at -1 makes the first
		/// switch try index 0.
		/// </summary>
		int _lastCameraTargetIndex = -1;


		public override string GetViewObjectName()
		{
			return "UI Root";
		}

		/// <summary>
		/// Must run after binding, because it writes to bound controls, and while an active game
		/// mode exists.
		/// </summary>
		public void Init()
		{
			Env.game.activeGameMode.onUserPlayersPlaneSpawned += OnUserPlaneSpawned;
			Env.game.activeGameMode.onPlayersPlaneSpawned += OnPlaneSpawned;
			Env.game.activeGameMode.onGameRestTimeChanged += OnRestTimeChanged;
			Env.game.activeGameMode.onPlayerPlaneDestroyed += OnPlayerPlaneDestroyed;
			Env.game.activeGameMode.onUserPlayerPlaneDestroyed += OnUserPlaneDestroyed;
			( Env.game.activeGameMode as ITeamGameMode ).onTeamPowerChanged += TeamPowerChanged;
			Env.game.activeGameMode.onGameOver += OnGameOver;

			// Null if the user has not spawned yet; the check at the end of Init handles a plane
			// that already exists.
			_userWarPlane = Env.game.activeGameMode.userPlayer.warPlane;
			_playerNickName = Env.user.name;

			_bombsCountDownSprite.IsVisible = false;
			_gunsCountDownSprite.IsVisible = false;
			// Only bombing modes raise land-target events, so other modes skip this subscription.
			GameModeBombing mode = Env.game.activeGameMode as GameModeBombing;
			if ( mode != null ) {
				mode.onLandTargetDestroyed += OnLandTargetDestroyed;
			}

			SetDefaultPanelVisibility();

			// If the chat does not exist yet, subscribe once it is created; OnChatCreated removes
			// itself, so it runs only once.
			if ( QuickChat.instance == null ) {
				QuickChat.chatCreatedEvent += OnChatCreated;
			} else {
				QuickChat.instance.chatMessageEvent += OnChatMessage;
			}

			// Planes spawned before the HUD scene was in place get their read-outs and markers now.
			foreach ( IPlayer player in Env.game.activeGameMode.players ) {
				if ( player.warPlane != null ) {
					OnPlaneSpawned( player );
				}
			}
			if ( _userWarPlane != null ) {
				OnUserPlaneSpawned( Env.game.activeGameMode.userPlayer );
			}
		}

		/// <summary>
		/// rest and count are ignored; any target destroyed on the user's team replaces the info
		/// text with a base-under-attack warning.
		/// </summary>
		void OnLandTargetDestroyed( ITeam team, IPlayer attacker, int rest, int count )
		{
			if ( !team.isEnemy ) {
				_infoLabel.Text = LocalizationUtil.Localize( "#your_base_under_attack" );
			}
		}

		void OnChatCreated( QuickChat chat )
		{
			QuickChat.chatCreatedEvent -= OnChatCreated;
			chat.chatMessageEvent += OnChatMessage;
		}

		/// <summary>
		/// The message is a text tag localized on receipt. Ids the mode cannot resolve are dropped,
		/// and the name colour follows the sender's team.
		/// </summary>
		void OnChatMessage( int playerId, string msg )
		{
			Debug.Log( string.Format( "OnChatMessage({0}, {1})", playerId, msg ) );

			IPlayer p = Env.game.activeGameMode.GetPlayer( playerId );

			if ( p != null ) {
				WriteToChat( LocalizationUtil.Localize( msg ), p.name, !p.team.isEnemy );
			}
		}

		/// <summary>
		/// Hides the death-camera panel, sets the info text for the win reason, and opens the win,
		/// lose or draw popup. On a win only Disconnect sets text. Both popup callbacks leave the
		/// match the same way.
		/// </summary>
		void OnGameOver( IGameMode game )
		{
			_destroyCameraPanel.IsVisible = false;
			if ( game.gameResults.gameState == GameResultState.Win ) {
				PopUps.VictoryPopup(str =>
				{
					Leave( "Gameover" );
				}, delegate{ Leave( "Gameover" ); } );

				if ( game.gameResults.winReason == GameWinReason.Disconnect ) {
					_infoLabel.Text = LocalizationUtil.Localize( "disconnect" );
				}
			} else if ( game.gameResults.gameState == GameResultState.Lose ) {

				// These are separate ifs, but at most one matches because winReason holds a single
				// value.
				if ( game.gameResults.winReason == GameWinReason.Kills ) {
					_infoLabel.Text = LocalizationUtil.Localize( "#your_team_destroyed" );
				}
				if ( game.gameResults.winReason == GameWinReason.Mission ) {
					_infoLabel.Text = LocalizationUtil.Localize( "#your_base_destroyed" );
				}
				if ( game.gameResults.winReason == GameWinReason.Timeout ) {
					_infoLabel.Text = LocalizationUtil.Localize( "time_out" );
				}
				if ( game.gameResults.winReason == GameWinReason.Disconnect ) {
					_infoLabel.Text = LocalizationUtil.Localize( "disconnect" );
				}			
				PopUps.DefeatPopup( 
					delegate( string str ) { Leave( "Gameover" ); }, 
					delegate { Leave( "Gameover" ); } 
				);

			} else if ( game.gameResults.gameState == GameResultState.Draw ) {
				if ( game.gameResults.winReason == GameWinReason.Timeout ) {
					_infoLabel.Text = LocalizationUtil.Localize( "#time_out" );
				}

				if ( game.gameResults.winReason == GameWinReason.Disconnect ) {
					_infoLabel.Text = LocalizationUtil.Localize( "#disconnect" );
				}		

				PopUps.DrawPopup(
					delegate( string str ) { Leave( "Gameover" ); },
					delegate { Leave( "Gameover" ); }
				);
			}
		}

		/// <summary>
		/// Unhooks every handler Init subscribed, since the mode and the chat outlive the HUD scene.
		/// </summary>
		public void OnDestroy()
		{
			// Unbinds the UI first, then removes each subscription Init made. The active mode must
			// still be set and still be an ITeamGameMode. Removing OnChatCreated again is
			// harmless, since removing an absent handler does nothing.
			_binder.UnbindAll();
			Env.game.activeGameMode.onUserPlayersPlaneSpawned -= OnUserPlaneSpawned;
			Env.game.activeGameMode.onPlayersPlaneSpawned -= OnPlaneSpawned;
			Env.game.activeGameMode.onGameRestTimeChanged -= OnRestTimeChanged;
			( Env.game.activeGameMode as ITeamGameMode ).onTeamPowerChanged -= TeamPowerChanged;
			Env.game.activeGameMode.onPlayerPlaneDestroyed -= OnPlayerPlaneDestroyed;
			Env.game.activeGameMode.onUserPlayerPlaneDestroyed -= OnUserPlaneDestroyed;
			Env.game.activeGameMode.onGameOver -= OnGameOver;
			GameModeBombing mode = Env.game.activeGameMode as GameModeBombing;
			if ( mode != null ) {
				mode.onLandTargetDestroyed -= OnLandTargetDestroyed;
			}
			QuickChat.chatCreatedEvent -= OnChatCreated;
			if ( QuickChat.instance != null ) {
				QuickChat.instance.chatMessageEvent -= OnChatMessage;
			}
		} 

		void OnRestTimeChanged( float restSeconds )
		{
			// The cast truncates toward zero, so 125.9 s gives 125, which is minutes 2 and seconds
			// 5; the {1:00} format pads this to "2 : 05".
			int sec = (int)restSeconds;
			int minutes = sec / 60;
			int seconds = sec % 60;

			_timeLimitLabel.Text = string.Format( "{0} : {1:00}", minutes, seconds );
		}

		/// <summary>
		/// power goes into the bar's Value unchanged.
		/// </summary>
		void TeamPowerChanged( ITeam team, float power )
		{
			if ( team.isEnemy ) {
				_foeProgressBar.Value = power;
			} else {
				_friendsProgressBar.Value = power;
			}
		}


 
		/// <summary>
		/// Hooks damage and weapon events on each newly spawned user plane, swaps the death-camera
		/// panel back for the controls, fills in the starting values, places ground-target markers
		/// and starts recording.
		/// </summary>
		void OnUserPlaneSpawned( IPlayer userPlayer )
		{
			Debug.Log( "OnUserPlaneSpawned" );
			_userWarPlane = userPlayer.warPlane;
			_destroyCameraPanel.IsVisible = false;
			ShowPlayerControls( true );

			_userWarPlane.destructible.damageEvent += OnUserPlaneDamage;

			// Either slot may be empty; a missing weapon leaves its label and handlers untouched.
			var gunWeapon = _userWarPlane.weaponController.GetWeaponInSlot( WeaponSlot.Gun );
			var bombWeapon = _userWarPlane.weaponController.GetWeaponInSlot( WeaponSlot.Bomb );

			SetHealthText( _userWarPlane.destructible.health );
			if ( gunWeapon != null ) {
				gunWeapon.clipAmountChangedEvent += GunAmmoChanged;
				gunWeapon.reloadingStartedEvent += GunReloadingStarted;
				SetGunClip( gunWeapon.clipAmount );
			}
			if ( bombWeapon != null ) {
				bombWeapon.clipAmountChangedEvent += BombsAmmoChanged;
				bombWeapon.reloadingStartedEvent += BombReloadingStarted;
				SetBombClip( bombWeapon.clipAmount );
			}
			// The user's team name decides which ground targets get friendly rather than enemy
			// markers.
			SetupTargetsPointers( userPlayer.team.teamName );
			StartVideoRecording();
		}

		void GunReloadingStarted( IProjectileWeapon weapon, float reloadTime )
		{
			// ExternalCoroutine runs the countdown, so it is not tied to any component of this
			// model.
			ExternalCoroutine.Start( CountDownCoroutine( _gunLabel, _gunsCountDownLabel, _gunsCountDownSprite, reloadTime ) );
		}

		void BombReloadingStarted( IProjectileWeapon weapon, float reloadTime )
		{
			ExternalCoroutine.Start( CountDownCoroutine( _bombLabel, _bombsCountDownLabel, _bombsCountDownSprite, reloadTime ) );
		}

		void GunAmmoChanged( IProjectileWeapon weapon )
		{
			SetGunClip( weapon.clipAmount );
		}

		void BombsAmmoChanged( IProjectileWeapon weapon )
		{
			SetBombClip( weapon.clipAmount );
		}

		void OnUserPlaneDamage( IDestructible destructible, DamageInfo damageInfo )
		{
			// Reads health from the stored plane rather than from the event arguments.
			SetHealthText( _userWarPlane.destructible.health );
		}

		void SetHealthText( float healthVal )
		{
			// The cast truncates, so 37.8 health shows as "37".
			_healthLabel.Text = ( (int)healthVal ).ToString();
		}

		void SetGunClip( int clipAmount )
		{
			_gunLabel.Text = clipAmount.ToString();
			// Reset to white because CountDownCoroutine paints the label red during a reload.
			_gunLabel.Color = Color.white;
		}

		/// <summary>
		/// Every 0.1 s it writes the remaining time with one decimal to the panel label and the
		/// optional button label, and sets the fill to remaining / duration. For example, a 2 s
		/// reload at 0.5 s elapsed shows "1.5s" with fill 0.75. It hides the sprite and stops once
		/// 0.1 s or less remains. It measures Time.time, so it follows scaled game time.
		/// </summary>
		IEnumerator CountDownCoroutine( dfLabel panelLabel, dfLabel buttonLabel, dfRadialSprite buttonSprite, float remainSec )
		{
			float periodTime = 0.1f;
			// One WaitForSeconds instance is reused for every pass.
			YieldInstruction period = new WaitForSeconds( periodTime );
			float endTime = Time.time + remainSec;
			if ( buttonSprite != null ) {
				buttonSprite.IsVisible = true;
			}
			float duration = remainSec;

			while ( true ) {
				remainSec = endTime - Time.time;

				// Checked before writing, so the last pass never covers the clip the reload's end
				// has put back on the label.
				if ( remainSec <= periodTime ) {
					if ( buttonSprite != null ) {
						buttonSprite.IsVisible = false;
					}
					yield break;
				}

				panelLabel.Text = string.Format( "{0:0.0}{1}", remainSec, "s" );
				panelLabel.Color = Color.red;

				if ( buttonLabel != null ) {
					buttonLabel.Text = string.Format( "{0:0.0}{1}", remainSec, "s" );
				}
				if ( buttonSprite != null ) {
					// duration is never zero here, because a reload of 0.1 s or less exits at the
					// check above before any division.
					buttonSprite.FillAmount = remainSec / duration;
				}
				yield return period;
			}
		}

		void SetBombClip( int clipAmount )
		{
			_bombLabel.Text = clipAmount.ToString();
			_bombLabel.Color = Color.white;
		}

		void SetBombReload( int remainSec )
		{
			_bombLabel.Text = remainSec + "s";
		}

		void SetDefaultPanelVisibility()
		{
			_escMenuPanel.IsVisible = false;
			_chatOptionsPanel.IsVisible = false;
		}

		/// <summary>
		/// Recording starts only when both the platform and recording are supported. The thumbnail
		/// subscription is made before TakeThumbnail so that the listener is in place first.
		/// </summary>
		void StartVideoRecording()
		{
			Debug.Log( "Trying start Everyplay recording..." );
			if ( Everyplay.IsSupported() && Everyplay.IsRecordingSupported() ) {
				Debug.Log( "Starting Everyplay recording..." );
				EveryPlayThumbnailUtil.SubscribeToThumbnailChange();
				Everyplay.TakeThumbnail();
				Everyplay.StartRecording();
			}
		}

		[SmartBinder.Unity.DFGUI.BindToControlMouseDown( "BackButton" )]
		void BackButtonClick( dfControl control, dfMouseEventArgs mouseEvent )
		{
			ShowEscMenu();
		}

		[SmartBinder.Unity.DFGUI.BindToControlMouseDown( "ResumeButton" )]
		void ResumeButtonClick( dfControl control, dfMouseEventArgs mouseEvent )
		{
			HideEscMenu();
		}

		[SmartBinder.Unity.DFGUI.BindToControlMouseDown( "LeaveButton" )]
		void LeaveButtonClick( dfControl control, dfMouseEventArgs mouseEvent )
		{
			HideEscMenu();
			Leave( "Leave" );
		}

		[SmartBinder.Unity.DFGUI.BindToControlMouseDown( "OptionsButton" )]
		void OptionsButtonClick( dfControl control, dfMouseEventArgs mouseEvent )
		{
			HideEscMenu();
			PopUps.OptionsWindow();
		}

		[SmartBinder.Unity.DFGUI.BindToComponentEvent( "onJoysticEvent", typeof( Joystick_DF ), "Joystick" )]
		void OnJoystick( Vector2 delta )
		{
			// NaN joystick components are set to 0, so the flight controller never gets NaN; z is
			// always 0.
			if ( _userWarPlane != null ) {
				Vector3 dir = new Vector3( delta.x, delta.y, 0 );
				if ( float.IsNaN( dir.x ) ) {
					dir.x = 0;
				}
				if ( float.IsNaN( dir.y ) ) {
					dir.y = 0;
				}
				_userWarPlane.flightController.targetDirection = dir;
			}
		}

		/// <summary>
		/// Hold-to-fire: MouseDown starts the slot and MouseUp stops it, so firing lasts while the
		/// button is held.
		/// </summary>
		[SmartBinder.Unity.DFGUI.BindToButtonEvent( "MouseDown", "ButtonGuns" )]
		void OnFireDown( dfControl control, dfMouseEventArgs mouseEvent )
		{
			_userWarPlane.weaponController.StartFire( WeaponSlot.Gun );
		}

		[SmartBinder.Unity.DFGUI.BindToButtonEvent( "MouseUp", "ButtonGuns" )]
		void OnFireUp( dfControl control, dfMouseEventArgs mouseEvent )
		{
			_userWarPlane.weaponController.StopFire( WeaponSlot.Gun );
		}

		[SmartBinder.Unity.DFGUI.BindToButtonEvent( "MouseDown", "ButtonBombs" )]
		void OnBombsDown( dfControl control, dfMouseEventArgs mouseEvent )
		{
			_userWarPlane.weaponController.StartFire( WeaponSlot.Bomb );
		}

		[SmartBinder.Unity.DFGUI.BindToButtonEvent( "MouseUp", "ButtonBombs" )]
		void OnBombsUp( dfControl control, dfMouseEventArgs mouseEvent )
		{
			_userWarPlane.weaponController.StopFire( WeaponSlot.Bomb );
		}

		[SmartBinder.Unity.DFGUI.BindToButtonEvent( "MouseDown", "NextCameraButton" )]
		void OnCameraSwitch( dfControl control, dfMouseEventArgs mouseEvent )
		{
			SwitchCameraOnNextFrindlyPlane();
		}

		void HideEscMenu()
		{
			_escMenuPanel.IsVisible = false;
		}

		/// <summary>
		/// Brought to the front and laid out again so it draws over the rest of the HUD once
		/// visible.
		/// </summary>
		void ShowEscMenu()
		{
			_escMenuPanel.IsVisible = true;

			_escMenuPanel.BringToFront();
			_escMenuPanel.PerformLayout();
		}

		/// <summary>
		/// The input argument is not read. Once StopGame's callback runs, the start parameters are
		/// reset and the post-match screen is shown.
		/// </summary>
		void Leave( string input )
		{
			Env.game.StopGame( delegate ( GameModeEndInfo endGameInfo ) {
				Env.game.ResetStartParams();
				Env.gui.postMatch.Show();
			} );
		}

		[SmartBinder.Unity.DFGUI.BindToControlMouseDown( "ChatButton" )]
		void ChatButtonClick( dfControl control, dfMouseEventArgs mouseEvent )
		{
			_chatOptionsPanel.IsVisible = true;
			_chatOptionsPanel.BringToFront();
			_chatOptionsPanel.PerformLayout();
		}

		[SmartBinder.Unity.DFGUI.BindToControlMouseDown( "ChatOptionsCloseButton" )]
		void ChatOptionsCloseButtonClick( dfControl control, dfMouseEventArgs mouseEvent )
		{
			_chatOptionsPanel.IsVisible = false;
		}


		/// <summary>
		/// Every quick-chat button shares one handler; the message sent is the text cached on the
		/// pressed button's ButtonTextCache, not the control name.
		/// </summary>
		[SmartBinder.Unity.DFGUI.BindToControlMouseDown( 
			"CO_General_Bye_Button",
			"CO_General_Disagree_Button",
			"CO_General_Hi_Button",
			"CO_General_Please_Button",
			"CO_General_Roger_Button",
			"CO_General_Sorry_Button",
			"CO_General_ThankYou_Button",
			"CO_General_YouWelcome_Button",
			"CO_Game_AttackAir_Button",
			"CO_Game_AttackGround_Button",
			"CO_Game_BadGame_Button",
			"CO_Game_Cover_Me_Button",
			"CO_Game_Cover_You_Button",
			"CO_Game_GoodGame_Button",
			"CO_Game_Loosing_Button",
			"CO_Game_Wining_Button",
			"CO_Team_AllYourself_Button",
			"CO_Team_BadTeam_Button",
			"CO_Team_EnemyBad_Button",
			"CO_Team_EnemyGood_Button",
			"CO_Team_GoodTeam_Button",
			"CO_Team_Loosers_Button",
			"CO_Team_NotYou_Button",
			"CO_Team_PlayTogether_Button",
			"CO_Emotion_Bad_Button",
			"CO_Emotion_Excellent_Button",
			"CO_Emotion_Good_Button",
			"CO_Emotion_Great_Button",
			"CO_Emotion_OK_Button",
			"CO_Emotion_Terrible_Button",
			"CO_Emotion_Whatever_Button",
			"CO_Emotion_Worse_Button"
		 )]
		void QuickChatButtonClick( dfControl control, dfMouseEventArgs mouseEvent )
		{
			// Without a chat instance or a ButtonTextCache on the button, the press does nothing.
			if ( QuickChat.instance != null ) {
				ButtonTextCache bt = control.GetComponent<ButtonTextCache>();
				if ( bt ) {
					QuickChat.instance.SendChatMessage( Env.game.activeGameMode.userPlayer.id, bt.text );
				}
			}
		}

		/// <summary>
		/// Closes the chat options panel, moves each line up one and drops the oldest, then adds
		/// the new line with a team-coloured name tag. For example, lines A, B, C followed by D
		/// become B, C, D.
		/// </summary>
		void WriteToChat( string stringTag, string name, bool friendlyTeam )
		{
			_chatOptionsPanel.IsVisible = false;
			string color;
			if ( friendlyTeam ) {
				color = _friendlyTeamColor;
			} else {
				color = _enemyTeamColor;
			}
			_chatLine1 = _chatLine2;
			_chatLine2 = _chatLine3;
			_chatLine3 = "[color " + color + "] [" + name + "]:[/color] " + stringTag + "\n";

			Debug.Log( stringTag );

			_chatLabel.Text = _chatLine1 + _chatLine2 + _chatLine3;
		}

		/// <summary>
		/// Finds the scene's dfGUIManager, instantiates the named Resources prefab under it, and
		/// brings its root dfControl to the front. Callers use the result directly, so the prefab
		/// must exist and have a dfControl at its root.
		/// </summary>
		GameObject InstantinateUIPrefabByName( string prefabName )
		{
			GameObject go;
			GameObject content = null;
			go = ( UnityEngine.Object.FindObjectOfType( typeof( dfGUIManager ) ) as dfGUIManager ).gameObject;
			if ( go != null ) {
				content = UnityEngine.Object.Instantiate( Resources.Load( prefabName, typeof( GameObject ) ) ) as GameObject;
				content.transform.parent = go.transform;

				dfControl maincontent = content.GetComponent<dfControl>();
				maincontent.BringToFront();
				maincontent.PerformLayout();
			}

			return content;
		}

		void SetupTargetsPointers( TeamNames friendlyTeam )
		{
			// Both teams' targets get markers; only the prefab, friendly or enemy, depends on the
			// user's team.
			TeamNames[] teams = new TeamNames[2] { TeamNames.Team1, TeamNames.Team2 };
			foreach ( var teamName in teams ) {
				List<Destructible> destrList = BombingSetup.instance.GetTeamSetupedDestructibles( teamName );
				foreach ( var item in destrList ) {
					if ( teamName == friendlyTeam ) {
						SpawnPointerOnLandTarget( item.gameObject, true );
					} else {
						SpawnPointerOnLandTarget( item.gameObject, false );
					}
				}
			}
		}

		void OnPlaneSpawned( IPlayer player )
		{
			Debug.Log( "OnPlaneSpawned" );

			SpawnMarkersOnPlayer( player );
		}

		void SpawnMarkersOnPlayer( IPlayer player )
		{
			// The pointer follows the first MeshRenderer found by GetComponentInChildren, which
			// also checks the plane itself, so the plane needs one. The name marker instead
			// follows a child named NameTextPointer.
			GameObject plane = player.warPlane.gameObject;
			GameObject pointAnchor = plane.GetComponentInChildren<MeshRenderer>().gameObject;
			bool friendlyTeam = !player.team.isEnemy;

			SpawnPointerOnPlane( pointAnchor, friendlyTeam );
			SpawnNameOnPlane( plane, player.name, friendlyTeam );
		}

		void SpawnPointerOnPlane( GameObject planePoint, bool friendlyTeam )
		{
			GameObject pointerObj;

			if ( friendlyTeam ) {
				pointerObj = InstantinateUIPrefabByName( "Pointers/FriendlyMarker" );
			} else {
				pointerObj = InstantinateUIPrefabByName( "Pointers/EnemyMarker" );
			}

			FloatingGUIObject floatingGUIObject = pointerObj.GetComponent<FloatingGUIObject>();

			if ( floatingGUIObject != null ) {
				floatingGUIObject.SetTargetObject( planePoint );
				// The pointer hides while its target object is disabled.
				floatingGUIObject._hideIfTargetObjectDisabled = true;
			}
		}

		void SpawnNameOnPlane( GameObject plane, string name, bool friendlyTeam )
		{
			GameObject nameObj;

			if ( friendlyTeam ) {
				nameObj = InstantinateUIPrefabByName( "Pointers/FriendlyNameMarker" );
			} else {
				nameObj = InstantinateUIPrefabByName( "Pointers/EnemyNameMarker" );
			}

			Transform namePoint = TransformUtils.FindTransform( plane.transform, "NameTextPointer" );
			FloatingGUIObject floatingGUIObject = nameObj.GetComponent<FloatingGUIObject>();
			dfLabel nameLabel = nameObj.GetComponent<dfLabel>();

			// If the plane has no NameTextPointer child, the name marker gets no target and no
			// text.
			if ( floatingGUIObject != null && namePoint != null ) {
				floatingGUIObject.SetTargetObject( namePoint.gameObject );
				if ( nameLabel != null ) {
					nameLabel.Text = name;
				}
			}
		}

		void SpawnPointerOnLandTarget( GameObject landPoint, bool friendlyTeam )
		{
			GameObject pointerObj;

			if ( friendlyTeam ) {
				pointerObj = InstantinateUIPrefabByName( "Pointers/FriendlyGroundMarker" );
			} else {
				pointerObj = InstantinateUIPrefabByName( "Pointers/EnemyGroundMarker" );
			}

			FloatingGUIObject floatingGUIObject = pointerObj.GetComponent<FloatingGUIObject>();

			if ( floatingGUIObject != null ) {
				floatingGUIObject.SetTargetObject( landPoint );
				floatingGUIObject._hideIfTargetObjectDisabled = true;
			}
		}

		/// <summary>
		/// Moves round-robin from the last index, trying each team slot at most once, and aims the
		/// camera at the first plane that is not destroyed. With 3 players and a last index of 1,
		/// it tries 2, then 0, then 1. If no plane is alive the target is unchanged, and the index
		/// ends back where it started.
		/// </summary>
		void SwitchCameraOnNextFrindlyPlane()
		{
			ITeam team = ( Env.game.activeGameMode as ITeamGameMode ).GetTeam( Env.game.activeGameMode.userPlayer.team.teamName );
			if ( team.playersCount <= 0 ) {
				return;
			}
			for ( int i = 0; i < team.playersCount; i++ ) {
				// The increment comes before the modulo, which keeps the index in 0 to
				// playersCount-1 even if the team has shrunk.
				_lastCameraTargetIndex = ++_lastCameraTargetIndex % team.playersCount;
				IPlayer actor = team.GetByIndex( _lastCameraTargetIndex );
				if ( actor != null ) {
					if ( actor.warPlane != null &&
						actor.warPlane.destructible.isDestructed == false ) {
						CameraController.instance.targetObjectTransform = actor.warPlane.transform;
						break;
					}
				}
			}
		}

		void OnPlayerPlaneDestroyed( IPlayer destroyedActor, IPlayer destroyerActor )
		{
			// Kills are reported only when both players are known. The format gives the destroyed
			// name, then the localized phrase, then the destroyer, under a localized battle tag
			// coloured by the destroyer's team.
			if ( destroyerActor != null && destroyedActor != null ) {
				WriteToChat(
					string.Format( "{2} {0} {1}", LocalizationUtil.Localize( "#destroyed_by" ), destroyerActor.name, destroyedActor.name ),
					LocalizationUtil.Localize( "#Battle" ),
					!destroyerActor.team.isEnemy );
			}
		}

		void OnUserPlaneDestroyed( IPlayer destroyedActor, IPlayer destroyerActor )
		{
			// Swaps the controls for the death-camera panel; OnUserPlaneSpawned reverses this on
			// respawn.
			_destroyCameraPanel.IsVisible = true;
			ShowPlayerControls( false );
		}

		#region  Destroy Camera Panel

		void ShowPlayerControls( bool show )
		{
			// The controls panel, joystick and plane info panel are always shown or hidden
			// together.
			_controlsPanel.IsVisible = show;
			_joystickRoot.IsVisible = show;
			_planeInfoPanel.IsVisible = show;
		}

		#endregion //  Destroy Camera Panel
	}
}
