using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace CustomUtils
{
    /// <summary>
    /// Shared helpers: coroutine builders to pass to StartCoroutine, random picks, grid access by
    /// GridPos and small extensions. Timer loops report progress f from 0 to 1 (1 to 0 when
    /// reverse is set) on the first call and every frame after, end on exactly 1 (or 0), then call
    /// onComplete.
    /// </summary>
    public static class EdUtils
    {
        public static IEnumerator Delay(float seconds, Action then)
        {
            yield return new WaitForSeconds(seconds);
            then();
        }

        public static IEnumerator NextFrame(Action then)
        {
            yield return null;
            then();
        }

        public static IEnumerator WaitForCondition(Func<bool> condition, Action then)
        {
            while (!condition())
            {
                yield return null;
            }
            then();
        }

        /// <summary>
        /// Waits until the condition has held for duration seconds in a row, or until timeout
        /// seconds have passed, then calls then.
        /// </summary>
        public static IEnumerator WaitForConditionForDuration(Func<bool> condition, float duration, Action then = null, float timeout = float.PositiveInfinity)
        {
            float held = 0, waited = 0;
            while (held < duration && waited < timeout)
            {
                yield return null;
                held = condition() ? held + Time.deltaTime : 0;
                waited += Time.deltaTime;
            }
            if (then != null)
            {
                then();
            }
        }

        /// <summary>
        /// Waits until the condition has held for that many frames in a row, then calls then.
        /// </summary>
        public static IEnumerator WaitForConditionForFrames(Func<bool> condition, int frames, Action then)
        {
            int held = 0;
            while (held < frames)
            {
                yield return null;
                held = condition() ? held + 1 : 0;
            }
            then();
        }

        /// <summary>
        /// Runs eachFrame once a frame until the condition holds, checking it before each run.
        /// </summary>
        public static IEnumerator RepeatTilCondition(Func<bool> until, Action eachFrame, Action onDone)
        {
            while (!until())
            {
                eachFrame();
                yield return null;
            }
            onDone();
        }

        public static IEnumerator TimerLoop(float duration, Action<float> onUpdate, Action onComplete = null, bool reverse = false)
        {
            return PausableTimerLoop(duration, onUpdate, onComplete, null, reverse);
        }

        /// <summary>
        /// A timer loop whose time stands still on frames where isPaused returns true.
        /// </summary>
        public static IEnumerator PausableTimerLoop(float duration, Action<float> onUpdate, Action onComplete = null, Func<bool> isPaused = null, bool reverse = false)
        {
            float t = 0;
            while (t < duration)
            {
                if (onUpdate != null)
                {
                    onUpdate(reverse ? 1 - t / duration : t / duration);
                }
                yield return null;
                if (isPaused == null || !isPaused())
                {
                    t += Time.deltaTime;
                }
            }
            if (onUpdate != null)
            {
                onUpdate(reverse ? 0 : 1);
            }
            if (onComplete != null)
            {
                onComplete();
            }
        }

        /// <summary>
        /// Until the condition holds: onTick every interval seconds, onUpdate every frame with the
        /// progress through the current interval.
        /// </summary>
        public static IEnumerator TimerLoopWithCondition(float interval, Func<bool> until, Action<float> onUpdate, Action onTick, bool reverse)
        {
            float t = 0;
            while (!until())
            {
                if (onUpdate != null)
                {
                    onUpdate(reverse ? 1 - t / interval : t / interval);
                }
                yield return null;
                t += Time.deltaTime;
                if (t >= interval)
                {
                    t -= interval;
                    onTick();
                }
            }
        }

        /// <summary>
        /// The time of the curve's last key.
        /// </summary>
        public static float Duration(this AnimationCurve curve)
        {
            return curve.keys[curve.keys.Length - 1].time;
        }

        public static T GetItem<T>(this T[][] grid, GridPos pos)
        {
            return grid[pos.r][pos.c];
        }

        public static void SetItem<T>(this T[][] grid, GridPos pos, T value)
        {
            grid[pos.r][pos.c] = value;
        }

        public static T[][] MakeCopy<T>(this T[][] grid)
        {
            var copy = new T[grid.Length][];
            for (int i = 0; i < grid.Length; i++)
            {
                copy[i] = (T[])grid[i].Clone();
            }
            return copy;
        }

        public static T GetRandom<T>(this IList<T> list)
        {
            return list[Random.Range(0, list.Count)];
        }

        /// <summary>
        /// Picks an index with chance proportional to its weight; the weights need not add up to 1.
        /// </summary>
        public static int GetWeightedRandomIndex(IList<float> weights)
        {
            float roll = Random.value * Sum(weights);
            for (int i = 0; i < weights.Count - 1; i++)
            {
                if (roll < weights[i])
                {
                    return i;
                }
                roll -= weights[i];
            }
            return weights.Count - 1;
        }

        public static int GetWeightedRandomIndex<T>(IList<T> items) where T : IProbabilityItem
        {
            return GetWeightedRandomIndex(items.Select(item => item.PercentageChance).ToList());
        }

        public static T GetWeightedRandomItem<T>(this T[] items) where T : IProbabilityItem
        {
            return items[GetWeightedRandomIndex(items)];
        }

        public static List<T> Shuffled<T>(this List<T> list)
        {
            var shuffled = new List<T>(list);
            for (int i = shuffled.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                T item = shuffled[i];
                shuffled[i] = shuffled[j];
                shuffled[j] = item;
            }
            return shuffled;
        }

        public static T Last<T>(this IList<T> list)
        {
            return list[list.Count - 1];
        }

        public static void RemoveLast<T>(this List<T> list)
        {
            list.RemoveAt(list.Count - 1);
        }

        public static void ForEach<T>(this T[] array, Action<T> action)
        {
            foreach (T item in array)
            {
                action(item);
            }
        }

        /// <summary>
        /// Walks from the end, so the action may remove the current item from the list.
        /// </summary>
        public static void ReverseForEach<T>(IList<T> list, Action<T> action)
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (i < list.Count)
                {
                    action(list[i]);
                }
            }
        }

        /// <summary>
        /// Adds the items of other that the list does not hold yet.
        /// </summary>
        public static void UnionWith<T>(this List<T> list, IEnumerable<T> other)
        {
            foreach (T item in other)
            {
                if (!list.Contains(item))
                {
                    list.Add(item);
                }
            }
        }

        public static float Sum(IEnumerable<float> values)
        {
            float sum = 0;
            foreach (float value in values)
            {
                sum += value;
            }
            return sum;
        }

        public static float SumTo(IList<float> values, int count)
        {
            return Sum(values.Take(count));
        }

        public static Vector3 Vec3(float xyz)
        {
            return new Vector3(xyz, xyz, xyz);
        }

        public static Vector3 SetX(this Vector3 v, float x)
        {
            v.x = x;
            return v;
        }

        public static Vector3 SetY(this Vector3 v, float y)
        {
            v.y = y;
            return v;
        }

        public static Vector3 SetZ(this Vector3 v, float z)
        {
            v.z = z;
            return v;
        }

        public static Vector3 SetZ(this Vector2 v, float z)
        {
            return new Vector3(v.x, v.y, z);
        }

        /// <summary>
        /// "RRGGBB" or "RRGGBBAA", with or without a leading '#'.
        /// </summary>
        public static Color HexToColor(this string hex)
        {
            hex = hex.TrimStart('#');
            var bytes = new byte[] { 0, 0, 0, 255 };
            for (int i = 0; i < hex.Length / 2; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return new Color(bytes[0] / 255f, bytes[1] / 255f, bytes[2] / 255f, bytes[3] / 255f);
        }

        public static T ToEnum<T>(this string name)
        {
            return (T)Enum.Parse(typeof(T), name);
        }

        /// <summary>
        /// Hours:minutes:seconds, e.g. 3725 gives "1:02:05".
        /// </summary>
        public static string FormatSecondsToTime(this int seconds)
        {
            var time = TimeSpan.FromSeconds(seconds);
            return string.Format("{0}:{1:D2}:{2:D2}", (int)time.TotalHours, time.Minutes, time.Seconds);
        }

        public static string FormatHoursToTime(this float hours)
        {
            return ((int)(hours * 3600)).FormatSecondsToTime();
        }

        public static void SetLayerRecursive(this GameObject go, string layerName)
        {
            go.layer = LayerMask.NameToLayer(layerName);
            foreach (Transform child in go.transform)
            {
                child.gameObject.SetLayerRecursive(layerName);
            }
        }

        public static GameObject Instantiate(this Transform parent, GameObject prefab, Vector3 position)
        {
            return Pooling.Instantiate(prefab, parent, position).gameObject;
        }

        public static GameObject Swap(this GameObject instance, GameObject newPrefab)
        {
            return Pooling.Swap(instance, newPrefab);
        }

        public static void Log(string message)
        {
            Debug.Log(message);
        }
    }
}
