using System;
using System.Collections.Generic;

namespace Selvilio.Utility
{
    public static class SequenceExtensions
    {
        /// <summary>
        /// Compares two string sequences item by item, ordinally. Gives 0 when they are equal,
        /// otherwise the sign of the first difference; a sequence that is a prefix of the other
        /// compares lower.
        /// </summary>
        public static int CompareSequence(this IEnumerable<string> first, IEnumerable<string> second)
        {
            using (var firstItems = first.GetEnumerator())
            using (var secondItems = second.GetEnumerator())
            {
                while (true)
                {
                    var hasFirst = firstItems.MoveNext();
                    var hasSecond = secondItems.MoveNext();
                    if (!hasFirst || !hasSecond)
                    {
                        return hasFirst.CompareTo(hasSecond);
                    }

                    var comparison = string.CompareOrdinal(firstItems.Current, secondItems.Current);
                    if (comparison != 0)
                    {
                        return Math.Sign(comparison);
                    }
                }
            }
        }
    }
}
