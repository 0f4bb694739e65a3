/*
 * Lets code that is not a MonoBehaviour run coroutines. Every routine is wrapped in a
 * StopableCoroutine so the caller can end it early, and it runs on one shared host component.
 */
using System.Collections;
using UnityEngine;

namespace ZenriRo.UnityExtentions
{
    /// <summary>
    /// Runs coroutines for plain classes on a hidden object kept across level loads.
    /// </summary>
    public static class ExternalCoroutine
    {
        private static ExternalCoroutineHost _host;

        public static StopableCoroutine Start(IEnumerator routine)
        {
            // The host object is made on first use. Unity's overloaded null check also makes a new
            // host if the old object was destroyed.
            if (_host == null)
            {
                GameObject go = new GameObject("[ExternalCoroutine]");
                Object.DontDestroyOnLoad(go);
                _host = go.AddComponent<ExternalCoroutineHost>();
            }
            StopableCoroutine coroutine = new StopableCoroutine(routine);
            _host.StartCoroutine(coroutine);
            return coroutine;
        }
    }

    public class ExternalCoroutineHost : MonoBehaviour
    {
    }
}
