/*
 * Extension helpers over sequences, strings, arrays and lists: copying into read-only or set
 * wrappers, cheap emptiness tests, order-sensitive content hashing, and sequence comparison. The
 * public generic entry points switch on the runtime type. Lists and arrays go to private overloads
 * that walk them directly; other sequences fall back to LINQ or a raw enumerator. Every hashing
 * path starts at 19 and folds each element in as hash * 23 + element hash, so equal contents give
 * the same value whatever the container.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace WindowsService.Foundation.Common.Extension
{
    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Copies the source into a fresh array before wrapping it, so later changes to the source
        /// do not show through the result.
        /// </summary>
        internal static IReadOnlyList<T> ToReadOnlyList<T>(this IEnumerable<T> enumerable)
        {
            return new ReadOnlyCollection<T>(enumerable.ToArray());
        }

        internal static IReadOnlyCollection<T> ToReadOnlyCollection<T>(this IEnumerable<T> enumerable)
        {
            return new ReadOnlyCollection<T>(enumerable.ToArray());
        }

        /// <summary>
        /// Returns the source object itself when it already implements the interface, so writes
        /// through the result reach the original; only other sequences are copied into a new list.
        /// AsList below follows the same rule.
        /// </summary>
        internal static ICollection<T> AsCollection<T>(this IEnumerable<T> enumerable)
        {
            return enumerable as ICollection<T> ?? enumerable.ToList();
        }

        internal static IList<T> AsList<T>(this IEnumerable<T> enumerable)
        {
            return enumerable as IList<T> ?? enumerable.ToList();
        }

        internal static ISet<T> ToHashSet<T>(this IEnumerable<T> enumerable)
        {
            return new HashSet<T>(enumerable);
        }

        internal static ISet<T> ToHashSet<T>(this IEnumerable<T> enumerable, IEqualityComparer<T> equalityComparer)
        {
            return new HashSet<T>(enumerable, equalityComparer);
        }

        /// <summary>
        /// Lazy: nothing is read until the result is enumerated, and the source is walked again on
        /// each enumeration.
        /// </summary>
        internal static IEnumerable<T> Append<T>(this IEnumerable<T> enumerable, T newItem)
        {
            foreach (T item in enumerable)
                yield return item;

            yield return newItem;
        }

        internal static IEnumerable<T> Prepend<T>(this IEnumerable<T> enumerable, T newItem)
        {
            yield return newItem;

            foreach (T item in enumerable)
                yield return item;
        }

        internal static T Find<T>(this T[] items, System.Predicate<T> predicate)
        {
            return System.Array.Find(items, predicate);
        }

        internal static T[] FindAll<T>(this T[] items, System.Predicate<T> predicate)
        {
            return System.Array.FindAll(items, predicate);
        }

        /// <summary>
        /// Count-based checks avoid starting an enumeration; the string case is reached when T is
        /// char, since a string implements neither collection interface.
        /// </summary>
        internal static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            switch (source)
            {
                case ICollection<T> collection:
                    return collection.Count == 0;

                case System.Collections.ICollection collection:
                    return collection.Count == 0;

                case string text:
                    return text.Length == 0;

                default:
                    return !source.Any();
            }
        }

        /// <summary>
        /// Accepts any non-generic enumerable; a string goes to IsEmpty, and any other sequence
        /// that is not a collection is probed by a single MoveNext call.
        /// </summary>
        internal static bool IsNullOrEmpty<TEnumerable>(this TEnumerable enumerable)
            where TEnumerable : System.Collections.IEnumerable
        {
            switch (enumerable)
            {
                case null:
                    return true;

                case System.Collections.ICollection enumerableToCheck:
                    return enumerableToCheck.Count == 0;

                case string text:
                    return text.IsEmpty();

                default:
                    return !enumerable.GetEnumerator().MoveNext();
            }
        }

        /// <summary>
        /// TValue appears only in the constraint, so C# cannot infer it and callers must name both
        /// type arguments.
        /// </summary>
        internal static bool IsNullOrEmpty<TEnumerable, TValue>(this TEnumerable enumerable)
            where TEnumerable : IEnumerable<TValue>
        {
            return enumerable is null || enumerable.IsEmpty();
        }

        internal static bool IsNullOrEmpty(this string value)
        {
            return value is null || value.Length == 0;
        }

        internal static bool IsNullOrWhiteSpace(this string value)
        {
            if (value is null)
                return true;

            for (int i = 0; i < value.Length; ++i)
            {
                if (!char.IsWhiteSpace(value[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Both type arguments must be given here too. Lists and arrays go to the private overloads
        /// below, which yield the same number as this Aggregate fold.
        /// </summary>
        internal static int GetContentsHashCode<TEnumerable, TValue>(this TEnumerable enumerable)
            where TEnumerable : class ,IEnumerable<TValue>
        {
            int GetContentsHashCodeInternal(TEnumerable collection)
            {
                var comparer = EqualityComparer<TValue>.Default;

                // Example with element hashes 5 and 7: (19 * 23 + 5) * 23 + 7 = 10173.
                return collection.Aggregate(19, (hashCode, item) =>
                    hashCode * 23 + comparer.GetHashCode(item));
            }

            switch (enumerable)
            {
                case List<TValue> list:
                    return list.GetContentsHashCode();

                case TValue[] array:
                    return array.GetContentsHashCode();

                default:
                    return GetContentsHashCodeInternal(enumerable);
            }
        }

        /// <summary>
        /// Only when both are lists does the private list overload run; any other pairing,
        /// including a list against a non-list, uses LINQ SequenceEqual with the default comparer.
        /// </summary>
        internal static bool SequenceEqual<TEnumerable, TValue>(this TEnumerable first, TEnumerable second)
            where TEnumerable : class, IEnumerable<TValue>
        {
            switch (first)
            {
                case List<TValue> list when second is List<TValue> secondList:
                    return list.SequenceEqual(secondList);

                default:
                    return first.SequenceEqual(second);
            }
        }

        /// <summary>
        /// Returns a read-only wrapper over the array built by ToArray below, so the same capacity
        /// rule applies.
        /// </summary>
        internal static IReadOnlyCollection<TSource> ToReadOnlyCollection<TSource>(this IEnumerable<TSource> source, int capacity)
        {
            return System.Array.AsReadOnly(source.ToArray(capacity));
        }

        /// <summary>
        /// For sequences that are not collections, capacity sets the buffer size and the buffer is
        /// trimmed to the number of elements read, so capacity must be at least the element count.
        /// Example: capacity 8 with 5 elements gives a 5-slot array after the Resize.
        /// </summary>
        internal static TSource[] ToArray<TSource>(this IEnumerable<TSource> source, int capacity)
        {
            TSource[] array;

            switch (source)
            {
                // Collections ignore capacity and copy exactly Count items with a single CopyTo.
                case ICollection<TSource> collection:
                    array = new TSource[collection.Count];
                    collection.CopyTo(array, 0);
                    break;

                default:
                    int i = 0;
                    array = new TSource[capacity];

                    foreach (TSource element in source)
                        array[i++] = element;

                    if (i != capacity)
                        System.Array.Resize(ref array, i);

                    break;
            }

            return array;
        }

        private static int GetContentsHashCode<T>(this T[] array)
        {
            int GetContentsHashCodeInternal(T[] collection, int seed)
            {
                var comparer = EqualityComparer<T>.Default;
                int hashCode = seed;

                for (int i = 0; i < collection.Length; ++i)
                    hashCode = hashCode * 23 + comparer.GetHashCode(collection[i]);

                return hashCode;
            }

            // Cases 0 and 1 return what the loop would produce without running it: 19 for empty,
            // and 19 * 23 = 437 plus the single element's hash for one item.
            switch (array.Length)
            {
                case 0:
                    return 19;

                case 1:
                    return 437 + EqualityComparer<T>.Default.GetHashCode(array[0]);

                default:
                    return GetContentsHashCodeInternal(array, 19);
            }
        }

        /// <summary>
        /// Walks both lists in step using the default comparer. They are unequal if the second runs
        /// out first, if any pair differs, or if the second still has an element once the first
        /// ends.
        /// </summary>
        private static bool SequenceEqual<TSource>(this List<TSource> first, List<TSource> second)
        {
            var comparer = EqualityComparer<TSource>.Default;

            using (var secondEnumerator = second.GetEnumerator())
            using (var firstEnumerator = first.GetEnumerator())
            {
                while (firstEnumerator.MoveNext())
                {
                    if (!secondEnumerator.MoveNext())
                        return false;

                    if (!comparer.Equals(firstEnumerator.Current, secondEnumerator.Current))
                        return false;
                }

                if (secondEnumerator.MoveNext())
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the same shortcuts and the same fold as the array overload, walking the list with
        /// foreach.
        /// </summary>
        private static int GetContentsHashCode<T>(this List<T> list)
        {
            int GetContentsHashCodeInternal(List<T> collection, int seed)
            {
                var comparer = EqualityComparer<T>.Default;
                int hashCode = seed;

                foreach (var item in collection)
                    hashCode = hashCode * 23 + comparer.GetHashCode(item);

                return hashCode;
            }

            switch (list.Count)
            {
                case 0:
                    return 19;

                case 1:
                    return 437 + EqualityComparer<T>.Default.GetHashCode(list[0]);

                default:
                    return GetContentsHashCodeInternal(list, 19);
            }
        }
    }
}
