/*
 * Holds twelve fixed orders of the numbers 2 to 12, each listing every number exactly once, and
 * hands one out by NumberModel. The static constructor links each model to its table a single
 * time, so GetNumbers is only a lookup and never builds or copies anything.
 */
using System.Collections.Generic;

namespace FourTwelve2
{
    public static class NumberFactory
    {
        /// <summary>
        /// Filled once in the static constructor and not changed afterwards.
        /// </summary>
        private static readonly Dictionary<NumberModel, int[]> _numbers;
        #region numbers
        // Built-in numbers with a default order.
        private static readonly int[] numbers = new[] { 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
        // In descending order:
        private static readonly int[] numbersDescending = new[] { 12, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 };
        // Alternative orders:
        private static readonly int[] numbersAlt1 = new[] { 10, 6, 2, 8, 3, 4, 12, 5, 9, 7, 11 };
        private static readonly int[] numbersAlt2 = new[] { 9, 12, 4, 6, 7, 2, 5, 8, 11, 3, 10 };
        private static readonly int[] numbersAlt3 = new[] { 8, 2, 10, 12, 6, 9, 7, 4, 5, 11, 3 };
        private static readonly int[] numbersAlt4 = new[] { 5, 7, 11, 9, 12, 3, 8, 10, 2, 6, 4 };
        private static readonly int[] numbersAlt5 = new[] { 3, 2, 4, 5, 6, 7, 8, 9, 10, 12, 11 };
        private static readonly int[] numbersAlt6 = new[] { 11, 12, 10, 9, 8, 7, 6, 5, 4, 2, 3 };
        private static readonly int[] numbersAlt7 = new[] { 3, 2, 5, 4, 8, 7, 6, 10, 9, 12, 11 };
        private static readonly int[] numbersAlt8 = new[] { 11, 12, 9, 10, 6, 7, 8, 4, 5, 2, 3 };
        private static readonly int[] numbersAlt9 = new[] { 2, 11, 4, 9, 6, 7, 8, 5, 10, 3, 12 };
        private static readonly int[] numbersAlt10 = new[] { 12, 3, 10, 5, 8, 7, 6, 9, 4, 11, 2 };
        #endregion
        /// <summary>
        /// Maps each of the twelve models, Ascending, Descending and Alt1 to Alt10, to its own
        /// table.
        /// </summary>
        static NumberFactory()
        {
            _numbers = new Dictionary<NumberModel, int[]>
            {
                [NumberModel.Ascending] = numbers,
                [NumberModel.Descending] = numbersDescending,
                [NumberModel.Alt1] = numbersAlt1,
                [NumberModel.Alt2] = numbersAlt2,
                [NumberModel.Alt3] = numbersAlt3,
                [NumberModel.Alt4] = numbersAlt4,
                [NumberModel.Alt5] = numbersAlt5,
                [NumberModel.Alt6] = numbersAlt6,
                [NumberModel.Alt7] = numbersAlt7,
                [NumberModel.Alt8] = numbersAlt8,
                [NumberModel.Alt9] = numbersAlt9,
                [NumberModel.Alt10] = numbersAlt10
            };
        }
        /// <summary>
        /// Returns the stored table itself behind a read-only interface, so every caller shares the
        /// same instance; a model without an entry makes the indexer throw KeyNotFoundException.
        /// </summary>
        public static IReadOnlyList<int> GetNumbers(NumberModel model)
        {
            return _numbers[model];
        }
    }
}
