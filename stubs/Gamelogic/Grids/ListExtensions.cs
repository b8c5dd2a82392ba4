// Stand-in for the hex-grid library's missing part: ListExtensions, the ListToString and Shuffle helpers the grids call.
using System.Collections.Generic;

namespace Gamelogic.Grids
{
    public static class ListExtensions
    {
        /// <summary>
        /// The items' strings, comma separated, in brackets: "[(0, 0), (1, 0)]".
        /// </summary>
        public static string ListToString<T>(this IEnumerable<T> list)
        {
            return "[" + string.Join(", ", list) + "]";
        }

        /// <summary>
        /// Puts the items in a random order (Fisher-Yates), drawing from the engine's seeded
        /// UnityEngine.Random.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T item = list[i];

                list[i] = list[j];
                list[j] = item;
            }
        }
    }
}
