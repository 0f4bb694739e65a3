/*
 * Drives the mission and mode selection screen. Show loads its scene and, once it has loaded,
 * rebinds to the view and runs Start, which fills the stats labels, the achievement list, the
 * badge, the score panel and the tutorial steps. Find match first asks for a player name if none
 * is saved, then starts a game with default parameters. The leaderboard button opens the social
 * leaderboard, or starts a social login if the user is not signed in.
 */
using SmartBinder;
using SmartBinder.Unity;
using SmartBinder.Unity.DFGUI;
using UnityEngine;


namespace ZenriRo.WarOfPlanes
{
    public class GUIMissionsModel : BaseSelfBindModel
    {
        [BindGetComponent(typeof(dfLabel), "VPValLabel")]
        private dfLabel _vpText;

        [BindGetComponent(typeof(dfLabel), "WinLoseValLabel")]
        private dfLabel _winLoseText;

        [BindGetComponent(typeof(dfLabel), "AchievementsCountLabel")]
        private dfLabel _unclaimedAchievementsLabel;

        [BindGetComponent(typeof(dfSprite), "CountBadge")]
        private dfSprite _achievementsBadge;

        [BindGetComponent(typeof(dfScrollPanel), "MissionsList")]
        private dfScrollPanel _achievementsList;

        [BindGetComponent(typeof(dfTextureSprite), "SystemSprite")]
        private dfTextureSprite _systemSprite;

        [BindGetComponent(typeof(dfLabel), "ScoreHelpLabel")]
        private dfLabel _scoreHelpLabel; 
       

        /// <summary>
        /// Set in Start from the achievements controller. Above zero, it shows the badge and the
        /// claim-reward tutorial.
        /// </summary>
        private int _unclaimedAchievementsCount = 0;


        public override string GetViewObjectName()
        {
            return "Missions_UIRoot";
        }

        public void Binder_OnBindFinished()
        {
            _binder.UpdateAllBindings();
        }

        [BindToControlMouseDown("FindMatchButton")]
        private void StartButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            // This path returns before the waiting popup is shown. OnNameEntered stores the name
            // and starts the search directly, so a first-time search shows no waiting popup.
            if (string.IsNullOrEmpty (Env.user.name )) { // Non saved name, input to window 
                PopUps.InputStringMsgBox (LocalizationUtil.Localize ("#input_name_promt"), OnNameEntered);
                return;
            }
            // The popup's callback stops the game and shows the network check message.
            PopUps.WaitingPopup (LocalizationUtil.Localize ("#waiting_for_network"), () => {
                Env.game.StopGame ();
                PopUps.InfoMsgBox (LocalizationUtil.Localize ("#check_network"));
            });
            StartMatchSearch();
        }

        private void StartMatchSearch() {
            Env.game.StartGame(new GameplayLauncher.StartParams());
        }

        private void OnNameEntered(string name) {
            Env.user.name = name;
            StartMatchSearch ();
        }

        [BindToControlMouseDown("BackButton")]
        private void BackButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            PopUps.WaitingPopup(LocalizationUtil.Localize("#loading"));
            // Unlike the matchmaking back button, no game is stopped here before the shop is
            // shown.
            Env.gui.shop.Show();
        }

        [BindToControlMouseDown("LeaderBoardsButton")]
        private void LeaderBoardsButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            if (Social.localUser.authenticated == true)
            {
                Social.ShowLeaderboardUI();
            }
            else
            {
                // When not signed in, login is started and the waiting popup's callback refreshes
                // the score panel and pushes achievement state to the social platform.
                SocialPlatformController.instance.InitSocialPlatform();
                PopUps.WaitingPopup("Loging in social...", () =>
                {
                    UpdateScorePanel();
                    AchievementsController.instance.UpdateAllAchievementsForSocial();
                });
            }
              
            // Runs straight away in both branches, so the panel shows the current sign-in state
            // even before a login finishes.
            UpdateScorePanel();
        }

        private void FillAchievementsList()
        {
            string achievementElementPath = "ListElements/AchievementListElement";

            // Without a controller instance, the list stays empty.
            if (AchievementsController.instance == null)
                return;

            GameObject achievementElementPrefab = Resources.Load(achievementElementPath, typeof(GameObject)) as GameObject;
            // One prefab instance is added to the scroll panel for each achievement entry. The
            // entry's value initialises the list element and its key is only logged.
            foreach (var elem in AchievementsController.instance.achievements)
            {
                var achievementElement = _achievementsList.AddPrefab(achievementElementPrefab).GetComponent<AchievementListElementUI>();
                achievementElement.gameObject.SetActive(true);
                achievementElement.Init(elem.Value);
                Debug.Log("Adde achievement " + elem.Key);
            }

        }

        public void Show()
        {
            string levelName = "Game_Mode_Selection_UI";
            OnLevelLoadAction.Add(levelName, () =>
            {
                UpdateBind();
                Start();
            });
            LevelLoader.Load(new LevelLoader.LoadingCfg { levelName = levelName });
        }

        /// <summary>
        /// Example: a count of 3 shows the badge with the label "3". A count of 0 hides the badge
        /// and leaves the label text unchanged.
        /// </summary>
        private void UpdateAchievementsBadge()
        {
            if (_unclaimedAchievementsCount > 0)
            {
                _achievementsBadge.IsVisible = true;
                _unclaimedAchievementsLabel.Text = "" + _unclaimedAchievementsCount;
            }
            else
            {
                _achievementsBadge.IsVisible = false;
            }
        }

        /// <summary>
        /// Signed in, the system sprite is fully opaque and the help label is hidden. Otherwise the
        /// sprite is dimmed to 0.3 and the help label is shown.
        /// </summary>
        private void UpdateScorePanel()
        {
            if(Social.localUser.authenticated == true)
            {
                _systemSprite.Opacity = 1f;
                _scoreHelpLabel.IsVisible = false;
            }
            else
            {
                _systemSprite.Opacity = 0.3f;
                _scoreHelpLabel.IsVisible = true;
            }
        }

        /// <summary>
        /// Runs after each scene load from Show. Example: 5 wins and 2 losses produce the label "5
        /// / 2". The count must be read before UpdateAchievementsBadge and the reward tutorial
        /// check, since both depend on it.
        /// </summary>
        private void Start()
        {
            _vpText.Text = "" + Env.user.victoryPointsAmount;
            _winLoseText.Text = "" + Env.user.winCounts + " / " + Env.user.loseCount;

            FillAchievementsList();
            _unclaimedAchievementsCount = AchievementsController.instance.GetUnClaimedAchievementsCount();
            UpdateAchievementsBadge();
            UpdateScorePanel();

			TutorialController.ShowTutorialForStep (TutorialStep.MissionSelect);
			if ( _unclaimedAchievementsCount > 0 ){
				TutorialController.ShowTutorialForStep (TutorialStep.ClaimReaward);
			}
        }
    }   
}
