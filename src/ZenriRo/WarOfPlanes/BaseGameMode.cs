/*
 * Runs the shared lifecycle of a match. Start connects to the network, and the connect callback
 * begins matchmaking. A subclass then calls StartSceneLoading, which queues StartGameplay until
 * the scene is loaded. StartGameplay builds the result lines and starts a frame timer; when it
 * runs out, TimeOut is called. GameOver turns the subclass's result into rewards, and Stop ends
 * everything in any state. Players are kept in a list with a set of taken ids, and their plane
 * events feed the kill tally and the spawn and destroy events raised here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZenriRo.UnityExtentions;

namespace ZenriRo.WarOfPlanes
{
    /// <summary>
    /// Base of the game modes: state flow Created, Matchmaking, Loading, Gameplay, GameOver,
    /// Finished; the players and their ids, the match timer from the mode's config, and the results.
    /// Player ids are game ids (IPlayer.id), also where a name says actor.
    /// </summary>
    public abstract class BaseGameMode : IGameMode
    {
        public event Action connectedToNetEvent;
        public event Action connectToNetFailedEvent;
        public event Action matchmakingStartedEvent;
        public event Action matchmakingFailedEvent;

        public event Action<IPlayer> playerRegisteredEvent;
        public event Action<IPlayer> playerRemovedEvent;
        public event Action<IPlayer> userPlayerRegisteredEvent;
        public event Action<IPlayer> onPlayersPlaneSpawned;
        public event Action<IPlayer> onUserPlayersPlaneSpawned;
        public event Action<IPlayer, IPlayer> onPlayerPlaneDestroyed;
        public event Action<IPlayer, IPlayer> onUserPlayerPlaneDestroyed;

        public event Action<float> onGameRestTimeChanged;
        public event Action<IGameMode> onGameOver;

        /// <summary>
        /// Never null after Start, which replaces a missing value with defaults.
        /// </summary>
        protected GameModeStartParameters _startParams;
        protected List<IPlayer> _players = new List<IPlayer>();
        protected GameResult _gameResults = new GameResult();

        /// <summary>
        /// Ids in use, whether allocated here or claimed through UsePlayerId. RemovePlayer frees
        /// them again.
        /// </summary>
        private HashSet<int> _usedIds = new HashSet<int>();
        /// <summary>
        /// Planes already announced as spawned, so each plane raises the spawn events at most once.
        /// </summary>
        private HashSet<WarPlane> _announcedPlanes = new HashSet<WarPlane>();
        /// <summary>
        /// The running match timer, or null when none runs. Only StopTimer and the timer itself
        /// clear it.
        /// </summary>
        private StopableCoroutine _timerCoroutine;

        // Rewards of one match: per enemy plane, per enemy ground target, and by result.
        private int _xpForKill = 10, _scForKill = 20, _xpForTarget = 15, _scForTarget = 30;
        /// <summary>
        /// A loss takes victory points away, while any other result that is not a win gives none.
        /// </summary>
        private int _xpForWin = 50, _scForWin = 100, _hcForWin = 1, _vpForWin = 10, _vpForLose = -5;

        protected BaseGameMode()
        {
            state = GameModeState.Created;
        }

        /// <summary>
        /// The mode's row of the GameModes sheet: its maps and time limit in minutes.
        /// </summary>
        public GameModeCfg cfg { get; set; }

        public string name { get; protected set; }
        /// <summary>
        /// Read from the network layer each time, not stored.
        /// </summary>
        public bool isMaster { get { return Env.gameNet.isMaster; } }
        public float gameRestTime { get; protected set; }
        public GameResult gameResults { get { return _gameResults; } }
        public string sceneName { get; protected set; }
        public GameModeState state { get; protected set; }

        public int playersCount { get { return _players.Count; } }
        public IEnumerable<IPlayer> players { get { return _players; } }
        public IPlayer userPlayer { get; protected set; }

        /// <summary>
        /// The lowest id no player holds; ids start at 0.
        /// </summary>
        public int AllocatePlayerId()
        {
            // Finds the first free id by counting up. For example, with 0, 1 and 3 taken it
            // returns 2 and marks it used.
            int id = 0;
            while (_usedIds.Contains(id))
            {
                id++;
            }
            _usedIds.Add(id);
            return id;
        }

        /// <summary>
        /// Returns false when the id is already taken, for example by an id sent from the network.
        /// </summary>
        public bool UsePlayerId(int id)
        {
            return _usedIds.Add(id);
        }

        public void ReleasePlayerId(int id)
        {
            _usedIds.Remove(id);
        }

        /// <summary>
        /// Returns the first player with the id, or null.
        /// </summary>
        public IPlayer GetPlayer(int id)
        {
            return _players.Find(p => p.id == id);
        }

        /// <summary>
        /// Null when the mode can't create the player. Teams other than the user's are enemies.
        /// </summary>
        public IPlayer RegisterNewPlayer(NewPlayerInfo playerInfo)
        {
            // A repeated id adds nothing and returns null, as a failed creation does.
            if (GetPlayer(playerInfo.id) != null)
            {
                return null;
            }
            IPlayer player = CreatePlayer(playerInfo);
            if (player == null)
            {
                return null;
            }
            player.name = playerInfo.name;
            _players.Add(player);
            // These subscriptions are what feed the kill tally and the spawn events. RemovePlayer
            // undoes them.
            player.warPlaneChangedEvent += OnPlayerPlaneChanged;
            player.warPlaneDestroyedEvent += OnPlayerPlaneDestroyed;
            if (playerInfo.isUserPlane)
            {
                userPlayer = player;
            }
            // Every player's enemy flag is recomputed on each registration, because the user's
            // team may only now be known. Until a user player exists, nobody is an enemy.
            foreach (IPlayer p in _players)
            {
                p.team.isEnemy = userPlayer != null && p.team != userPlayer.team;
            }

            // The user event fires before the general one.
            if (playerInfo.isUserPlane && userPlayerRegisteredEvent != null)
            {
                userPlayerRegisteredEvent(player);
            }
            if (playerRegisteredEvent != null)
            {
                playerRegisteredEvent(player);
            }
            return player;
        }

        public void RemovePlayer(int id)
        {
            IPlayer player = GetPlayer(id);
            if (player == null)
            {
                return;
            }
            // The player is taken off its team, unsubscribed, and its id freed before it is
            // destroyed. playerRemovedEvent then gets the already destroyed player.
            _players.Remove(player);
            player.team.RemovePlayer(player);
            player.warPlaneChangedEvent -= OnPlayerPlaneChanged;
            player.warPlaneDestroyedEvent -= OnPlayerPlaneDestroyed;
            ReleasePlayerId(id);
            if (userPlayer == player)
            {
                userPlayer = null;
            }
            player.Destroy();
            if (playerRemovedEvent != null)
            {
                playerRemovedEvent(player);
            }
        }

        /// <summary>
        /// Connects (offline when the parameters say so), then starts matchmaking.
        /// </summary>
        public void Start(GameModeStartParameters startParams)
        {
            // Parameters can be omitted, and defaults are used in their place.
            _startParams = startParams ?? new GameModeStartParameters();
            if (cfg != null)
            {
                // The config gives minutes, and the timer counts seconds. For example, a limit of
                // 5 gives 300.
                gameRestTime = cfg.timeLimit * 60f;
                // The integer Random.Range excludes its upper bound, so any of the configured
                // scenes can be picked.
                sceneName = cfg.scenes[UnityEngine.Random.Range(0, cfg.scenes.Length)];
            }
            // Stop removes these handlers again, but only on its first call.
            Env.gameNet.onDisconnected += OnNetDisconnected;
            Env.gameNet.onConnectionError += OnNetConnectionError;
            Env.gameNet.Connect(_startParams.forceOfflineMode, () =>
            {
                if (connectedToNetEvent != null)
                {
                    connectedToNetEvent();
                }
            }, () =>
            {
                // Matchmaking starts only from Created. If Stop has already made the mode
                // Finished, a late connection leaves it idle.
                if (state == GameModeState.Created)
                {
                    ProcessMatchmaking();
                }
            });
        }

        /// <summary>
        /// Must accept null. Stops the timer, lets go of the network and the GUI, and leaves the
        /// mode Finished.
        /// </summary>
        public virtual void Stop(Action<GameModeEndInfo> onGameStopped)
        {
            // The end info keeps the state the mode was in before it stopped.
            GameModeEndInfo info = new GameModeEndInfo() { onEndGameState = state };
            // A repeated Stop only calls the callback again.
            if (state != GameModeState.Finished)
            {
                StopTimer();
                Env.gameNet.onDisconnected -= OnNetDisconnected;
                Env.gameNet.onConnectionError -= OnNetConnectionError;
                DetachFromGUI();
                state = GameModeState.Finished;
            }
            if (onGameStopped != null)
            {
                onGameStopped(info);
            }
        }

        protected abstract IPlayer CreatePlayer(NewPlayerInfo playerInfo);

        protected abstract void DetachFromGUI();

        protected virtual void ProcessMatchmaking()
        {
            state = GameModeState.Matchmaking;
            if (matchmakingStartedEvent != null)
            {
                matchmakingStartedEvent();
            }
        }

        /// <summary>
        /// Loads sceneName behind the loading screen; gameplay starts once it is loaded.
        /// </summary>
        protected void StartSceneLoading()
        {
            // Setting Loading first lets the StartGameplay guard accept the scene load.
            state = GameModeState.Loading;
            DetachFromGUI();
            if (isMaster)
            {
                Env.gameNet.RoomGameStarted();
            }
            // StartGameplay is queued before the load begins, so it runs once the engine has
            // loaded this scene.
            OnLevelLoadAction.Add(sceneName, StartGameplay);
            LevelLoader.Load(new LevelLoader.LoadingCfg { levelName = sceneName });
        }

        /// <summary>
        /// Every player gets a results line, then the match timer runs.
        /// </summary>
        protected virtual void StartGameplay()
        {
            // Gameplay starts only from Loading. A Stop during loading leaves the mode Finished,
            // so the queued call does nothing.
            if (state != GameModeState.Loading)
            {
                return;
            }
            state = GameModeState.Gameplay;
            foreach (IPlayer player in _players)
            {
                // Only players present now get a result line. Planes of players without one are
                // not tallied later.
                _gameResults.AddPlayer(player, player == userPlayer);
            }
            _timerCoroutine = ExternalCoroutine.Start(TimerCoroutine());
        }

        IEnumerator TimerCoroutine()
        {
            // Counts down once per frame. The time never drops below 0, and listeners hear the new
            // time on every frame.
            while (gameRestTime > 0f)
            {
                yield return null;
                gameRestTime = Mathf.Max(0f, gameRestTime - Time.deltaTime);
                if (onGameRestTimeChanged != null)
                {
                    onGameRestTimeChanged(gameRestTime);
                }
            }
            // Reached only when the time runs out. A stopped wrapper ends the loop without
            // reaching here, so no TimeOut follows a Stop.
            _timerCoroutine = null;
            if (state == GameModeState.Gameplay)
            {
                TimeOut();
            }
        }

        void StopTimer()
        {
            if (_timerCoroutine != null)
            {
                _timerCoroutine.Stop();
                _timerCoroutine = null;
            }
        }

        protected virtual void TimeOut()
        {
            // A match already decided by a disconnect keeps that reason.
            if (_gameResults.winReason != GameWinReason.Disconnect)
            {
                _gameResults.winReason = GameWinReason.Timeout;
            }
        }

        /// <summary>
        /// The subclass sets gameState and winReason first; the rewards follow from them.
        /// </summary>
        protected virtual void GameOver()
        {
            state = GameModeState.GameOver;
            StopTimer();

            PlayerResult user = _gameResults.userResult;
            bool win = _gameResults.gameState == GameResultState.Win;
            // Team kills are counted in kills as well, so they are taken out here.
            int kills = user.kills - user.teammatesKills;
            user.isWinMatch = win;
            // When no teams are recorded, the loop does nothing. The enemy side wins only when the
            // user loses.
            foreach (TeamResult team in _gameResults.teams ?? new List<TeamResult>())
            {
                team.isWinMatch = team.friendly ? win : _gameResults.gameState == GameResultState.Lose;
            }
            // Example of a win with 3 kills, one of them a team kill, and 1 ground target: XP is
            // 2*10 + 1*15 + 50 = 85, SC is 2*20 + 1*30 + 100 = 170, HC is 1 and VP is 10.
            _gameResults.rewardXP = kills * _xpForKill + user.gameGoodActions * _xpForTarget + (win ? _xpForWin : 0);
            _gameResults.rewardSC = kills * _scForKill + user.gameGoodActions * _scForTarget + (win ? _scForWin : 0);
            _gameResults.rewardHC = win ? _hcForWin : 0;
            _gameResults.rewardVP = win ? _vpForWin : (_gameResults.gameState == GameResultState.Lose ? _vpForLose : 0);
            // The user's score is their XP reward.
            user.totalScore = _gameResults.rewardXP;
            Env.analytic.BattleEndEvent(Env.user.selectedPlane.id, _gameResults);

            if (onGameOver != null)
            {
                onGameOver(this);
            }
        }

        protected virtual void OnDisconnect()
        {
        }

        protected virtual void InitChat()
        {
        }

        protected virtual void CloseChat()
        {
        }

        /// <summary>
        /// After a start that could not go on: back to the shop.
        /// </summary>
        protected void OnGameStartFailedAction()
        {
            if (matchmakingFailedEvent != null)
            {
                matchmakingFailedEvent();
            }
            Env.gui.shop.Show();
        }

        /// <summary>
        /// Raised once per plane, when the player has it: a plane built later comes through
        /// OnPlayerPlaneChanged.
        /// </summary>
        protected void CallPlayerSpawnedEvent(IPlayer player)
        {
            WarPlane plane = player.warPlane;
            // HashSet.Add returns false for a plane already announced, so a second call for the
            // same plane returns early.
            if (plane == null || !_announcedPlanes.Add(plane))
            {
                return;
            }
            if (onPlayersPlaneSpawned != null)
            {
                onPlayersPlaneSpawned(player);
            }
            if (player == userPlayer && onUserPlayersPlaneSpawned != null)
            {
                onUserPlayersPlaneSpawned(player);
            }
        }

        protected virtual void OnPlayerPlaneChanged(IPlayer player, WarPlane oldWarplane)
        {
            CallPlayerSpawnedEvent(player);
        }

        /// <summary>
        /// Tallies kills (team kills inside them) during gameplay; a plane lost on its own counts
        /// for nobody.
        /// </summary>
        protected virtual void OnPlayerPlaneDestroyed(IPlayer player, int destroyerActorId)
        {
            // Null when the id belongs to no player. The destroy events then pass a null
            // destroyer.
            IPlayer destroyer = GetPlayer(destroyerActorId);
            // Kills are tallied only during gameplay, but the destroy events are raised in every
            // state.
            if (state == GameModeState.Gameplay)
            {
                PlayerResult destroyed = _gameResults.GetPlayerResult(player.id);
                PlayerResult killer = destroyer != null ? _gameResults.GetPlayerResult(destroyer.id) : null;
                if (destroyed != null)
                {
                    destroyed.planeDestroyed = true;
                }
                // A plane destroyed by its own player gives no kill.
                if (killer != null && destroyer != player)
                {
                    killer.kills++;
                    if (destroyer.team == player.team)
                    {
                        killer.teammatesKills++;
                    }
                }
            }
            if (onPlayerPlaneDestroyed != null)
            {
                onPlayerPlaneDestroyed(player, destroyer);
            }
            if (player == userPlayer && onUserPlayerPlaneDestroyed != null)
            {
                onUserPlayerPlaneDestroyed(player, destroyer);
            }
        }

        void OnNetDisconnected()
        {
            OnDisconnect();
        }

        void OnNetConnectionError(DisconnectCause cause)
        {
            // An error before the connection succeeds is treated as a failed connect. Any later
            // error is handled as a disconnect.
            if (state == GameModeState.Created)
            {
                if (connectToNetFailedEvent != null)
                {
                    connectToNetFailedEvent();
                }
                return;
            }
            OnDisconnect();
        }
    }
}
