using System;
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    /// <summary>
    /// Creates and starts the game mode picked on the mission screen, and keeps it after it stops,
    /// so the result screens can read it, until ClearGameMode.
    /// </summary>
    public class GameplayLauncher
    {
        public class StartParams
        {
            /// <summary>
            /// Row id of the GameModes sheet.
            /// </summary>
            public string gameModeId = "bombing";
        }

        private GameConfigs _configs;
        private StartParams _startParams;
        private IGameMode _activeGameMode;

        /// <summary>
        /// Only stores the configs: they are still empty here and loaded later.
        /// </summary>
        public GameplayLauncher(GameConfigs configs)
        {
            _configs = configs;
        }

        /// <summary>
        /// Null before the first game; kept after StopGame, dropped by ClearGameMode.
        /// </summary>
        public IGameMode activeGameMode
        {
            get { return _activeGameMode; }
        }

        /// <summary>
        /// Without parameters, the last ones are used again; with none kept, the mission screen
        /// opens for the player to pick.
        /// </summary>
        public void StartGame(StartParams startParams = null)
        {
            if (startParams == null)
            {
                startParams = _startParams;
            }
            if (startParams == null)
            {
                Env.gui.missionSelect.Show();
                return;
            }

            GameModeCfg cfg = _configs.GetConfig<GameModeCfg>("id", startParams.gameModeId);
            BaseGameMode gameMode = null;
            if (cfg != null && cfg.id == "bombing")
            {
                gameMode = new GameModeBombing();
            }
            if (gameMode == null)
            {
                Debug.LogError("GameplayLauncher: unknown game mode " + startParams.gameModeId);
                return;
            }

            ClearGameMode();
            _startParams = startParams;
            gameMode.cfg = cfg;
            // Set before Start: the matchmaking screen reads it once shown.
            _activeGameMode = gameMode;
            gameMode.Start(new GameModeStartParameters());
        }

        /// <summary>
        /// The callback gets the end info once the mode has stopped; with no mode it runs at once.
        /// </summary>
        public void StopGame(Action<GameModeEndInfo> onStopped = null)
        {
            if (_activeGameMode != null)
            {
                _activeGameMode.Stop(onStopped);
            }
            else if (onStopped != null)
            {
                onStopped(new GameModeEndInfo() { onEndGameState = GameModeState.Finished });
            }
        }

        public void ResetStartParams()
        {
            _startParams = null;
        }

        public void ClearGameMode()
        {
            if (_activeGameMode != null && _activeGameMode.state != GameModeState.Finished)
            {
                _activeGameMode.Stop(null);
            }
            _activeGameMode = null;
        }
    }
}
