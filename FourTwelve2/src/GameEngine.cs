/*
 * Runs one game: it creates the Game, applies field taps to a player's sheet, and tracks the game
 * state and the day of the last move. It also saves and restores all of this as text. NewGame must
 * run before any other call, because the other members use CurrentGame without a null check.
 * PlayStep tries an undo first and only then sets the field, updating the state after every change
 * that takes effect. SerializeGame puts an engine header before the Game's own text;
 * DeserializeFrom strips that header, or passes the whole text to the Game when there is none.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace FourTwelve2 {
    public sealed class GameEngine {
        private Game CurrentGame { get; set; }

        public GameState CurrentState { get; private set; }
        /// <summary>
        /// When true, PlayStep ignores taps that would undo a field.
        /// </summary>
        public bool IsUndoDisabled { get; set; }
        /// <summary>
        /// Holds a date only; it is refreshed by NewGame and by every step that takes effect.
        /// </summary>
        public DateTime LastStepDay { get; set; }

        public GameEngine() {
            LastStepDay = DateTime.Today;
        }

        public void NewGame() {
            NewGame(1, null);
        }
        public void NewGame(BoardComposition composition)
        {
            NewGame(1, composition);
        }

        public void NewGame(int countPlayer, BoardComposition composition) {
            CurrentGame = new Game(countPlayer, composition);
            CurrentState = GameState.NewGame;
            LastStepDay = DateTime.Today;
        }

        /// <summary>
        /// Returns the sheet's transition, or None when nothing changed.
        /// </summary>
        public GameTransition PlayStep(int playerIndex, int field) {
            PlayerSheet playerSheet = CurrentGame.Player(playerIndex).Sheet;

            bool isGameOverState = CurrentState == GameState.GameOver;
            if (IsUndoDisabled && playerSheet.IsUndo(field)) {
                return GameTransition.None;
            }
            // A tap is first tried as an undo; only when nothing was undone is it treated as
            // setting the field.
            GameTransition t = playerSheet.Undo(field);

            if (t == GameTransition.None) {
                // After game over, only undos are accepted.
                if (isGameOverState) {
                    return GameTransition.None;
                }
                t = playerSheet.SetField(field);
            }
            if (t == GameTransition.None) { return t; }

            // An undo after game over moves the state back to GameStarted once the sheet is no
            // longer complete.
            if (playerSheet.IsCompleted) {
                CurrentState = GameState.GameOver;
            } else {
                CurrentState = GameState.GameStarted;
            }
            LastStepDay = DateTime.Today;
            return t;
        }
        #region internal accessors
        internal BoardComposition GetBoardComposition(int playerIndex) {
            // Player throws for a bad index, so the null checks here guard only null entries and
            // null sheets.
            return CurrentGame.Player(playerIndex)?.BoardComposition;
        }
        internal ConnectedFieldsProxy GetConnectedFieldsProxy(int playerIndex) {
            ConnectedFieldsProxy result = null;
            var player = CurrentGame.Player(playerIndex);
            if (player?.Sheet is PlayerSheetConnected sheetCon) {
                result = sheetCon.GetConnectedFields(); 
            } else if (player?.Sheet is PlayerSheetZino sheetZino) {
                result = sheetZino.GetConnectedFields(); 
            }
            // Sheets of other types yield an empty proxy, so callers never get null.
            return result ?? new ConnectedFieldsProxy{};
        }
        internal PlayerScore GetScore(int playerIndex) {
            return CurrentGame.Player(playerIndex)?.Sheet?.Score;
        }

        internal bool IsMissedSet(int playerIndex, int field) {
            return CurrentGame.Player(playerIndex)?.Sheet?.IsMissedSet(field) ?? false;
        }

        internal IEnumerable<int> GetCrosses(int playerIndex, int fieldClass) {
            return CurrentGame.Player(playerIndex)?.Sheet?.GetCrosses(fieldClass) ?? new int[] { };
        }
        internal List<int> GetLastCrosses(int playerIndex) {
            var player = CurrentGame.Player(playerIndex);
            if (player?.Sheet == null) return new List<int>(0);
            return player.Sheet.GetLastCrosses();
        }

        internal int GetCrossCount(int playerIndex) {
            var player = CurrentGame.Player(playerIndex);
            if (player?.Sheet == null) return 0;
            return player.Sheet.GetCrossCount();
        }
        #endregion internal accessors

        internal string SerializeGame() {
            //sample: GE1|1|20190818|2;1;0,0,7,-,7,-,0,0,7,7,7,7,7,7,-,;
            //contents: ge version|state|Day of last step of the game|players|

            var sb = new StringBuilder();
            // For example, state GameStarted gives "GE1|1|" plus the day as yyyyMMdd and '|',
            // followed by the Game text.
            sb.Append("GE1|").Append((int)CurrentState).Append("|");
            sb.Append(LastStepDay.ToString("yyyyMMdd")).Append("|");
            sb.Append(CurrentGame.Serialize());
            return sb.ToString();
        }
        internal void DeserializeFrom(string gameState, GameModel defaultModel) {
            //sample: GE1|1|20190818|2;1;0,0,7,-,7,-,0,0,7,7,7,7,7,7,-,;
            // first  2 char "GE" - game engine tag
            // second 1 char `1` - game engin version
            // third  1 char `|` - seperator
            // fourth 1 char `1` - game state:  0=NewGame 1=GameStarted 2=GameOver
            // fifth  1 char `|` - seperator
            // sixth  08 char `20190818` - day of last step of game
            // seventh    1 char `|` - seperator              
            // eight...       `0,0,7,-,7,-,0,0,7,7,7,7,7,7,-,;`
            //contents: ge version|state|Day of last step of the game|players|
            if (gameState != null && gameState.StartsWith("GE1|", StringComparison.Ordinal)) {
                // Splitting into at most four parts keeps the whole player text in the last part.
                string[] gameParts = gameState.Split(new[] { '|' }, 4);
                // Part 0: identifier GE1
                // Part 1: game state
                // Part 2: day of last step
                // Part 3: game sheet version 2 of encoded 0,0,7,-,7,-,0,0,7,7,7,7,7,7,-,;

                int state;
                // A state that is not numeric or lies outside 0 to 2 keeps the current state.
                if (gameParts.Length > 1 && int.TryParse(gameParts[1], out state) && state >= 0 && state <= 2)
                    CurrentState = (GameState)state;
                if (gameParts.Length == 4) {
                    if (DateTime.TryParseExact(gameParts[2], "yyyyMMdd", null, System.Globalization.DateTimeStyles.None,
                        out var lastStepDay)) {
                        LastStepDay = lastStepDay;
                    }
                    gameState = gameParts[3];
                } else if (gameParts.Length == 3) {
                    gameState = gameParts[2];
                }
            }
            // Text without the GE1 header is handed over whole, so plain Game text starting with
            // "2;" or "1;" still loads. A header with only two parts stays as it is; Game does not
            // recognise it and changes nothing.
            CurrentGame.DeserializeFrom(gameState, defaultModel);
        }
    }
}
