/*
 * Ties one player's index to a board composition and to the sheet that records that player's
 * crosses, choosing the kind of sheet from the composition's extension. A saved player is the
 * composition text, a slash and the sheet's cross list. DeserializeFromV2 splits it back at the
 * first slash and restores the composition before building the sheet, because the sheet rules are
 * taken from the composition.
 */
using System;
using System.Text;

namespace FourTwelve2
{
    public sealed class Player
    {
        public PlayerSheet Sheet
        {
            get; private set;
        }
        public int PlayerIndex
        {
            get;
        }
        public BoardComposition BoardComposition
        {
            get;
        }
        public Player(int playerIndex, BoardComposition composition)
        {
            PlayerIndex = playerIndex;
            // A null composition falls back to a default one, so BoardComposition is set after
            // construction.
            BoardComposition = composition ?? new BoardComposition();
            Sheet = CreateSheetFrom(BoardComposition);
        }
        private Player(int playerIndex, string[] splitted, int version)
        {
            PlayerIndex = playerIndex;
            BoardComposition = new BoardComposition();
            // With no parts the default composition stays; with no second part the sheet stays
            // empty.
            if (splitted.Length > 0)
            {
                var first = splitted[0];
                BoardComposition.DeserializeFrom(first);
            }
            Sheet = CreateSheetFrom(BoardComposition);
            if (splitted.Length > 1)
                Sheet.DeserializeFrom(splitted[1]);
        }
        /// <summary>
        /// Con2 gets the connected-fields sheet, Zino the extra-fields sheet, and any other
        /// extension the plain sheet.
        /// </summary>
        private PlayerSheet CreateSheetFrom(BoardComposition composition)
        {
            if(composition != null)
            {
                if (composition.Extension == GameExtension.Con2)
                    return new PlayerSheetConnected(composition);
                if (composition.Extension == GameExtension.Zino)
                    return new PlayerSheetZino(composition);
            }
            return new PlayerSheet(composition);
        }
        /// <summary>
        /// Replays an older save, which held only the cross list, into the existing sheet.
        /// </summary>
        internal void DeserializeFromV1(string crossesSerialized)
        {
            Sheet.DeserializeFrom(crossesSerialized);
        }
        internal static Player DeserializeFromV2(int playerIndex, string serialized)
        {
            // Splitting into at most two parts keeps any further slash inside the cross list.
            var splitted = serialized.Split('/', 2);
            return new Player(playerIndex, splitted, 2);
        }
        internal void Serialize(StringBuilder sb)
        {
            BoardComposition.Serialize(sb);
            sb.Append('/');
            Sheet.Serialize(sb);
        }
    }
}
