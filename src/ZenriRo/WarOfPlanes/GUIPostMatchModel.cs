/*
 * Builds the post-battle statistics screen from the active game mode's results.
 * Binder_OnBindFinished caches those results in _gr, fills up to three rows per team and the four
 * reward labels, credits the rewards to the user, submits the new victory point total to a
 * leaderboard, updates achievement counters and sets the localized result caption. Start then
 * handles the first-battle-of-the-day bonus, the video-sharing panel and stopping the recording.
 * Show loads the screen's level and, once it has loaded, reruns binding and Start. With no active
 * game mode, the screen exits straight to the shop.
 */
using UnityEngine;
using System;
using SmartBinder;
using SmartBinder.Unity;
using SmartBinder.Unity.DFGUI;
using Object = UnityEngine.Object;

namespace ZenriRo.WarOfPlanes
{
    public class GUIPostMatchModel : BaseSelfBindModel
    {
        /// <summary>
        /// These labels are looked up by child control name; their text and colour are written
        /// directly in Binder_OnBindFinished rather than through bound fields.
        /// </summary>
        [BindGetComponent(typeof(dfLabel), "PrizesXPValLabel")]
        private dfLabel _xpReward;
        [BindGetComponent(typeof(dfLabel), "PrizesMoneyValLabel")]
        private dfLabel _scReward;
        [BindGetComponent(typeof(dfLabel), "PrizesVPValLabel")]
        private dfLabel _vpReward;
        [BindGetComponent(typeof(dfLabel), "PrizesHCMoneyValLabel")]
        private dfLabel _hcReward;

        [BindGetComponent(typeof(dfPanel), "SharingPanel")]
        private dfPanel _shareVideoPanel;
        [BindGetComponent(typeof(dfTextureSprite), "ReplayTextureSprite")]
        private dfTextureSprite _shareVideoTumbnailSprite;

        /// <summary>
        /// One row of a team's statistics table; each string field is tied to the label of that
        /// name inside the row, so FillTeam only assigns strings.
        /// </summary>
        private class PlayerLine 
        {
            [BindToLabelText("NameLabel")]
            public string name = string.Empty;
            [BindToLabelText("FragsLabel")]
            public string frags = string.Empty;
            [BindToLabelText("FriendlyFragsLabel")]
            public string friendlyFrags = string.Empty;
            [BindToLabelText("GroundFragsLabel")]
            public string groundTargets = string.Empty;
            [BindToLabelText("FriendlyGroundLabel")]
            public string friendlyGroundTargets = string.Empty;
        }
        
        /// <summary>
        /// Caps the rows per side: FillTeam shows at most this many players, even when a team
        /// result lists more.
        /// </summary>
        private const int maxPlayersInTeam = 3;

        /// <summary>
        /// Bound to up to maxPlayersInTeam row objects found under the given path; the foes array
        /// below works the same way under its own panel.
        /// </summary>
        [BindGameobjectsArray(null, "PanelFriendsInfo/Player_stats_panel", maxPlayersInTeam)]
        private PlayerLine[] _friendsInfo = new PlayerLine[maxPlayersInTeam];
        [BindGameobjectsArray(null, "PanelFoesInfo/Player_stats_panel", maxPlayersInTeam)]
        private PlayerLine[] _foesInfo = new PlayerLine[maxPlayersInTeam];
        
        /// <summary>
        /// Set from the game state in Binder_OnBindFinished; a state other than Win, Lose or Draw
        /// leaves it empty.
        /// </summary>
        [BindToLabelText("StatisticsCaptionLabel")]
        private string _battleResult = string.Empty;

        /// <summary>
        /// Cached by Binder_OnBindFinished and read by Start and the achievement methods, which all
        /// assume that call has already run with a game mode present.
        /// </summary>
        private GameResult _gr;

        [BindToControlMouseDown("OkButton")]
        private void OkButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            // Reads the results from the active game mode rather than _gr; the full-screen ad is
            // requested only after a win, and the shop opens in every case.
            if (Env.game.activeGameMode.gameResults.gameState == GameResultState.Win)
            {
				Env.ads.ShowDelayedFullScreenAd();
            }

            Exit();
        }

        public override string GetViewObjectName()
        {
            return "BattleStatistics_UIRoot";
        }

        /// <summary>
        /// Zero gets a leading space in place of a sign: 25 gives "+25", -10 gives "-10" and 0
        /// gives " 0".
        /// </summary>
        private string RewardString(int reward)
        {
            if (reward == 0)
                return string.Format(" {0}", reward.ToString());

            return string.Format("{0}{1}", reward > 0 ? "+" : string.Empty, reward);
        }

        /// <summary>
        /// Grey for no change, a muted red for a loss and green for a gain; for example, -10 gives
        /// the red.
        /// </summary>
        private Color RewardColor(int reward)
        {
            if (reward == 0)
                return Color.grey;
            if (reward < 0)
                return new Color(0.8f, 0.4f, 0.4f);
            if (reward > 0)
                return Color.green;
            return Color.green;
        }
        
        public void Binder_OnBindFinished()
        {
            _binder.UpdateAllBindings();
            if (Env.game.activeGameMode != null)
            {
                _gr = Env.game.activeGameMode.gameResults;
                // The result fetched with true fills the friends rows, and the one fetched with
                // false fills the foes rows.
                FillTeam(_gr.GetTeamResult(true), _friendsInfo);
                FillTeam(_gr.GetTeamResult(false), _foesInfo);
                _xpReward.Text = RewardString(_gr.rewardXP);
                _xpReward.Color = RewardColor(_gr.rewardXP);
                _scReward.Text = RewardString(_gr.rewardSC);
                _scReward.Color = RewardColor(_gr.rewardSC);
                _vpReward.Text = RewardString(_gr.rewardVP);
                _vpReward.Color = RewardColor(_gr.rewardVP);
                _hcReward.Text = RewardString(_gr.rewardHC);
                _hcReward.Color = RewardColor(_gr.rewardHC);

                // Each run credits the rewards and counters again, so this should happen once per
                // set of results; UpdateAchievements must also come before Start clears the
                // destroyed-plane flag.
                AddRewardsToUser();
                UpdateAchievements();

                // Win and Lose also raise the user's totals; Draw only sets the caption.
                if (_gr.gameState == GameResultState.Win)
                {
                    _battleResult = LocalizationUtil.Localize("#WIN");
                    Env.user.winCounts++;
                }
                else if (_gr.gameState == GameResultState.Lose)
                {
                    _battleResult = LocalizationUtil.Localize("#LOSE");
                    Env.user.loseCount++;
                }
                else if (_gr.gameState == GameResultState.Draw)
                {
                    _battleResult = LocalizationUtil.Localize("#DRAW");
                }
            }
            else
            {
                // With no game mode there are no results to show, so the shop opens instead.
                Exit();
            }
        }

        private void AddRewardsToUser()
        {
            // Rewards can be negative, so these totals can drop as well as rise.
            Env.user.currentXP += _gr.rewardXP;
            Env.user.scAmount += _gr.rewardSC;
            Env.user.hcAmount += _gr.rewardHC;
            Env.user.victoryPointsAmount += _gr.rewardVP;
            
            // Submits the running total after this battle is added, not the battle's own reward: a
            // total of 100 plus a reward of 15 submits 115.
            LeaderBoardController.SubmitScores(LeaderboardName.BestVP, Env.user.victoryPointsAmount);
        }

        /// <summary>
        /// Also called from Show after the level loads, while a game mode is active; it reads _gr,
        /// so it must follow Binder_OnBindFinished.
        /// </summary>
        void Start()
        {
            CheckFirstBattleOfADay();
            HideShareIfEveryplayDisabled();
            LoadVideoThumbnail();
            StopVideoRecording();
        }

        private void CheckFirstBattleOfADay()
        {
            // Only battles that gave victory points count; the flag reset spares the repair the
            // shop would start for a destroyed plane.
            if (_gr.rewardVP != 0 && Env.user.IsFirstWinOfADay())
            {
                Env.user.GetRewardsForFirstBattle();
                // Runs after UpdateAchievements, so the self-destroy achievement still counts.
                Env.game.activeGameMode.gameResults.userResult.planeDestroyed = false;
                PopUps.FirstBattlePopup(Env.configs.globals.hcForFirstBattle.ToString(), null, null);
            }
        }
        
        private void Exit()
        {
            Env.gui.shop.Show();
        }

        private void FillTeam(TeamResult team, PlayerLine[] teamGui)
        {
            // A missing team result leaves its rows as they were.
            if(team == null)
                return;

            // Five players and three rows fill three rows; two players fill two, and the third row
            // keeps its previous strings.
            var playersCount = Mathf.Min(team.playersResults.Count, teamGui.Length);
            for(var i = 0 ; i < playersCount ; i ++)
            {
                PlayerResult player = team.playersResults[i];
                PlayerLine playerLineGui = teamGui[i];

                playerLineGui.name = player.name;
                // Kills include teammate kills, so the frags column shows enemy kills only: 5
                // kills with 1 teammate kill shows "4" and "1".
                playerLineGui.frags = (player.kills - player.teammatesKills).ToString();
                playerLineGui.friendlyFrags = player.teammatesKills.ToString();
                playerLineGui.groundTargets = player.gameGoodActions.ToString();
                playerLineGui.friendlyGroundTargets = player.gameBadActions.ToString();
            }
        }
        
        private void UpdateAchievements()
        {
            // A draw counts toward neither the win nor the lose achievements.
            if (_gr.gameState != GameResultState.Draw)
                UpdateWinLoseAchievements(_gr.gameState == GameResultState.Win);
            // Uses the same enemy-only kill count as the frags column, so a zero count still calls
            // every tier.
            UpdateDestroyedPlanes(_gr.userResult.kills - _gr.userResult.teammatesKills);
            UpdateDestroyedBuildings(_gr.userResult.gameGoodActions);
            
            if (_gr.userResult.planeDestroyed)
                UpdateSelfDestroyAchievement();
        }

        private void UpdateWinLoseAchievements(bool win)
        {
            // A win adds 1 to each of the three win counters, and a loss adds 1 to both lose
            // counters.
            if (win)
            {
                AchievementsController.instance.AddToAchievement("win_1_battle", 1);
                AchievementsController.instance.AddToAchievement("win_10_battle", 1);
                AchievementsController.instance.AddToAchievement("win_100_battle", 1);
            }
            else
            {
                AchievementsController.instance.AddToAchievement("lose_1_battle", 1);
                AchievementsController.instance.AddToAchievement("lose_100_battle", 1);
            }
        }
        
        private void UpdateDestroyedPlanes(int count)
        {
            // The same count goes to every tier, so 3 kills advance all three plane achievements
            // by 3.
            AchievementsController.instance.AddToAchievement("destroy_1_plane", count);
            AchievementsController.instance.AddToAchievement("destroy_20_plane", count);
            AchievementsController.instance.AddToAchievement("destroy_50_plane", count);
        }
        
        private void UpdateDestroyedBuildings(int count)
        {
            AchievementsController.instance.AddToAchievement("destroy_1_building", count);
            AchievementsController.instance.AddToAchievement("destroy_20_building", count);
            AchievementsController.instance.AddToAchievement("destroy_50_building", count);
        }
        
        private void UpdateSelfDestroyAchievement()
        {
            AchievementsController.instance.AddToAchievement("destroy_your_plane", 1);
        }

        [BindToControlMouseDown("ReplayTextureSprite")]
        private void OnVideoTumbnailClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            Everyplay.PlayLastRecording();
        }

        [BindToControlMouseDown("ShareWindowCloseSprite")]
        private void ShareWindowCloseSpriteClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            _shareVideoPanel.IsVisible = false;
        }

        [BindToControlMouseDown("ShareButton")]
        private void OnShareButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            Everyplay.ShowSharingModal();
        }

        [BindToControlMouseDown("SeeOtherShareButton")]
        private void OnSeeOtherShareButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            Everyplay.Show();
        }

        void HideShareIfEveryplayDisabled ()
        {
            // The panel is hidden if either recording or the service as a whole is unsupported;
            // otherwise it stays as the prefab set it.
            if ( !Everyplay.IsRecordingSupported() || !Everyplay.IsSupported() )
            {
                _shareVideoPanel.IsVisible = false;
            }
        }

        void StopVideoRecording()
        {
            Everyplay.StopRecording();
        }

        void LoadVideoThumbnail()
        {
            Debug.Log ("LoadVideoThumbnail: ");
            // Loading is asynchronous: the result arrives through ThumbnailSuccess or
            // ThumbnailError.
            ShowThumbnailToTheUserInTheUI(EveryPlayThumbnailUtil.thumbnailPath);
        }

        public void ThumbnailSuccess(Texture2D texture)
        {
            Debug.Log("Thumbnail loading success: ");
            // The loaded texture replaces whatever the thumbnail sprite showed before.
            _shareVideoTumbnailSprite.Texture = texture;
        }

        public void ThumbnailError(string error)
        {
            // On failure the sprite keeps its previous texture, and only a log line records the
            // error.
            Debug.Log("Thumbnail loading failed: " + error);
        }



        public void ShowThumbnailToTheUserInTheUI(string path)
        { 
            Debug.Log("ShowThumbnailToTheUserInTheUI: path = " + path);
            Everyplay.LoadThumbnailFromFilePath(path, ThumbnailSuccess, ThumbnailError);
        }
        
        public void Show()
        {
            var levelName = "BattleStatisticsUI";
            // The callback is registered before loading starts so it is in place when the level
            // finishes; it rebinds, then calls Start only while a game mode is active, because
            // Start reads _gr.
            OnLevelLoadAction.Add(levelName, () => {
                UpdateBind();
                if (Env.game.activeGameMode != null)
                    Start();
            });
            LevelLoader.Load(new LevelLoader.LoadingCfg
            {
                levelName = levelName,
            });
            return;
        }
    }
}
