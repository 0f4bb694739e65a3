/*
 * Holds one match team's roster. AddPlayer builds each Player with this team as its owner and
 * appends it, and RemovePlayer takes one out. Both raise onTeamChanged only when the list really
 * changed. Players keep the order they were added in, so the indexes from GetByIndex and
 * GetPlayerIndex move down after a removal. The players property returns the live list itself, not
 * a copy.
 */
using System;
using System.Collections.Generic;

namespace ZenriRo.WarOfPlanes
{
    /// <summary>
    /// One team of a match; it creates its players and holds at most maxPlayers of them.
    /// </summary>
    public class Team : ITeam
    {
        private List<IPlayer> _players = new List<IPlayer>();

        public event Action<ITeam> onTeamChanged;

        public Team(TeamNames teamName, int maxPlayers)
        {
            this.teamName = teamName;
            this.maxPlayers = maxPlayers;
        }

        public TeamNames teamName { get; private set; }

        public int playersCount { get { return _players.Count; } }
        public int maxPlayers { get; private set; }
        public IEnumerable<IPlayer> players { get { return _players; } }

        public bool isEnemy { get; set; }

        /// <summary>
        /// Null when the team is full or already holds the id.
        /// </summary>
        public IPlayer AddPlayer(int id)
        {
            // Both checks run before a player is created. With maxPlayers 2 and ids 5 and 7
            // already held, adding 9 or 5 returns null and raises no event.
            if (_players.Count >= maxPlayers || _players.Exists(p => p.id == id))
            {
                return null;
            }
            IPlayer player = new Player(id, this);
            _players.Add(player);
            CallTeamChanged();
            return player;
        }

        public bool RemovePlayer(IPlayer player)
        {
            // A player this team does not hold returns false and raises no event.
            if (!_players.Remove(player))
            {
                return false;
            }
            CallTeamChanged();
            return true;
        }

        public IPlayer GetByIndex(int index)
        {
            // An index out of range gives null instead of throwing, e.g. index 2 on a team of two.
            return (index >= 0 && index < _players.Count) ? _players[index] : null;
        }

        public int GetPlayerIndex(IPlayer player)
        {
            return _players.IndexOf(player);
        }

        void CallTeamChanged()
        {
            if (onTeamChanged != null)
            {
                onTeamChanged(this);
            }
        }
    }
}
