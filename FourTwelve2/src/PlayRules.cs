using System.Globalization;

namespace FourTwelve2
{
    /// <summary>
    /// The board rules: closed rows that end the game (1 to 4, default 2), crosses a row needs
    /// before it can be closed (3 to 6, default 5) and misses that end the game (1 to 8, default 4).
    /// </summary>
    public sealed class PlayRules
    {
        private const int DefaultRows = 2;
        private const int DefaultCrosses = 5;
        private const int DefaultMisses = 4;

        public int RowsToGameOver { get; set; } = DefaultRows;

        public int MinCrossesBeforeCloseRow { get; set; } = DefaultCrosses;

        public int MissesToGameOver { get; set; } = DefaultMisses;

        public PlayRules Copy()
        {
            return (PlayRules)MemberwiseClone();
        }

        public bool HasDefaultValues()
        {
            return RowsToGameOver == DefaultRows
                && MinCrossesBeforeCloseRow == DefaultCrosses
                && MissesToGameOver == DefaultMisses;
        }

        /// <summary>The symbols of the board rules dialog: 2 closed rows, 5 crosses and 4 misses
        /// give "😎2 5•X 😞4".</summary>
        public string ToGameLabel()
        {
            return $"😎{RowsToGameOver} {MinCrossesBeforeCloseRow}•X 😞{MissesToGameOver}";
        }

        /// <summary>Rows, crosses and misses separated by commas, as the tail of a version 3
        /// BoardComposition string.</summary>
        public string ToSerializedString()
        {
            var ci = CultureInfo.InvariantCulture;
            return RowsToGameOver.ToString(ci)
                + "," + MinCrossesBeforeCloseRow.ToString(ci)
                + "," + MissesToGameOver.ToString(ci);
        }

        /// <summary>A value that is missing, not a number or out of its range keeps the
        /// default.</summary>
        public void DeserializeFrom(string serialized)
        {
            string[] split = serialized.Split(',');
            RowsToGameOver = Parse(split, 0, 1, 4, DefaultRows);
            MinCrossesBeforeCloseRow = Parse(split, 1, 3, 6, DefaultCrosses);
            MissesToGameOver = Parse(split, 2, 1, 8, DefaultMisses);
        }

        private static int Parse(string[] split, int index, int min, int max, int fallback)
        {
            if (index < split.Length
                && int.TryParse(split[index], NumberStyles.Integer, CultureInfo.InvariantCulture, out int value)
                && value >= min && value <= max)
            {
                return value;
            }
            return fallback;
        }
    }
}
