/*
 * Runs a two-team match over a shared match channel, covering matchmaking, player registration,
 * bots, team power and shutdown. ProcessMatchmaking shows the matchmaking screen and, in its
 * callback, subscribes to channel and network events, creates or joins a room, and starts a
 * coroutine that lets the master fill empty slots with bots and then start the map. Each client
 * sends its own registration when a channel appears. Requests are answered with an id and a team,
 * and that answer is turned into a player. Team power starts at 1 per team and changes only
 * through SetTeamPower, which subclasses override. Stop removes the subscriptions, disconnects and
 * destroys the channel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZenriRo.UnityExtentions;

namespace ZenriRo.WarOfPlanes
{

    public class BaseTeamGameMode : BaseGameMode, IGameMode, ITeamGameMode
    {
        /// <summary>
        /// Raised by SetTeamPower with the team and its new power, only for teams that InitTeams
        /// created.
        /// </summary>
        public event Action<ITeam, float> onTeamPowerChanged;

        /// <summary>
        /// Per-team state: the team, how many planes it has fielded (the denominator of
        /// GetTeamPlanesPower) and its current power, which starts at 1.
        /// </summary>
        private class TeamInfo
        {
            public ITeam team;
            public int startedPlayers = 0;
            public float power = 1f;
        }

        /// <summary>
        /// Set by SetupMatchChannel and cleared by RetireMatchChannel. It is null until a channel
        /// appears, so the coroutine and the disconnect handler check it before sending.
        /// </summary>
        private MatchSystemChannel _matchChannel;
        private Dictionary<TeamNames, TeamInfo> _teams = new Dictionary<TeamNames, TeamInfo>();
        private StopableCoroutine _matchmakingCoroutine;

        /// <summary>
        /// Room cap: a registration request beyond it gets the sender kicked, and bot filling stops
        /// once it is reached. Each team gets its own cap through InitTeams.
        /// </summary>
        private int _maxPlayers = 6;

        public BaseTeamGameMode()
            : base()
        {
            name = "team";
        }

        /// <summary>
        /// Replaces both team entries with fresh teams, each given maxPlayers. It must run before
        /// any lookup by team name, because a missing team reads as null or 0.
        /// </summary>
        protected void InitTeams(int maxPlayers)
        {

            _teams[TeamNames.Team1] = new TeamInfo
            {
                team = new Team(TeamNames.Team1, maxPlayers)
            };
            _teams[TeamNames.Team2] = new TeamInfo
            {
                team = new Team(TeamNames.Team2, maxPlayers)
            };
        }

        public virtual ITeam GetTeam(TeamNames teamName)
        {
            TeamInfo teamInfo = null;
            if (_teams.TryGetValue(teamName, out teamInfo))
            {
                return teamInfo.team;
            }
            return null;
        }

        /// <summary>
        /// Returns the first team whose key differs from teamName. With the two teams from
        /// InitTeams that is the opposing one; for a name not in the dictionary it is whichever
        /// entry enumerates first.
        /// </summary>
        public virtual ITeam GetEnemyTeam(TeamNames teamName)
        {

            foreach (var pair in _teams)
            {
                if (pair.Key != teamName)
                {
                    return pair.Value.team;
                }
            }

            return null;

        }

        /// <summary>
        /// Unknown teams report 0 rather than failing.
        /// </summary>
        public virtual float GetTeamPower(TeamNames teamName)
        {

            TeamInfo teamInfo = null;
            if (_teams.TryGetValue(teamName, out teamInfo))
            {
                return teamInfo.power;
            }

            return 0f;
        }

        /// <summary>
        /// Fraction of the team's fielded planes still flying, as live undestroyed planes over
        /// startedPlayers. Example: 3 fielded and 1 destroyed gives 2/3 ≈ 0.67. While
        /// startedPlayers is still 0, the float division yields NaN (no live planes) or infinity,
        /// not an exception.
        /// </summary>
        public float GetTeamPlanesPower(TeamNames teamName)
        {
            TeamInfo teamInfo = null;
            if (_teams.TryGetValue(teamName, out teamInfo))
            {
                int planesCount = 0;
                foreach (var plr in teamInfo.team.players)
                {
                    if (plr != null && plr.warPlane != null && !plr.warPlane.destructible.isDestructed)
                    {
                        planesCount++;
                    }
                }

                return (float)planesCount / teamInfo.startedPlayers;
            }

            return 0f;
        }

        /// <summary>
        /// Stores the power without clamping or comparing it to the old value, then raises
        /// onTeamPowerChanged if it has listeners. Unknown teams are ignored.
        /// </summary>
        protected virtual void SetTeamPower(TeamNames teamName, float power)
        {

            TeamInfo teamInfo = null;
            if (_teams.TryGetValue(teamName, out teamInfo))
            {
                teamInfo.power = power;
                if (this.onTeamPowerChanged != null)
                {
                    onTeamPowerChanged(teamInfo.team, power);
                }
            }
        }

        /// <summary>
        /// Receives the registration data built in OnPlayerRegistered. The team id is cast to
        /// TeamNames, and either an unknown team or a refused AddPlayer logs an error and yields
        /// null.
        /// </summary>
        protected override IPlayer CreatePlayer(NewPlayerInfo playerInfo)
        {
            ITeam team = null;

            if (!_teams.ContainsKey((TeamNames)playerInfo.teamId))
            {
                Debug.LogError(string.Format("CreatePlayer: unknown team id[{0}]", playerInfo.teamId));
                return null;
            }

            team = _teams[(TeamNames)playerInfo.teamId].team;

            IPlayer player = team.AddPlayer(playerInfo.id);

            if (player == null)
            {
                Debug.LogError(string.Format("CreatePlayer: cant add player[id={0}] to team[{1}]", playerInfo.id, team.teamName));
                return null;
            }

            // The plane config is found by matching its "id" field to the registered plane name.
            PlaneCfg planeCfg = Env.configs.GetConfig<PlaneCfg>("id", playerInfo.planeGfgName);

            player.ownerId = playerInfo.photonId;
            player.planeCfg = planeCfg;

            player.planeUpgradesString = playerInfo.planeUpgradesGfgIds;
            player.botCfgId = playerInfo.botCfg;

            return player;
        }

        #region start match making

        /// <summary>
        /// Manual start from the matchmaking screen: it starts the map as soon as at least one
        /// player is registered, without waiting for bots.
        /// </summary>
        void OnTestStartButton()
        {
            if (this.playersCount > 0)
            {
                _matchChannel.SendStartGameOnMap(sceneName);
            }
        }

        protected override void ProcessMatchmaking()
        {
            base.ProcessMatchmaking();
            // Everything below runs in the callback passed to Show, so no handler is attached and
            // no room is requested before then.
            Env.gui.matchmaking.Show(delegate()
            {
                // A mode stopped while the screen was loading stays detached.
                if (state == GameModeState.Finished)
                    return;
                MatchSystemChannel.channelCreatedEvent += SetupMatchChannel;
                MatchSystemChannel.channelDestroyedEvent += RetireMatchChannel;
                Env.gui.matchmaking.startButtonClickEvent += OnTestStartButton;
                Debug.Log("Match set force new room = " + _startParams.forceNewRoom);
                // forceNewRoom always opens a new room. Otherwise a random room for this mode's
                // name is tried first.
                if (_startParams.forceNewRoom)
                {
                    Env.gameNet.CreateGameRoom(this.name, OnRoomJoined, OnRoomJoinFailed);
                }
                else
                {
                    Env.gameNet.JoinOrCreateGameRoom(this.name, OnRoomJoined, OnRoomJoinFailed);
                }

                Env.gameNet.onPlayerDisconnected += OnPhotonPlayerDisconnected;
                // Kept so that OnStartGameOnMap and Stop can halt it.
                _matchmakingCoroutine = ExternalCoroutine.Start(MatchmakingCoroutine());
            }
            );
        }

        /// <summary>
        /// With 10 s and 6 players the step is 10 / 5 = 2 s, so a master that is alone adds about
        /// one bot every 2 s. Each tick recomputes free slots from the registered count. At 0 or
        /// fewer it sends the start message once and ends.
        /// </summary>
        IEnumerator MatchmakingCoroutine()
        {
            float waitingTime = 10f;
            int freeSlots = _maxPlayers - 1;
            float checkStep = waitingTime / freeSlots;
            while (true)
            {
                yield return new WaitForSeconds(checkStep);
                // Only the master client adds bots or starts the map; other clients just keep
                // waiting until the coroutine is stopped. Nothing is sent before the channel exists.
                if (Env.gameNet.isMaster && _matchChannel != null)
                {
                    freeSlots = _maxPlayers - this.playersCount;
                    if (freeSlots <= 0)
                    {
                        //send message to go to scene
                        _matchChannel.SendStartGameOnMap(sceneName);
                        yield break;
                    }
                    RegisterBot();
                }
            }
        }

        //call on masster client only!
        protected void RegisterBot()
        {
            // Picks a random bot config and a display name, then registers the bot through the
            // same path as a human, passing the bot config id.
            var botCfgs = Env.configs.GetAllConfigs<BotCfg>();
            if (botCfgs == null || botCfgs.Length <= 0)
            {
                Debug.LogError("RegisterBot: bot configs array is empty");
                return;
            }

            var namesCfg = Env.configs.GetAllConfigs<BotNameCfg>();

            BotCfg botCfg = botCfgs[UnityEngine.Random.Range(0, botCfgs.Length)];
            string botName = "Noname-Bot";

            if (namesCfg == null || namesCfg.Length <= 0)
            {
                Debug.LogWarning("RegisterBot: bot names configs array is empty");
            }
            else
            {
                // The first and second names come from two independent random picks. A first name
                // starting with '#' is used alone without the '#', so "#Ace" gives "Ace";
                // otherwise both parts are joined with a space.
                string nameFirstString = namesCfg[UnityEngine.Random.Range(0, namesCfg.Length)].name;
                string nameSecondString = namesCfg[UnityEngine.Random.Range(0, namesCfg.Length)].secondName;
                if (nameFirstString[0] == '#')
                {
                    botName = nameFirstString.Substring(1);
                }
                else
                {
                    botName = string.Format("{0} {1}", nameFirstString, nameSecondString);
                }
            }


            RegisterPlayerMessage(_matchChannel, new MatchSystemChannel.RegisterPlayerRequestInfo() { playerName = botName, playerPlaneCfg = botCfg.planeCfg, playerPlaneUpgradesCfg = botCfg.upgradeCfgs }, botCfg.id);
        }

        /// <summary>
        /// During matchmaking the leaver's slot is freed through the channel; during gameplay their
        /// plane is destroyed, credited to the player themselves. Only the master does either.
        /// </summary>
        void OnPhotonPlayerDisconnected(PhotonPlayer photonPlayer)
        {
            Debug.Log("BaseTeamGameMode.OnPhotonPlayerDisconnected " + photonPlayer.ID);
            if (!isMaster)
                return;
            // Players are matched on the photon id that CreatePlayer stores in ownerId. If nothing
            // matches, neither branch acts.
            IPlayer player = _players.Find(p => p.ownerId == photonPlayer.ID);
            if (this.state == GameModeState.Matchmaking)
            {
                if (player != null && _matchChannel != null)
                {
                    _matchChannel.SendRemovePlayer(player.id);
                }
            }
            else if (this.state == GameModeState.Gameplay)
            {
                if (player != null && player.warPlane != null)
                {
                    player.warPlane.destructible.Destruct(player.id);
                }
            }
        }

        void OnRoomJoined()
        {
            Debug.Log("Game:OnRoomJoined");
        }

        void OnRoomJoinFailed()
        {
            Debug.LogError("Game:OnRoomJoinFailed");
        }

        /// <summary>
        /// Handles every new channel. The previous channel is retired first so handlers are not
        /// left on it. All handlers are attached before this client's own registration request is
        /// sent, so the answer is not missed.
        /// </summary>
        void SetupMatchChannel(MatchSystemChannel channel)
        {
            Debug.Log("SetupMatchChannel " + channel.GetInstanceID());
            RetireMatchChannel(_matchChannel);
            _matchChannel = channel;
            _matchChannel.registerPlayerRequestEvent += OnRegisterPlayerRequest;
            _matchChannel.playerRegisteredEvent += OnPlayerRegistered;
            _matchChannel.playerRemovedEvent += OnPlayerRemovedEvent;
            _matchChannel.startGameOnMapEvent += OnStartGameOnMap;
            _matchChannel.SendPlayerRegisterRequest(new MatchSystemChannel.RegisterPlayerRequestInfo() { playerName = Env.user.name, playerPlaneCfg = Env.user.selectedPlane.id, playerPlaneUpgradesCfg = Env.user.selectedPlaneState.appliedUpgradesIds });
        }

        private void OnPlayerRemovedEvent(MatchSystemChannel channel, int playerId)
        {
            RemovePlayer(playerId);
        }

        /// <summary>
        /// Unsubscribes from and lets go of the current channel; any other channel changes nothing.
        /// </summary>
        void RetireMatchChannel(MatchSystemChannel channel)
        {

            if (_matchChannel == null || channel == null)
                return;
            if (_matchChannel == channel)
            {
                Debug.Log("RetireMatchChannel " + _matchChannel.GetInstanceID());
                _matchChannel.registerPlayerRequestEvent -= OnRegisterPlayerRequest;
                _matchChannel.playerRegisteredEvent -= OnPlayerRegistered;
                _matchChannel.playerRemovedEvent -= OnPlayerRemovedEvent;
                _matchChannel.startGameOnMapEvent -= OnStartGameOnMap;
                _matchChannel = null;
            }
        }

        /// <summary>
        /// Allocates an id and picks the team by its parity: even ids join Team1 and odd ids Team2,
        /// so ids 4 and 5 land on opposite teams. No player is built here; that happens only in
        /// OnPlayerRegistered.
        /// </summary>
        protected virtual void RegisterPlayerMessage(MatchSystemChannel channel, MatchSystemChannel.RegisterPlayerRequestInfo request, string botCfgId)
        {

            int playerId = AllocatePlayerId();
            int[] teamsArray = new int[] { (int)TeamNames.Team1, (int)TeamNames.Team2 };
            int teamId = teamsArray[playerId % 2];
            channel.SendPlayerRegistered(request, playerId, teamId, botCfgId);
        }

        void OnRegisterPlayerRequest(MatchSystemChannel channel, MatchSystemChannel.RegisterPlayerRequestInfo request)
        {
            // A full room kicks the requesting client instead of answering. Human requests pass a
            // null bot config id.
            if (this.playersCount >= _maxPlayers)
            {
                Env.gameNet.KickPlayer(request.ownerPhotonId);
                return;
            }
            RegisterPlayerMessage(channel, request, null);
        }

        void OnPlayerRegistered(MatchSystemChannel channel, MatchSystemChannel.RegisterPlayerAnswerInfo registryInfo)
        {
            UsePlayerId(registryInfo.playerId);

            // isUserPlane is set only for this client's own registration, and never for a bot.
            NewPlayerInfo playerInfo = new NewPlayerInfo
            {
                id = registryInfo.playerId,
                photonId = registryInfo.photonId,
                teamId = registryInfo.playerTeamId,
                name = registryInfo.playerName,
                planeGfgName = registryInfo.playerPlaneCfg,
                planeUpgradesGfgIds = registryInfo.playerPlaneUpgradesCfg,
                isUserPlane = (registryInfo.isMe && !registryInfo.isBot),
                botCfg = registryInfo.botCfg
            };

            RegisterNewPlayer(playerInfo);
        }

        /// <summary>
        /// Bot filling stops first. A client that has no user player by now cannot play, so the
        /// mode is stopped and OnGameStartFailedAction runs from the stop callback. Otherwise the
        /// given level becomes sceneName and loading starts.
        /// </summary>
        void OnStartGameOnMap(MatchSystemChannel channel, string levelName)
        {
            if (_matchmakingCoroutine != null)
            {
                _matchmakingCoroutine.Stop();
            }

            if (userPlayer == null)
            {
                this.Stop((endGameInfo) =>
                {
                    OnGameStartFailedAction();
                }
                );
                return;
            }

            sceneName = levelName;
            StartSceneLoading();
        }
        #endregion

        /// <summary>
        /// Requires userPlayer. It spawns the player first, then raises the spawned event.
        /// </summary>
        protected void SpawnPlayer()
        {
            userPlayer.Spawn(null);
            CallPlayerSpawnedEvent(userPlayer);
        }

        /// <summary>
        /// The static subscriptions are removed first so no new channel is picked up, then the
        /// current channel is released.
        /// </summary>
        protected virtual void DetachFromSystemChannel()
        {
            MatchSystemChannel.channelCreatedEvent -= SetupMatchChannel;
            MatchSystemChannel.channelDestroyedEvent -= RetireMatchChannel;
            RetireMatchChannel(_matchChannel);
        }

        protected override void DetachFromGUI()
        {
            Env.gui.matchmaking.startButtonClickEvent -= OnTestStartButton;
        }

        /// <summary>
        /// info records the state from before stopping, so callers see where the mode was when Stop
        /// was called. On a running mode the callback is handed to Env.gameNet.Disconnect and runs
        /// from there, and channel destruction is requested right after. A mode that is already
        /// Finished calls the callback at once.
        /// </summary>
        public override void Stop(Action<GameModeEndInfo> onGameStopped)
        {
            Debug.Log("BaseTeamGameMode.Stop");
            GameModeEndInfo info = new GameModeEndInfo()
            {
                onEndGameState = state
            };

            if (state != GameModeState.Finished)
            {
                base.Stop(null);
                if (_matchmakingCoroutine != null)
                {
                    _matchmakingCoroutine.Stop();
                }
                DetachFromSystemChannel();
                Env.gameNet.onPlayerDisconnected -= OnPhotonPlayerDisconnected;
                Env.gameNet.Disconnect(() =>
                {
                    if (onGameStopped != null)
                    {
                        onGameStopped(info);
                    }
                });

                MatchSystemChannel.DestroyChannel();
            }
            else
            {
                if (onGameStopped != null)
                {
                    onGameStopped(info);
                }
            }
        }

        protected override void OnPlayerPlaneDestroyed(IPlayer player, int destroyerActorId)
        {
            base.OnPlayerPlaneDestroyed(player, destroyerActorId);

            //execute rest only on state GameplayState.Gameplay
            if (state == GameModeState.Finished)
                return;
        }

        /// <summary>
        /// Each call that leaves the player with a plane adds 1 to the team's fielded count used by
        /// GetTeamPlanesPower. The team must be in _teams, or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        protected override void OnPlayerPlaneChanged(IPlayer player, WarPlane oldWarplane)
        {
            base.OnPlayerPlaneChanged(player, oldWarplane);

            if (player.warPlane != null)
            {
                _teams[player.team.teamName].startedPlayers++;
            }
        }

        /// <summary>
        /// Only the master spawns bots, once per bot in the player list on each call.
        /// </summary>
        protected virtual void SpawnBots()
        {

            if (Env.gameNet.isMaster)
            {
                foreach (IPlayer player in this.players)
                {
                    if (player.isBot)
                    {
                        player.Spawn(null);
                    }
                }
            }

        }
    }
}
