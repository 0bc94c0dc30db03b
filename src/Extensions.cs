using System;
using System.Collections.Generic;
using Malee;
using UnityEngine;

namespace MyExtention
{
    public static class MyExtention
    {
        /// <summary>
        /// True when both lists have the same count and equal items in the same order.
        /// </summary>
        public static bool ListEqual<T>(this List<T> list, List<T> other)
        {
            if (list.Count != other.Count) return false;
            for (int i = 0; i < list.Count; i++)
            {
                if (!EqualityComparer<T>.Default.Equals(list[i], other[i])) return false;
            }
            return true;
        }
    }
}

namespace StageExtension
{
    [Serializable]
    public class BgObjEventList : ReorderableArray<BgObjEvent> { }

    [Serializable]
    public class SpriteRenderList : ReorderableArray<SpriteRenderer> { }

    [Serializable]
    public class UpObjEventList : ReorderableArray<UpObjEvent> { }

    [Serializable]
    public class GameObjectList : ReorderableArray<GameObject> { }
}

namespace EscapeSystem
{
    /// <summary>
    /// Flags of the current play, kept in memory only (unlike PlayerPrefs).
    /// </summary>
    public static class Session
    {
        private static readonly Dictionary<string, bool> flags = new Dictionary<string, bool>();

        public static bool GetBool(string key)
        {
            bool value;
            return flags.TryGetValue(key, out value) && value;
        }

        public static void SetBool(string key, bool value)
        {
            flags[key] = value;
        }

        public static void AllDelete()
        {
            flags.Clear();
        }
    }
}
