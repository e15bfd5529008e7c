using System;
using System.Collections.Generic;

namespace FuelConfigurator.Extensions
{
    /// <summary>
    /// Random.Next(Count) returns 0..Count-1, so the index always fits. Join uses the platform
    /// newline.
    /// </summary>
    public static class CollectionExtensions
    {
        // a random element, or default when the list is empty
        public static T RandomElement<T>(this IReadOnlyList<T> list, Random random)
            => list.Count == 0 ? default : list[random.Next(list.Count)];

        // the strings one per line
        public static string Join(this IEnumerable<string> strings) => string.Join(Environment.NewLine, strings);
    }
}
