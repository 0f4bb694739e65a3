/*
 * Models the achievements screen. Its fields get components found by name through
 * BindGetComponent, and its button handlers are attached through BindToButtonClick. Show registers
 * a callback and loads the "AchievementsUI" level; the callback rebinds and runs Start. Start
 * fills the list with one row per achievement, counts unclaimed achievements, tries a social
 * sign-in once, updates the score panel and shows the tutorial step.
 */
using UnityEngine;
using SmartBinder;
using SmartBinder.Unity;
using SmartBinder.Unity.DFGUI;


namespace ZenriRo.WarOfPlanes
{
    public class GUIAchievementsModel : BaseSelfBindModel
    {
        /// <summary>
        /// Filled by the binder with the dfScrollPanel found on "AchievementsList";
        /// FillAchievementsList adds its rows here.
        /// </summary>
        [BindGetComponent(typeof(dfScrollPanel), "AchievementsList")]        
        private dfScrollPanel _achievementsList;

        [BindGetComponent(typeof(dfTextureSprite), "SystemSprite")]
        private dfTextureSprite _systemSprite;

        [BindGetComponent(typeof(dfLabel), "ScoreHelpLabel")]
        private dfLabel _scoreHelpLabel;

        #region Overriden methods

        /// <summary>
        /// The name this model reports as its view object; the bound names above are looked up
        /// under it.
        /// </summary>
        public override string GetViewObjectName()
        {
            return "AchievementsUIRoot";
        }

        #endregion

        private int _unclaimedAchievementsCount;

        #region BinderMethods

        /// <summary>
        /// After binding finishes, the inherited _binder is asked to update all bindings.
        /// </summary>
        public void Binder_OnBindFinished()
        {
            _binder.UpdateAllBindings();
        }

        #endregion

        #region Data bindings

        [BindToButtonClick("BackButton")]
        private void BackButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
			// The waiting popup is opened before the shop is shown.
			PopUps.WaitingPopup(LocalizationUtil.Localize("#loading"), null);
            Env.gui.shop.Show();
        }

        [BindToButtonClick("LeaderBoardsButton")]
        private void LeaderBoardsButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
        {           
            // Signed-in players see the leaderboard. Otherwise LoginToSocial is tried, which does
            // nothing after the first attempt, and the score panel is refreshed in both cases.
            if (Social.localUser.authenticated)
            {
                Social.ShowLeaderboardUI();
            }
            else
            {
                LoginToSocial();
            }
            UpdateScorePanel();
        }
        
        #endregion

        /// <summary>
        /// Does nothing when AchievementsController.instance is null. Otherwise it loads the row
        /// prefab from Resources and adds one instance for each entry in the achievements
        /// collection.
        /// </summary>
        private void FillAchievementsList()
        {
            string achievementListElementUIPrefabPath = "ListElements/AchievementListElement";
            if (AchievementsController.instance == null)
            {
                return;
            }
            GameObject go = Resources.Load(achievementListElementUIPrefabPath,typeof(GameObject)) as GameObject;
            foreach (var achiev in AchievementsController.instance.achievements)
            {
                AchievementListElementUI achievementListElementUI = _achievementsList.AddPrefab(go).GetComponent<AchievementListElementUI>();
                // Activating before Init is fine because Init does not depend on the row's Start
                // having run.
                achievementListElementUI.gameObject.SetActive(true);
                achievementListElementUI.Init(achiev.Value);
                Debug.Log("Adde achievement "+achiev.Key);
            }
            
        }

        public void Show()
        {
            string levelName = "AchievementsUI";
            // The callback is registered before Load, so it is already in place when the level
            // finishes loading.
            OnLevelLoadAction.Add(levelName, () =>
            {
                UpdateBind();
                Start();
            });
            LevelLoader.LoadingCfg loadCfg = new LevelLoader.LoadingCfg();
            loadCfg.levelName = levelName;
            LevelLoader.Load(loadCfg);
        }

        /// <summary>
        /// Signed in means the system sprite is fully opaque and the help label is hidden; signed
        /// out means 0.3 opacity and the help label is shown.
        /// </summary>
        private void UpdateScorePanel()
        {
            if (Social.localUser.authenticated)
            {
                _systemSprite.Opacity = 1.0f;
                _scoreHelpLabel.IsVisible = false;
            }
            else
            {
                _systemSprite.Opacity = 0.3f;
                _scoreHelpLabel.IsVisible = true;
            }                                
        }

        /// <summary>
        /// Called from the level-load callback in Show, after UpdateBind has filled the bound
        /// fields.
        /// </summary>
        private void Start()
        {
            FillAchievementsList();
            _unclaimedAchievementsCount = AchievementsController.instance.GetUnClaimedAchievementsCount();
            LoginToSocial();
            UpdateScorePanel();
            TutorialController.ShowTutorialForStep(TutorialStep.Achievements);
        }

        /// <summary>
        /// Set after the first LoginToSocial call, whatever its result, so later calls return at
        /// once.
        /// </summary>
        private bool _hadAttemtToLogin = false;
        private void LoginToSocial()
        {
            if (_hadAttemtToLogin)
            {
                return;
            }
            // Starts the social platform and shows a waiting popup; its callback refreshes the
            // panel, pushes achievements to the social service and submits the best victory-point
            // score.
            if (!Social.localUser.authenticated)
            {
                SocialPlatformController.instance.InitSocialPlatform();
                PopUps.WaitingPopup("Wait for sign in...", ()=> {
                    UpdateScorePanel();
                    AchievementsController.instance.UpdateAllAchievementsForSocial();
					LeaderBoardController.SubmitScores(LeaderboardName.BestVP, Env.user.victoryPointsAmount);
                });
                
            }
            UpdateScorePanel();
            _hadAttemtToLogin = true;
        }
    }
}
