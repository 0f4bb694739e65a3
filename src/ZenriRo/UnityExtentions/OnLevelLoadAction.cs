using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenriRo
{
    /// <summary>
    /// Runs actions once the engine has loaded the level they were added for. Each action runs
    /// once and is dropped. The actions wait on a hidden object kept across level loads.
    /// </summary>
    public class OnLevelLoadAction : MonoBehaviour
    {
        private static OnLevelLoadAction _instance;
        private Dictionary<string, List<Action>> _actions = new Dictionary<string, List<Action>>();

        public static void Add(string levelName, Action action)
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("[OnLevelLoadAction]");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<OnLevelLoadAction>();
            }
            List<Action> actions;
            if (!_instance._actions.TryGetValue(levelName, out actions))
            {
                actions = new List<Action>();
                _instance._actions.Add(levelName, actions);
            }
            actions.Add(action);
        }

        void OnLevelWasLoaded(int level)
        {
            List<Action> actions;
            // Taken out before running, so an action may add new ones for the same level.
            if (!_actions.TryGetValue(Application.loadedLevelName, out actions))
                return;
            _actions.Remove(Application.loadedLevelName);
            foreach (Action action in actions)
                action();
        }
    }
}
