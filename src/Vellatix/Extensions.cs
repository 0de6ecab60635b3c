using System;
using System.Collections.Generic;

namespace Vellatix
{
    /// <summary>
    /// Sequence helpers that System.Linq does not offer.
    /// </summary>
    public static class LinqExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        /// <summary>
        /// The first element with the smallest key, or default(T) for an empty sequence.
        /// </summary>
        public static T MinElement<T>(this IEnumerable<T> source, Func<T, float> selector)
        {
            T best = default(T);
            float min = float.PositiveInfinity;
            bool found = false;
            foreach (var item in source)
            {
                float key = selector(item);
                if (!found || key < min)
                {
                    best = item;
                    min = key;
                    found = true;
                }
            }
            return best;
        }

        /// <summary>
        /// Keeps the first element of each key, in order.
        /// </summary>
        public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var seen = new HashSet<TKey>();
            foreach (var item in source)
            {
                if (seen.Add(keySelector(item)))
                    yield return item;
            }
        }
    }
}
