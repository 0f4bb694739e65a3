/*
 * Options a game mode starts with, such as forcing a new room, and the state it ended in.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    #region Game mode properties:
    public class GameModeStartParameters
    {
        public bool forceNewRoom = false;
        public bool forceOfflineMode = true;
    }

    public class GameModeEndInfo
    {
        public GameModeState onEndGameState;
    }
    #endregion
}
