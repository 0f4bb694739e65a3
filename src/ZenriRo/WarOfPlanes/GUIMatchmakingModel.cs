/*
 * Drives the team matchmaking screen. Show loads the scene and then binds this model to its view.
 * Once binding finishes, the test start button is hidden and the model subscribes to the active
 * game mode's player events; each event refills three friend panels and three foe panels from the
 * mode's players. The start button stops those updates and raises startButtonClickEvent, while the
 * back button stops the game and returns to the shop.
 */
using System;
using SmartBinder;
using SmartBinder.Unity;
using SmartBinder.Unity.DFGUI;
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
public class GUIMatchmakingModel : BaseSelfBindModel
{
    [BindGetGameObject("StartButton")]
    private GameObject  _testStartButton;
    [BindIgnore]
    private IGameMode _gameMode;

	/// <summary>
	/// Friends fill the left panels and foes the right ones. The array length of 3 caps how many of
	/// each side UpdateMembersInfo can show.
	/// </summary>
	[BindGameobjectsArray(null, "PlayerInfoPanelLeft", 3)]
	private TeamMemberInfo[] _friendsInfo = new TeamMemberInfo[3];

	[BindGameobjectsArray(null, "PlayerInfoPanelRight", 3)]
	private TeamMemberInfo[] _foesInfo = new TeamMemberInfo[3];

    public event Action startButtonClickEvent;

    private class TeamMemberInfo
    {
        [BindGetComponent(typeof(dfButton), "AddFriend")]
        private dfButton _friendButton;

        [BindGetComponent(typeof(dfSprite), "PlayerIconSprite")]
        private dfSprite _iconSprite;

        [BindGetComponent(typeof(dfPanel))]
        private dfPanel _backgroundPanel;

        [BindIgnore]
        private IPlayer _player;

        [BindToLabelText("PlayerNameLabel")]
        private string _playerName = "empty";

        [BindToLabelText("PlayerLevelLabel")]
        private string _level = string.Empty;

        [BindToLabelText("PlayerPlane")]
        private string _plane = string.Empty;

        [BindIgnore]
        public IPlayer player
        {
            get { return _player; }
            // Work happens only when the player changes. A player copies its name and plane into
            // the labels and shows the panel fully opaque, while the level is left as it was. A
            // null player blanks all texts and dims the panel to 0.3.
            set
            {
                if (_player != value)
                {
                    _player = value;
                    if (_player != null)
                    {
                        _playerName = _player.name;
                        _plane = _player.planeCfg.uiName;
                        _iconSprite.SpriteName = "star_white_40";
                        _backgroundPanel.Opacity = 1;
                    }
                    else
                    {
                        _playerName = string.Empty;
                        _level = string.Empty;
                        _plane = string.Empty;
                        _iconSprite.SpriteName = string.Empty;
                        _backgroundPanel.Opacity = 0.3f;
                    }
                }
            }
        }
    }
    public override string GetViewObjectName () 
    {
        return "Matchmaking_UIRoot";
    }

    public void Binder_OnBindFinished()
    {
        _binder.UpdateAllBindings();
        
        _testStartButton.SetActive(false);
        
        // Subscribes on every bind finish, to the active mode only: the previous mode is let go.
        SubscribeToGame();
    }

    [BindToControlMouseDown("StartButton")]
    private void StartButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
    {
        // The callback given to the waiting popup shows the network check message and logs an
        // analytics error event.
        PopUps.WaitingPopup(LocalizationUtil.Localize("#waiting_for_network"),()=>{
            PopUps.InfoMsgBox(LocalizationUtil.Localize("#check_network"));
            Env.analytic.BattleStarErrortEvent();
        });
        // Unsubscribing here means player changes that arrive while the match launches no longer
        // refresh the panels.
        UnsubscribeToGame();
		Env.analytic.BattleStartEvent(Env.user.level,Env.user.selectedPlane.id);
		if (startButtonClickEvent != null)
        {
            startButtonClickEvent();
        }
    }

	[BindToControlMouseDown("BackButton")]
	private void BackButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		PopUps.WaitingPopup(LocalizationUtil.Localize("#loading"));
		// The shop is shown only from StopGame's callback, that is, after the game has stopped.
		Env.game.StopGame((endGameInfo)=>{
			Env.gui.shop.Show();
		});
	}

    /// <summary>
    /// Does nothing while the mode has no user player. Example: with two friends and four foes, the
    /// first three foes take foe slots 0 to 2 and the fourth is skipped. Friends take slots 0 and
    /// 1, and slot 2 is set to null, so it appears blank and dimmed.
    /// </summary>
    private void UpdateMembersInfo()
    {
		if (Env.game.activeGameMode.userPlayer == null)
		{
			return;
		}
        int amountOfFriends = 0;
        int amountOfFoes = 0;
        foreach (IPlayer currPlayer in Env.game.activeGameMode.players)
        {
            if (currPlayer.team.isEnemy && amountOfFoes < _foesInfo.Length)
            {
                _foesInfo[amountOfFoes].player = currPlayer;
                amountOfFoes += 1;
            }
            if (!currPlayer.team.isEnemy && amountOfFriends < _friendsInfo.Length)
            {
                _friendsInfo[amountOfFriends].player = currPlayer;
                amountOfFriends += 1;
            }
        }
        for (int i = amountOfFoes; i < _foesInfo.Length; i++ )
        {
            _foesInfo[i].player = null;
        }
        for (int i = amountOfFriends; i < _friendsInfo.Length; i++)
        {
            _friendsInfo[i].player = null;
        }
        // Pushes the field values changed above out to the bound labels.
        _binder.UpdateAllBindings();
    }

    private void SubscribeToGame()
    {
        // Repeated bind finishes would otherwise add the handlers a second time, or leave them on
        // the previous mode.
        if (_gameMode != null)
            UnsubscribeToGame();
        _gameMode = Env.game.activeGameMode;
        _gameMode.playerRegisteredEvent += PlayerRegistered;
        _gameMode.playerRemovedEvent += PlayerRemoved;
    }

    private void PlayerRemoved(IPlayer removedPlayer)
    {
        UpdateMembersInfo();
    }

    private void UnsubscribeToGame()
    {
        _gameMode.playerRegisteredEvent -= PlayerRegistered;
        _gameMode.playerRemovedEvent -= PlayerRemoved;
    }

    private void PlayerRegistered(IPlayer registeredPlayer)
    {
        UpdateMembersInfo();
    }

	public void Show(Action onGuiSceneLoaded = null)
	{
		string levelName = "TeamMatchmakingGUI";
        // The action runs once the named scene has loaded. It rebinds, and only when a callback
        // was given does it call that callback and then ask for a name if the user has none.
        OnLevelLoadAction.Add(levelName, () =>
        {
			UpdateBind() ;
			if (onGuiSceneLoaded != null){

				onGuiSceneLoaded();
				if (string.IsNullOrEmpty(Env.user.name)){
					PopUps.InputStringMsgBox (LocalizationUtil.Localize ("#input_name_promt"), (string text)=>{
						Env.user.name = text;
					} );
				}
			}
		});
		LevelLoader.Load(new LevelLoader.LoadingCfg{levelName = levelName});
	}
}
}
