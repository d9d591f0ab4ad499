/*
 * Holds the players of one game and converts them to and from text separated by semicolons.
 * Serialize writes the version tag 2, the player count and each player's own encoding.
 * DeserializeFrom reads either that format or the older version 1, choosing by the first two
 * characters. The Players list is replaced only once the header parses and the count is valid; on
 * a bad header the current players stay.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace FourTwelve2 {
    public sealed class Game {
        //------------------------------------------------ public:
        public const int RowCount = 4;

        /// <summary>
        /// Defaults to one player and passes a null composition.
        /// </summary>
        public Game() : this(1, null) {
        }
        /// <summary>
        /// Initializes a new instance of the Game class
        /// </summary>
        /// <param name="playerCount"></param>
        public Game(int playerCount, BoardComposition composition) {
            if (playerCount < 1) {
                throw new ArgumentOutOfRangeException("playerCount");
            }

            Players = new List<Player>(playerCount);
            for (int i = 0; i < playerCount; i++) {
                // Each player gets its index and the same composition argument.
                Players.Add(new Player(i, composition));
            }
        }

        /// <summary>
        /// Gets or sets players list
        /// </summary>
        public List<Player> Players { get; set; }

        /// <summary>
        /// Throws for an index outside the list instead of returning null.
        /// </summary>
        public Player Player(int playerIndex) {
            if (playerIndex < 0 || playerIndex >= Players.Count) {
                throw new ArgumentOutOfRangeException("playerIndex");
            }

            return Players[playerIndex];
        }

        public string Serialize() {
            //Sample: 2;1;0,12,-,-,-,-,-,0,0,-7,0,0,0,-;7,0,0,-,-,-,-,X,0,0,-,0,-,X;
            var sb = new StringBuilder();
            // For example, two players give "2;2;" followed by each player's text with a ';' after
            // each, so the output always ends with ';'.
            sb.Append("2;").Append(Players.Count.ToString(CultureInfo.InvariantCulture)).Append(";");
            foreach (var pl in Players) {
                SerializePlayer(sb, pl).Append(";");
            }
            return sb.ToString();
        }

        private static StringBuilder SerializePlayer(StringBuilder sb, Player player) {
            player.Serialize(sb);
            return sb;
        }
        internal void DeserializeFrom(string gameState, GameModel defaultModel) {
            // Null or one-character input leaves the game unchanged.
            if (gameState == null || gameState.Length < 2) return; //cancel
            string sub = gameState.Substring(0, 2);
            switch (sub) {
                case "2;":
                    DeserializeFromV2(gameState);
                    return;
                case "1;":
                    DeserializeFromV1(gameState, defaultModel);
                    return;
                default:
                    return; //cancel
            }
        }
        /// <summary>
        /// Version 1 was: Sample: 1;1;0;8;0;0;-;0;0;0;-;0;-;X
        /// Version 2 is: Sample: 2;1;0,12,-,-,-,-,-,0,0,-7,0,0,0,-;7,0,0,-,-,-,-,X,0,0,-,0,-,X;
        /// </summary>
        /// <param name="gameState"></param>
        private void DeserializeFromV2(string gameState) {
            string[] parts = gameState.Split(';');
            // The trailing ';' written by Serialize yields an empty last part, e.g. "2;1;abc;"
            // splits into 2, 1, abc and an empty string.
            if (parts.Length < 3) return; //cancel
            if (parts[0] != "2") return; //wrong version

            int playerCount;
            // Only one or two players are accepted; any other count leaves the current players
            // untouched.
            if (!int.TryParse(parts[1], out playerCount) || playerCount < 1 || playerCount > 2) return; //cancel (corrupt)
            Players = new List<Player>(playerCount);
            for (int p = 0; p < playerCount; p++) {
                int d = p + 2;
                // A missing player part is skipped, so Players can end up shorter than the stated
                // count.
                if (d < parts.Length) {
                    Player pl = FourTwelve2.Player.DeserializeFromV2(p, parts[d]);
                    Players.Add(pl);
                }
            }
        }

        /// <summary>
        /// Version 1 was: Sample: 1;1;0;8;0;0;-;0;0;0;-;0;-;X
        /// Version 2 is: Sample: 2;1;0,12,-,-,-,-,-,0,0,-7,0,0,0,-;7,0,0,-,-,-,-,X,0,0,-,0,-,X;
        /// </summary>
        /// <param name="gameState"></param>
        private void DeserializeFromV1(string gameState, GameModel defaultModel) {
            string[] parts = gameState.Split(';');
            if (parts.Length < 3) return; //cancel
            if (parts[0] != "1") return; //wrong version

            int playerCount;
            if (!int.TryParse(parts[1], out playerCount) || playerCount < 1 || playerCount > 2) return; //cancel (corrupt)
            // The version 1 text carries no board model, so each player is built with defaultModel
            // before its fields are read.
            Players = new List<Player>(playerCount);
            for (int p = 0; p < playerCount; p++) {
                Players.Add(new Player(p, new BoardComposition { Model = defaultModel }));
            }

            for (int i = 2; i < parts.Length; i++) {
                var n = i - 2;
                // Parts beyond the player count, such as the empty one after a trailing ';', are
                // ignored.
                if (n >= Players.Count) break;
                Players[n].DeserializeFromV1(parts[i]);
            }
        }
    }

}
