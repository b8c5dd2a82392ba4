using System;
using System.Collections.Generic;
using Gamelogic.Grids;

namespace Vietnam
{
    /// <summary>
    /// Random picks drawn from UnityEngine.Random, so the same seed gives the same picks.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Returns a shuffled copy of the array; the array itself is left as it is.
        /// </summary>
        public static T[] Shuffle<T>(T[] Items)
        {
            T[] Result = (T[])Items.Clone();
            Result.Shuffle();
            return Result;
        }

        /// <summary>
        /// Picks an index with a chance of its weight in TotalWeight. The last index is returned if
        /// the weights sum to less than TotalWeight.
        /// </summary>
        public static int WeightedSelectionIndex<T>(List<T> Items, int TotalWeight, Func<T, int> Weight)
        {
            int Pick = UnityEngine.Random.Range(0, TotalWeight);
            for (int i = 0; i < Items.Count; i++)
            {
                Pick -= Weight(Items[i]);
                if (Pick < 0)
                {
                    return i;
                }
            }
            return Items.Count - 1;
        }

        public static T WeightedSelection<T>(T[] Items, int TotalWeight, Func<T, int> Weight)
        {
            return Items[WeightedSelectionIndex(new List<T>(Items), TotalWeight, Weight)];
        }
    }
}
