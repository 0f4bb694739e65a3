using System;
using System.Collections;

namespace ZenriRo.UnityExtentions
{
    public static class DelayedAction
    {
        /// <summary>
        /// Runs the action the given number of frames later (0: at once).
        /// </summary>
        public static void Schedule(Action action, int frames)
        {
            ExternalCoroutine.Start(WaitFrames(action, frames));
        }

        private static IEnumerator WaitFrames(Action action, int frames)
        {
            for (int i = 0; i < frames; i++)
                yield return null;
            action();
        }
    }
}
