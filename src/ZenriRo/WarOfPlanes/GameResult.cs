/*
 * Collects result data: the overall outcome, win reason, rewards, and one PlayerResult per player
 * grouped under TeamResult entries. AddPlayer files a player under its team and creates the team
 * entry on demand. For the user it also makes that entry userResult and marks its team as the only
 * friendly one. Lookups scan linearly and return null when nothing matches.
 */
using System.Collections.Generic;

namespace ZenriRo.WarOfPlanes
{
    #region Game results:

    public class PlayerResult
    {
        public string name = string.Empty;
        /// <summary>
        /// Stays -1 until AddPlayer fills it, so a default userResult answers GetPlayerResult(-1).
        /// </summary>
        public int playerId = -1;
        public int kills = 0;
        public int teammatesKills = 0;
        public int gameGoodActions = 0;
        public int gameBadActions = 0;
        public int totalScore = 0;
        public bool planeDestroyed = false;
        public bool isWinMatch = false;
    }

    public class TeamResult
    {
        /// <summary>
        /// friendly to current user team
        /// </summary>
        public bool isWinMatch = false;
        public TeamNames teamName;
        /// <summary>
        /// friendly to current user team
        /// </summary>
        public bool friendly = false;
        public List<PlayerResult> playersResults = new List<PlayerResult>();
    }

    public class GameResult
    {
        /// <summary>
        /// Stays EarlyLeave unless the game mode sets an outcome.
        /// </summary>
        public GameResultState gameState = GameResultState.EarlyLeave;
        public GameWinReason winReason = GameWinReason.None;
        /// <summary>
        /// Created on first use by AddTeamResult and null until then; every reader here checks for
        /// null.
        /// </summary>
        public List<TeamResult> teams;
        public PlayerResult userResult = new PlayerResult();
        public int rewardXP = 0;
        public int rewardSC = 0;
        public int rewardHC = 0;
        public int rewardVP = 0;

        /// <summary>
        /// The user's entry is checked first, then every team in order. The first entry with the id
        /// is returned, so a duplicate added later is never found.
        /// </summary>
        public PlayerResult GetPlayerResult(int playerId)
        {
            if (userResult.playerId == playerId)
            {
                return userResult;
            }

            if (this.teams != null)
            {
                foreach (TeamResult teamResult in this.teams)
                {
                    foreach (PlayerResult playerResult in teamResult.playersResults)
                    {
                        if (playerResult.playerId == playerId)
                        {
                            return playerResult;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Players without a team are filed under TeamNames.None. Each call appends a new entry,
        /// even for an id already present.
        /// </summary>
        public PlayerResult AddPlayer(IPlayer player, bool isUser)
        {
            TeamNames teamName = (player.team != null) ? player.team.teamName : TeamNames.None;

            TeamResult teamResult = AddTeamResult(teamName);

            PlayerResult playerResult = new PlayerResult
            {
                name = player.name,
                playerId = player.id
            };

            teamResult.playersResults.Add(playerResult);

            if (isUser)
            {
                this.userResult = playerResult;
                if (player.team != null)
                {
                    SetTeamFriendly(player.team.teamName);
                }
            }

            return playerResult;
        }

        /// <summary>
        /// Get-or-create: through this method each team name gets at most one entry.
        /// </summary>
        public TeamResult AddTeamResult(TeamNames teamName)
        {
            TeamResult teamResult = GetTeamResult(teamName);
            if (teamResult == null)
            {
                if (this.teams == null)
                {
                    this.teams = new List<TeamResult>();
                }
                teamResult = new TeamResult
                {
                    teamName = teamName
                };
                this.teams.Add(teamResult);
            }

            return teamResult;
        }

        public TeamResult GetTeamResult(TeamNames teamName)
        {
            if (this.teams != null)
            {
                foreach (TeamResult teamResult in this.teams)
                {
                    if (teamResult.teamName == teamName)
                    {
                        return teamResult;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first entry whose flag matches. With false, that is the first non-user team
        /// in list order, which may be the None group.
        /// </summary>
        public TeamResult GetTeamResult(bool friendly)
        {
            if (this.teams != null)
            {
                foreach (TeamResult teamResult in this.teams)
                {
                    if (teamResult.friendly == friendly)
                    {
                        return teamResult;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Creates the team if needed, clears the flag on every team, then sets it on this one, so
        /// exactly one team is friendly afterwards.
        /// </summary>
        public void SetTeamFriendly(TeamNames teamName)
        {
            TeamResult teamResult = AddTeamResult(teamName);
            foreach (TeamResult teamRes in this.teams)
            {
                teamRes.friendly = false;
            }
            teamResult.friendly = true;
        }
    }
    #endregion
}
