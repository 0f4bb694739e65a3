using System;
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    /// <summary>
    /// The game's clock (UTC): the device clock read once, moved on by the engine's real-time
    /// clock since. It counts as reliable while it never shows a time before the latest one seen,
    /// kept in PlayerPrefs.
    /// </summary>
    public class ServerTimeProvider
    {
        private const string _lastTimeKey = "LocalUser_lastTime";

        private static ServerTimeProvider _instance;
        public static ServerTimeProvider instance
        {
            get
            {
                if (_instance == null)
                    _instance = new ServerTimeProvider();
                return _instance;
            }
        }

        private DateTime _startTime;
        private float _startRealtime = float.MaxValue;

        public DateTime GetTime()
        {
            // Read again when the engine's clock starts over.
            if (Time.realtimeSinceStartup < _startRealtime)
            {
                _startTime = DateTime.UtcNow;
                _startRealtime = Time.realtimeSinceStartup;
            }
            return _startTime.AddSeconds(Time.realtimeSinceStartup - _startRealtime);
        }

        public bool IsTimeReliable()
        {
            long lastSeen;
            long.TryParse(PlayerPrefs.GetString(_lastTimeKey), out lastSeen);
            long now = GetTime().Ticks;
            if (now < lastSeen)
                return false;
            PlayerPrefs.SetString(_lastTimeKey, now.ToString());
            return true;
        }

        /// <summary>
        /// The two largest units of a span: "1d 02h", "3h 05m", "4m 09s", "12s".
        /// </summary>
        public static string GetBeautyStringForSeconds(float seconds)
        {
            TimeSpan span = TimeSpan.FromSeconds(Mathf.Max(0f, Mathf.Ceil(seconds)));
            if (span.Days > 0)
                return string.Format("{0}d {1:00}h", span.Days, span.Hours);
            if (span.Hours > 0)
                return string.Format("{0}h {1:00}m", span.Hours, span.Minutes);
            if (span.Minutes > 0)
                return string.Format("{0}m {1:00}s", span.Minutes, span.Seconds);
            return string.Format("{0}s", span.Seconds);
        }
    }
}
