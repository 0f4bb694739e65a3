/*
 * Bombing variant of the team mode, with three ground targets set up per team at gameplay start. A
 * team's power is the lowest value reached by either its surviving-target fraction or its
 * flying-plane fraction. Gameplay setup places the targets, loads the HUD, later spawns players,
 * bots and chat, and listens for target destruction. Target and plane losses can only lower power,
 * and each change re-checks for a winner; timeout and disconnects force a result. GameOver removes
 * the target listener and closes chat.
 */
using System;
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    public class GameModeBombing : BaseTeamGameMode
    {
        /// <summary>
        /// Passed to BombingSetup for each team when gameplay starts.
        /// </summary>
        int _bombingTargetsCount = 3;
        float _bombingTargetsHealthMult = 1f;

        /// <summary>
        /// Raised for each target destroyed during play, with the target's team, the destroyer
        /// (null if unknown), and the alive and total target counts.
        /// </summary>
        public event Action<ITeam, IPlayer, int, int> onLandTargetDestroyed;

        public GameModeBombing()
            : base()
        {
            name = "bombing";
            // Each team is capped at 3, while the base class's room cap stays 6.
            int maxPlayersCount = 3;
            InitTeams(maxPlayersCount);
        }

        protected override void ProcessMatchmaking()
        {
            base.ProcessMatchmaking();
        }

        protected override void StartGameplay()
        {
            UnityEngine.Debug.Log("---------------StartGameplay------------------");
            base.StartGameplay();

            BombingSetup.instance.SetupTeamObjects(TeamNames.Team1, _bombingTargetsCount, _bombingTargetsHealthMult);
            BombingSetup.instance.SetupTeamObjects(TeamNames.Team2, _bombingTargetsCount, _bombingTargetsHealthMult);

            UnityEngine.Application.LoadLevelAdditive("HUD_Bombing");
            // Spawning and chat are deferred by the delay of 1 given to DelayedAction.Schedule,
            // after the targets and HUD are requested.
            ZenriRo.UnityExtentions.DelayedAction.Schedule(() => { SpawnPlayer(); SpawnBots(); InitChat(); }, 1);

            BombingSetup.instance.teamObjectDestructedEvent += BombingTargetDestroyed;
        }

        protected override void GameOver()
        {
            base.GameOver();
            CloseChat();

            BombingSetup.instance.teamObjectDestructedEvent -= BombingTargetDestroyed;
        }

        void BombingTargetDestroyed(TeamNames teamName, int destroyerId, int aliveTargetsCount, int totalTargetsCount)
        {
            UnityEngine.Debug.Log(string.Format("BombingTargetDestroyed tn={0} desId={1} alCnt={2} totCnt={3}", teamName, destroyerId, aliveTargetsCount, totalTargetsCount));

            // Targets lost after the game has ended change nothing.
            if (state == GameModeState.Finished || state == GameModeState.GameOver)
                return;

            float oldPower = GetTeamPower(teamName);
            // Power is the share of targets left: 1 of 3 alive gives 0.33.
            float power = (float)aliveTargetsCount / totalTargetsCount;

            IPlayer player = GetPlayer(destroyerId);

            // An unknown destroyer (-1 when no weapon did it), or one without a results line, is
            // credited to nobody.
            if (player == null || _gameResults.GetPlayerResult(destroyerId) == null)
            {
            }
            else if (player.team.teamName == teamName)
            {
                // Hitting one's own team's target counts as a bad action; an enemy target counts
                // as a good one.
                _gameResults.GetPlayerResult(destroyerId).gameBadActions++;
            }
            else
            {
                _gameResults.GetPlayerResult(destroyerId).gameGoodActions++;
            }

            if (this.onLandTargetDestroyed != null)
            {
                this.onLandTargetDestroyed(GetTeam(teamName), GetPlayer(destroyerId), aliveTargetsCount, totalTargetsCount);
            }

            // Power only drops: if planes already put it at 0.33, losing a target to 2/3 leaves it
            // at 0.33.
            if (power < oldPower)
            {
                SetTeamPower(teamName, power);
            }
        }

        /// <summary>
        /// Each power change re-checks for a winner without forcing the end, so a team that reaches
        /// 0 ends the game at once.
        /// </summary>
        protected override void SetTeamPower(TeamNames teamName, float power)
        {
            base.SetTeamPower(teamName, power);

            CheckWinByTeamPower(false);
        }

        protected  override void OnPlayerPlaneDestroyed(IPlayer player, int destroyerActorId)
        {
            base.OnPlayerPlaneDestroyed(player, destroyerActorId);
            UnityEngine.Debug.Log("Bombing.OnPlayerPlaneDestroyed " + player.name);

            //execute rest only on state GameplayState.Gameplay
            if (state == GameModeState.Finished || state == GameModeState.GameOver)
                return;

            TeamNames teamName = player.team.teamName;
            float oldPower = GetTeamPower(teamName);
            // The same rule applies to planes: 3 fielded with 2 now destroyed gives 1/3.
            float power = GetTeamPlanesPower(teamName);

            if (power < oldPower)
            {
                SetTeamPower(teamName, power);
            }
        }

        /// <summary>
        /// Timeout always ends the game, decided by the current powers.
        /// </summary>
        protected override void TimeOut()
        {
            base.TimeOut();
            CheckWinByTeamPower(true);
        }

        /// <summary>
        /// A disconnect during matchmaking is treated as a failed start. During loading or play it
        /// records Disconnect as the reason and forces a result, which keeps that reason. Other
        /// states ignore it.
        /// </summary>
        protected override void OnDisconnect()
        {
            UnityEngine.Debug.Log("Bombing OnDisconnect state=" + state);
            if (state == GameModeState.Matchmaking)
            {
                Stop((endGameInfo) =>
                {
                    OnGameStartFailedAction();
                }
                );
            }
            else if (state == GameModeState.Loading || state == GameModeState.Gameplay)
            {
                _gameResults.winReason = GameWinReason.Disconnect;
                CheckWinByTeamPower(true);
            }
        }

        /// <summary>
        /// The game ends on timeout, disconnect or any team reaching zero power. The team with more
        /// power wins, equal power is a draw. The win reason is Mission while the losing team still
        /// has planes, Kills otherwise, and Disconnect or Timeout is kept once set.
        /// </summary>
        private void CheckWinByTeamPower(bool forceGameover)
        {
            if (state == GameModeState.Finished || state == GameModeState.GameOver)
                return;
            //check destroyed team: might be user teams or AI teams but logic the same
            //teams with user player -> user team
            float power1 = GetTeamPower(TeamNames.Team1); //always team1
            float power2 = GetTeamPower(TeamNames.Team2);

            // Example: Team1 at 0 and Team2 at 0.33 ends the game with Team2 ahead, and a user on
            // Team2 gets Win. If Team1 reached 0 through losing its last plane, its plane fraction
            // is 0 and the reason is Kills. A user player must exist here, because its team
            // decides Win or Lose.
            bool gameOver = (forceGameover || power1 <= 0f || power2 <= 0f);

            if (gameOver)
            {
                if (power1 < power2)
                {
                    _gameResults.gameState = this.userPlayer.team.teamName == TeamNames.Team2 ? GameResultState.Win : GameResultState.Lose;
                    if (_gameResults.winReason != GameWinReason.Disconnect && _gameResults.winReason != GameWinReason.Timeout)
                    {
                        _gameResults.winReason = GetTeamPlanesPower(TeamNames.Team1) > 0f ? GameWinReason.Mission : GameWinReason.Kills;
                    }
                }
                else if (power1 > power2)
                {
                    _gameResults.gameState = this.userPlayer.team.teamName == TeamNames.Team1 ? GameResultState.Win : GameResultState.Lose;
                    if (_gameResults.winReason != GameWinReason.Disconnect && _gameResults.winReason != GameWinReason.Timeout)
                    {
                        _gameResults.winReason = GetTeamPlanesPower(TeamNames.Team2) > 0f ? GameWinReason.Mission : GameWinReason.Kills;
                    }
                }
                else
                {
                    // A draw leaves winReason unchanged.
                    _gameResults.gameState = GameResultState.Draw;
                }

                GameOver();
            }
        }

        protected override void InitChat()
        {
            // Only the master creates the chat, as a room-owned scene object that other clients
            // receive over the network.
            if (PhotonNetwork.isMasterClient)
            {
                PhotonNetwork.InstantiateSceneObject("System/Chat/[system]QuickChat", Vector3.zero, Quaternion.identity, 0, null);
            }
        }

        protected override void CloseChat()
        {
            QuickChat.DestroyChat();
        }
    }
}
