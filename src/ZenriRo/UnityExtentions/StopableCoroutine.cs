using System.Collections;

namespace ZenriRo.UnityExtentions
{
    /// <summary>
    /// Wraps a coroutine so it can be stopped from outside: after Stop the routine ends at its
    /// next step, and whatever waits on it goes on. What the routine yields passes through as it is.
    /// </summary>
    public class StopableCoroutine : IEnumerator
    {
        private IEnumerator _routine;
        private bool _stopped = false;

        public StopableCoroutine(IEnumerator routine)
        {
            _routine = routine;
        }

        public object Current
        {
            get { return _routine.Current; }
        }

        public bool MoveNext()
        {
            return !_stopped && _routine.MoveNext();
        }

        public void Reset()
        {
            _routine.Reset();
        }

        /// <summary>
        /// Safe to call more than once and on a finished routine.
        /// </summary>
        public void Stop()
        {
            _stopped = true;
        }
    }
}
