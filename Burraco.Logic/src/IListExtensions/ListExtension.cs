/*
 * List helpers that share one static random source: an in-place shuffle, joining items into a
 * string, and picking a random element.
 */
using System.Collections.Generic;
using System.Linq;
using Burraco.Logic.RandomHack;

namespace Burraco.Logic.IListExtensions
{
    public static class ListExtension
    {
        static readonly Random globalRandom = new Random();
        public static void Shuffle<T>(this IList<T> list, Random random = null)
        {
            if (random == null)
                random = globalRandom;
            int n = list.Count;
            // Each pass swaps the element at index random.Next(n) with the last of the first n
            // positions, then shrinks n, so the tail fills from the back.
            while (n > 1)
            {
                int k = random.Next(n);
                n--;
                T temp = list[k];
                list[k] = list[n];
                list[n] = temp;
            }
        }
        public static string JoinToString<T>(this IEnumerable<T> items, string separator)
        {
            return string.Join(separator, items);
        }

        /// <summary>
        /// Uses the shared static source; the list must not be empty, since a list with no items
        /// has no valid index.
        /// </summary>
        public static T Random<T>(this IList<T> list)
        {
            return list[globalRandom.Next(list.Count)];
        }
    }
}
