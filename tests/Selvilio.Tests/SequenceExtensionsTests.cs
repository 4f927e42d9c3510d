/*
 * These tests check CompareSequence, which compares string sequences item by item using ordinal
 * comparison.
 */
using Selvilio.Utility;
using Xunit;

namespace Selvilio.Tests
{
    public class SequenceExtensionsTests
    {
        /// <summary>
        /// Ordinally "c" sorts after "C", so "com1" against "COM1" gives 1. A sequence that is a
        /// proper prefix of the other gives -1, or 1 when the sides are swapped.
        /// </summary>
        [Theory]
        [InlineData(new[] {"COM1", "COM3"}, new[] {"COM1", "COM3"}, 0)]
        [InlineData(new[] {"com1"}, new[] {"COM1"}, 1)]
        [InlineData(new[] {"COM1"}, new[] {"COM1", "COM3"}, -1)]
        [InlineData(new[] {"COM1", "COM3"}, new[] {"COM1"}, 1)]
        public void CompareSequence_ComparesItemByItemOrdinally(string[] first, string[] second, int expected)
        {
            Assert.Equal(expected, first.CompareSequence(second));
        }
    }
}
