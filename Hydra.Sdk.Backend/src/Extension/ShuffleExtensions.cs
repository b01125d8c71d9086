using System;
using System.Collections.Generic;

namespace Hydra.Sdk.Common.Extension
{
    /// <summary>
    /// Reorders a list at random, in place.
    /// </summary>
    public static class ShuffleExtensions
    {
        /// <summary>
        /// Fisher-Yates: each element is swapped with one drawn from the part not yet placed.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list, Random random)
        {
            for (var i = list.Count - 1; i > 0; i--)
            {
                var j = random.Next(i + 1);
                var item = list[i];
                list[i] = list[j];
                list[j] = item;
            }
        }
    }
}
