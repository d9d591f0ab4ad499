/*
 * Keeps a running score for one sheet: crosses per row are counted, clamped and turned into
 * points, misses cost five each, and the total is recalculated after every change. Row classes 1
 * to 4 use slots 0 to 3, and the missed class 9 uses slot 4, in both RowScores and CrossCount.
 */
using System;

namespace FourTwelve2
{
    public sealed class PlayerScore
    {
        public int TotalScore
        {
            get; set;
        }
        public int[] RowScores
        {
            get; set;
        }
        public int MissedScore
        {
            get
            {
                return RowScores[4];
            }
        }
        private int[] CrossCount
        {
            get;
        }
        /// <summary>
        /// Read only when UpdateTotalScore runs, so a change to ExtraCrossCount shows in TotalScore
        /// only after the next AddCrossCount.
        /// </summary>
        public int ExtraScore
        {
            get
            {
                return GetPoints(ExtraCrossCount);
            }
        }
        public int ExtraCrossCount
        {
            get; set;
        }
        public PlayerScore()
        {
            RowScores = new int[5];
            CrossCount = new int[5];
        }
        /// <summary>
        /// Any other class changes no count but still recalculates the total.
        /// </summary>
        public void AddCrossCount(int fieldClass, int increment)
        {
            var index = fieldClass - 1;
            if (index >= 0 && index < 4)
            {
                var count = CrossCount[index] + increment;
                // The count is held within 0 to 12; five crosses give 15 points.
                CrossCount[index] = count = Math.Min(12, Math.Max(0, count));
                RowScores[index] = GetPoints(count);
            }
            else if (fieldClass == 9)
            {
                var count = CrossCount[4] + increment;
                CrossCount[4] = count = Math.Min(8, Math.Max(0, count));
                // The count is held within 0 to 8; three misses give -15.
                RowScores[4] = -5 * count;
            }
            UpdateTotalScore();
        }
        private void UpdateTotalScore()
        {
            var totalScore = 0;
            for (var i = 0; i <= 4; ++i)
                totalScore += RowScores[i];
            // Only the sum of rows and misses is floored at zero, and the extra score is added
            // afterwards: rows worth 3 and 1 with two misses give 3 + 1 - 10 = -6, which becomes 0
            // plus the extras.
            TotalScore = Math.Max(0, totalScore) + ExtraScore;
        }
        /// <summary>
        /// Triangular numbers n(n+1)/2 for 1 to 12, so the nth cross in a row adds n points; 0,
        /// negative and larger counts give 0.
        /// </summary>
        public static int GetPoints(int crossMarks)
        {
            switch (crossMarks)
            {
                case 1: return 1;
                case 2: return 3;
                case 3: return 6;
                case 4: return 10;
                case 5: return 15;
                case 6: return 21;
                case 7: return 28;
                case 8: return 36;
                case 9: return 45;
                case 10: return 55;
                case 11: return 66;
                case 12: return 78;
                default:
                    return 0;
            }
        }
    }
}
