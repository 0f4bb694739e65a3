/*
 * Sets up each team's destructible protection objects for a bombing round and reports through
 * events as they are destroyed. Awake registers a scene-wide instance, which OnDestroy clears.
 * SetupTeamObjects picks a team's candidate array and activates only the first count entries. It
 * records them in that team's setuped list, sets their health multiplier and attaches one
 * destroyed handler per object. All of a call's handlers share one remaining counter, so each
 * destruction reports the left and total counts, and the last one also raises
 * teamLastObjectDestructedEvent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    public class BombingSetup : MonoBehaviour
    {
        [Serializable]
        public class TeamObjects
        {
            /// <summary>
            /// Candidate objects in order; SetupTeamObjects activates a leading run of this array
            /// and deactivates the rest.
            /// </summary>
            public Destructible[] protectionObjects = null;
        }

        public TeamObjects      teamOneObjects        = null;
        public TeamObjects      teamTwoObjects        = null;

        /// <summary>
        /// SetupTeamObjects appends the activated objects here without clearing the list first.
        /// </summary>
        public List<Destructible> _teamOneSetupedDestructibles = new List<Destructible>();
        public List<Destructible> _teamTwoSetupedDestructibles = new List<Destructible>();

        /// <summary>
        /// Raised once per destroyed object with the team, the destroyer's id, how many of that
        /// setup remain and how many it started with.
        /// </summary>
        public event Action<TeamNames, int/*destroyer player id*/,
                int/*left destructibles*/, int/*all destructibles*/> teamObjectDestructedEvent;
        public event Action<TeamNames> teamLastObjectDestructedEvent;

        private static BombingSetup _instance = null;

        public static BombingSetup instance
        {
            get { return _instance; }
        }

        void Awake()
        {
            // A second instance only logs an error; the newest Awake still replaces the stored
            // instance.
            if(_instance != null)
                Debug.LogError("BombingSetup - more than one in scene " + _instance.gameObject.name );
            _instance = this;
        }

        void OnDestroy()
        {
            _instance = null;
        }

        public Destructible[] GetTeamDestructibles( TeamNames team )
        {
            TeamObjects objsTeam = null; 
            switch(team)
            {
                case TeamNames.Team1: objsTeam = teamOneObjects; break;
                case TeamNames.Team2: objsTeam = teamTwoObjects; break;
            }

            // Any team other than Team1 or Team2, or an unassigned TeamObjects, logs an error and
            // yields null, so callers must check.
            if(objsTeam == null)
            {
                Debug.LogError("BombingSetup - objects for team not found " + team);
                return null;
            }
            return objsTeam.protectionObjects;
        }

        public List<Destructible> GetTeamSetupedDestructibles( TeamNames team )
        {
            List<Destructible> destructibles = null; 
            switch(team)
            {
                case TeamNames.Team1: destructibles = _teamOneSetupedDestructibles; break;
                case TeamNames.Team2: destructibles = _teamTwoSetupedDestructibles; break;
            }

            if(destructibles == null)
            {
                Debug.LogError("BombingSetup - setuped objects for team not found " + team);
                return null;
            }
            return destructibles;
        }

        public void SetupTeamObjects(TeamNames team, int count, float healthMult)
        {
            Destructible[] dests = GetTeamDestructibles(team);
            if(dests == null)
                return;

            List<Destructible> setupedDestructibles = GetTeamSetupedDestructibles( team );

            // Example: count 3 with 5 candidates gives a total of 3; count 8 with 5 candidates
            // gives 5.
            int teamDestructiblesTotalCount = Math.Min( count, dests.Length );
            int teamDestructiblesCount = teamDestructiblesTotalCount;

            for(int i = 0; i < dests.Length; ++i)
            {
                Destructible d = dests[i];

                // Indices 0 to count-1 are switched on and every later candidate is switched off.
                d.gameObject.SetActive(i < count);
                // Called on every candidate, including those being deactivated, before any new
                // handler is attached.
                d.ClearEvents();

                if(i < count)
                {
                    setupedDestructibles.Add(d);
                    d.healthMultiplier = healthMult;
                    // The lambda captures this call's local counter, so all handlers from one call
                    // decrement the same value: with a total of 3, successive destructions report
                    // 2, 1 and 0.
                    d.destroyedEvent += (IDestructible dd, int daId) =>
                        {
                            --teamDestructiblesCount;
                            Debug.Log("Land object destructed for team " + team + " remind " + teamDestructiblesCount);
                            if (teamObjectDestructedEvent != null)
                                teamObjectDestructedEvent.Invoke(team, daId, teamDestructiblesCount, teamDestructiblesTotalCount);

                            // The test uses <= rather than ==, so the last-object event also fires
                            // if the counter passes zero.
                            if (teamDestructiblesCount <= 0)
                            {
                                Debug.Log("Last object destructed for team " + team);
                                if(teamLastObjectDestructedEvent != null)
                                    teamLastObjectDestructedEvent.Invoke(team);
                            }
                        };
                }
            }
        }
    }
}
