// Stand-in for the Malee reorderable list plug-in: an editor drawer for list fields. At run time
// the array is a plain list.
using System.Collections;
using System.Collections.Generic;

namespace Malee
{
    public sealed class ReorderableAttribute : UnityEngine.PropertyAttribute { }

    public class ReorderableArray<T> : IEnumerable<T>
    {
        readonly List<T> array = new List<T>();

        public T this[int index]
        {
            get { return array[index]; }
            set { array[index] = value; }
        }

        public int Count { get { return array.Count; } }

        public void Add(T item) { array.Add(item); }

        public IEnumerator<T> GetEnumerator() { return array.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return array.GetEnumerator(); }
    }
}
