// Stand-in for the Wintellect.PowerCollections library, which no package registry serves.
// Written from the calls the parts make: Set<T>, Pair<TFirst,TSecond>, OrderedDictionary<TKey,TValue>
// and the Algorithms members ReadOnly, Convert, Sort and SortInPlace.
namespace Wintellect.PowerCollections
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>An unordered collection of distinct items.</summary>
    [Serializable]
    public class Set<T> : ICollection<T>
    {
        private readonly HashSet<T> items;

        public Set() { items = new HashSet<T>(); }

        public Set(IEnumerable<T> collection) { items = new HashSet<T>(collection); }

        public Set(IEqualityComparer<T> comparer) { items = new HashSet<T>(comparer); }

        public int Count { get { return items.Count; } }

        public bool IsReadOnly { get { return false; } }

        public void Add(T item) { items.Add(item); }

        public void Clear() { items.Clear(); }

        public bool Contains(T item) { return items.Contains(item); }

        public void CopyTo(T[] array, int arrayIndex) { items.CopyTo(array, arrayIndex); }

        public bool Remove(T item) { return items.Remove(item); }

        /// <summary>Keeps only the items that are also in <paramref name="other"/>.</summary>
        public void IntersectionWith(Set<T> other) { items.IntersectWith(other.items); }

        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>An immutable pair of values, compared by both values.</summary>
    [Serializable]
    public struct Pair<TFirst, TSecond> : IEquatable<Pair<TFirst, TSecond>>
    {
        public TFirst First;
        public TSecond Second;

        public Pair(TFirst first, TSecond second) { First = first; Second = second; }

        public bool Equals(Pair<TFirst, TSecond> other)
        {
            return EqualityComparer<TFirst>.Default.Equals(First, other.First)
                && EqualityComparer<TSecond>.Default.Equals(Second, other.Second);
        }

        public override bool Equals(object obj) { return obj is Pair<TFirst, TSecond> && Equals((Pair<TFirst, TSecond>) obj); }

        public override int GetHashCode()
        {
            int first = First == null ? 0 : EqualityComparer<TFirst>.Default.GetHashCode(First);
            int second = Second == null ? 0 : EqualityComparer<TSecond>.Default.GetHashCode(Second);
            return (first * 397) ^ second;
        }
    }

    /// <summary>A dictionary whose keys are kept sorted by a comparer.</summary>
    [Serializable]
    public class OrderedDictionary<TKey, TValue> : SortedDictionary<TKey, TValue>
    {
        public OrderedDictionary() { }

        public OrderedDictionary(IComparer<TKey> comparer) : base(comparer) { }
    }

    /// <summary>Algorithms over collections.</summary>
    public static class Algorithms
    {
        public static IList<T> ReadOnly<T>(IList<T> list)
        {
            return list == null ? null : new ReadOnlyCollection<T>(list);
        }

        public static ICollection<T> ReadOnly<T>(ICollection<T> collection)
        {
            // This copies the collection at the time of the call, so later changes to it are not
            // seen. Wintellect.PowerCollections instead returns a read-only view onto the
            // collection itself.
            return collection == null ? null : new ReadOnlyCollection<T>(new List<T>(collection));
        }

        public static IDictionary<TKey, TValue> ReadOnly<TKey, TValue>(IDictionary<TKey, TValue> dictionary)
        {
            return dictionary == null ? null : new ReadOnlyDictionary<TKey, TValue>(dictionary);
        }

        public static IEnumerable<TDest> Convert<TSource, TDest>(IEnumerable<TSource> source, Converter<TSource, TDest> converter)
        {
            foreach (TSource item in source)
                yield return converter(item);
        }

        public static T[] Sort<T>(IEnumerable<T> collection) where T : IComparable<T>
        {
            List<T> list = new List<T>(collection);
            list.Sort();
            return list.ToArray();
        }

        public static void SortInPlace<T>(IList<T> list) where T : IComparable<T>
        {
            T[] sorted = Sort(list);
            for (int i = 0; i < sorted.Length; i++)
                list[i] = sorted[i];
        }
    }
}
