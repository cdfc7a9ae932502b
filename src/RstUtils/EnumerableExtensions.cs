/*
 * Helpers for unique matching, an alias for Any, and disposing every item in a sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RstUtils
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The only item that matches, and whether there was exactly one.
        /// </summary>
        public static (T, bool Success) TrySingleOrDefault<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            // Take(2) stops after a second match: one match gives (item, true), while none or two
            // or more give (default, false), so for the ints [1,2,2] with x == 2 the result is (0,
            // false).
            var matches = items.Where(predicate).Take(2).ToList();
            return matches.Count == 1 ? (matches[0], true) : (default(T), false);
        }

        public static bool ContainsAny<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            return items.Any(predicate);
        }

        public static bool ContainsUnique<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            return items.TrySingleOrDefault(predicate).Success;
        }

        public static T FindUnique<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            // Returns default both when nothing matches and when several items do.
            return items.TrySingleOrDefault(predicate).Item1;
        }

        public static void DisposeItems<T>(this IEnumerable<T> items)
        {
            // Items that don't implement IDisposable are skipped.
            foreach (var item in items.OfType<IDisposable>())
            {
                item.Dispose();
            }
        }
    }
}
