using System;
using System.Collections;
using UnityEngine;

namespace CustomUtils
{
    /// <summary>
    /// The EdUtils helpers under their other name; only the two extra overloads are its own.
    /// </summary>
    public static class ZennoNix
    {
        public static IEnumerator Delay(float seconds, Action then)
        {
            return EdUtils.Delay(seconds, then);
        }

        public static float Duration(AnimationCurve curve)
        {
            return EdUtils.Duration(curve);
        }

        public static IEnumerator TimerLoop(float duration, Action<float> onUpdate, Action onComplete = null, bool reverse = false)
        {
            return EdUtils.TimerLoop(duration, onUpdate, onComplete, reverse);
        }

        public static IEnumerator TimerLoop(float duration, Action<float> onUpdate, bool reverse)
        {
            return EdUtils.TimerLoop(duration, onUpdate, null, reverse);
        }

        public static IEnumerator PausableTimerLoop(float duration, Action<float> onUpdate, Action onComplete = null, Func<bool> isPaused = null, bool reverse = false)
        {
            return EdUtils.PausableTimerLoop(duration, onUpdate, onComplete, isPaused, reverse);
        }

        /// <summary>
        /// Calls then once the condition holds or timeout seconds have passed, whichever is first.
        /// </summary>
        public static IEnumerator WaitForCondition(Func<bool> condition, Action then, float timeout)
        {
            for (float waited = 0; !condition() && waited < timeout; waited += Time.deltaTime)
            {
                yield return null;
            }
            then();
        }
    }
}
