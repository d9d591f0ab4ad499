/*
 * Records one player's crosses in the order they were made, as codes class * 100 + number: rows 1
 * to 4 with numbers 0 to 11, and misses 900 to 908. It keeps the score, the closed rows, the
 * misses and the game-over flag in step with that list. SetField adds crosses and Undo removes
 * them, and in this class both score through ScoreAddCross and ScoreRemoveCross, which subclasses
 * can override. A saved sheet is just the list; DeserializeFrom replays it through SetField, so
 * counts and score are rebuilt rather than stored. Game limits come from the PlayRules of the
 * composition given at construction.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace FourTwelve2
{
    public class PlayerSheet
    {
        private PlayRules _playRules;
        private const int FieldsPerRow = 12;
        private const int MaxMisses = 8;
        public PlayerScore Score
        {
            get; private set;
        }
        public int MissedCount
        {
            get;
            protected set;
        }
        public int ClosedCount
        {
            get;
            protected set;
        }
        public List<int> Crosses
        {
            get; private set;
        }
        public bool IsCompleted
        {
            get;
            protected set;
        }
        protected int RowsToGameOver
        {
            get
            {
                return _playRules.RowsToGameOver;
            }
        }
        protected int MissesToGameOver
        {
            get
            {
                return _playRules.MissesToGameOver;
            }
        }
        protected int MinCrossesBeforeCloseRow
        {
            get
            {
                return _playRules.MinCrossesBeforeCloseRow;
            }
        }
        public PlayerSheet(BoardComposition composition)
        {
            _playRules = composition.PlayRules;
            // Capacity covers twelve fields for each row plus eight misses.
            Crosses = new List<int>(FieldsPerRow * Game.RowCount + MaxMisses);
            Score = new PlayerScore();
        }
        /// <summary>
        /// True exactly when field is already in the list; the class test only skips other rows.
        /// </summary>
        internal bool IsUndo(int field)
        {
            var fieldClass = field / 100;
            for (var i = Crosses.Count - 1; i >= 0; --i)
            {
                var cross = Crosses[i];
                var cls = cross / 100;
                if (cls == fieldClass)
                {
                    if (cross == field)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Takes back a cross: in a row only the rightmost cross may go, or 10 and 11 together,
        /// while misses can be taken back in any order.
        /// </summary>
        internal virtual GameTransition Undo(int field)
        {
            var fieldClass = field / 100;
            var fieldValue = field % 100;
            var clickedExtraField = false;
            var index = Crosses.Count - 1;
            for (; index >= 0; --index)
            {
                var cross = Crosses[index];
                var cls = cross / 100;
                if (cls == fieldClass)
                {
                    // A cross to the right of field in the same row means this is not the last
                    // one: with 102 and 105 crossed, undoing 102 sees 105 and is refused.
                    if (field < cross)
                        clickedExtraField = true;
                    if (field == cross)
                    {
                        break;
                    }
                }
            }
            if (index == -1)
            {
                return GameTransition.None;
            }
            // Der Extra-Wert coles und das letzte Feld ist entw. der Wert 11 oder kein Feldwert.
            if (clickedExtraField && fieldClass != 9 && fieldValue < 10)
            {
                return GameTransition.None;
            }
            Crosses.RemoveAt(index);
            // Removing 11 also removes 10 when it is present, taking both scores off; a lone 11
            // changes no score. Either way the row counts as open again.
            if (fieldValue == 11)  // Letztes cross im Wertefeld klicken.
            {
                if (Crosses.Remove(field - 1))
                {
                    ScoreRemoveCross(field - 1);
                    ScoreRemoveCross(field);
                }
                --ClosedCount;
            }
            else if (fieldValue == 10)
            {
                // Removing 10 also removes its 11, and the row counts as open again.
                if (Crosses.Remove(field + 1))
                {
                    ScoreRemoveCross(field + 1);
                }
                ScoreRemoveCross(field);
                --ClosedCount;
            }
            else
            {
                ScoreRemoveCross(field);
            }
            // Any successful undo leaves the game open again.
            IsCompleted = false;
            if (fieldClass == 9)
            {
                --MissedCount;
                return GameTransition.UndoMissed;
            }
            return GameTransition.UndoCross;
        }
        /// <summary>
        /// Accepts a cross only while the game runs and, in a row, only to the right of that row's
        /// last cross; returns the kind of change made, or None when nothing changed.
        /// </summary>
        internal virtual GameTransition SetField(int field)
        {
            if (ClosedCount == RowsToGameOver || MissedCount == MissesToGameOver)
            {
                return GameTransition.None; // Finish!
            }
            var fieldClass = field / 100;
            var crossMarks = Crosses.Count;
            var markCount = 0;
            var lastOne = 0;
            int index, mark, clazz;
            // Counts this row's crosses and finds its last one; list order keeps each row
            // ascending, so the last one found is the rightmost.
            for (index = 0; index < crossMarks; ++index)
            {
                mark = Crosses[index];
                clazz = mark / 100;
                if (clazz == fieldClass)
                {
                    ++markCount;
                    lastOne = mark;
                }
            }
            int fieldNumber;
            if (fieldClass != 9)
            {
                if (field <= lastOne)
                {
                    return GameTransition.None; // angeklickt, aber nicht akzeptiert
                }
                // ignore existing crosses on the left
                fieldNumber = field % 100;
                // Field 10 closes the row: it needs MinCrossesBeforeCloseRow earlier crosses in
                // the row, and 11 is added and scored together with it.
                if (fieldNumber == 10)
                {
                    // Extra-Cross
                    if (markCount < MinCrossesBeforeCloseRow)
                    {
                        // not enough crosses set in this row
                        return GameTransition.None;
                    }
                    // cross in value field, mark column completed
                    Crosses.Add(field);
                    Crosses.Add((fieldClass * 100) + 11);
                    ScoreAddCross(field);
                    ScoreAddCross((fieldClass * 100) + 11);
                    // The non-short-circuit | makes the counter rise even when the game is already
                    // flagged complete.
                    IsCompleted =
                        IsCompleted |
                        ++ClosedCount == RowsToGameOver;
                    return GameTransition.ExtraCross;
                }
                Crosses.Add(field);
                if (fieldNumber < 10 || fieldNumber == 11 && lastOne == 10)
                {
                    // add only crosses or the following field of closed row
                    ScoreAddCross(field);
                }
                // Crossing 11 directly also closes the row.
                if (fieldNumber == 11)
                {
                    // all fields checked, mark column completed
                    IsCompleted =
                        IsCompleted |
                        ++ClosedCount == RowsToGameOver;
                    return GameTransition.ClosedRow;
                }
                return GameTransition.SetCross;
            }
            // Failure column clicked
            Crosses.Add(field);
            ScoreAddCross(field);
            // Misses need no order: every accepted miss counts, and reaching MissesToGameOver ends
            // the game.
            IsCompleted =
                IsCompleted |
                ++MissedCount == MissesToGameOver;
            return GameTransition.SetMissed;
        }
        /// <summary>
        /// Hook for subclasses; the base adds one cross to the count of the field's class.
        /// </summary>
        protected virtual void ScoreAddCross(int field)
        {
            var fieldClass = field / 100;
            Score.AddCrossCount(fieldClass, 1);
        }
        protected virtual void ScoreRemoveCross(int field)
        {
            var fieldClass = field / 100;
            Score.AddCrossCount(fieldClass, -1);
        }
        /// <summary>
        /// Only missed-class codes can answer true.
        /// </summary>
        internal bool IsMissedSet(int field)
        {
            if (field / 100 != 9)
                return false;
            return Crosses.IndexOf(field) >= 0;
        }
        /// <summary>
        /// Lazily yields the row's crosses in list order, reading Crosses only as the caller
        /// enumerates.
        /// </summary>
        internal IEnumerable<int> GetCrosses(int fieldClass)
        {
            var maxIndex = Crosses.Count;
            for (var index = 0; index < maxIndex; ++index)
            {
                var field = Crosses[index];
                if (field / 100 == fieldClass)
                {
                    yield return field;
                }
            }
            yield break;
        }
        /// <summary>
        /// Newest first: after 310 is crossed, which adds 311, the result is 311 and then 310.
        /// </summary>
        internal List<int> GetLastCrosses()
        {
            var lastCrosses = new List<int>(2);
            var count = Crosses.Count;
            if (count > 0)
            {
                lastCrosses.Add(Crosses[count - 1]);
            }
            if (count > 1)
            {
                lastCrosses.Add(Crosses[count - 2]);
            }
            return lastCrosses;
        }
        /// <summary>
        /// Each code is followed by a comma, so the text ends in a comma; when it is read back, the
        /// empty last piece fails to parse and simply ends the replay.
        /// </summary>
        internal virtual void Serialize(StringBuilder sb)
        {
            foreach (var markField in Crosses)
            {
                sb.Append(markField.ToString()).Append(",");
            }
        }
        /// <summary>
        /// Starts from an empty sheet and a fresh score, then feeds each saved code to the virtual
        /// SetField, so a subclass's rules rebuild the counts, score and completion.
        /// </summary>
        internal virtual void DeserializeFrom(string crossesSerialized)
        {
            Crosses.Clear();
            Score = new PlayerScore();
            MissedCount = 0;
            ClosedCount = 0; IsCompleted = false;
            if (string.IsNullOrEmpty(crossesSerialized))
            {
                return;
            }
            var markFields = crossesSerialized.Split(',');
            var maxIndex = MaxMisses + FieldsPerRow * Game.RowCount;
            var knownFieldValues = new HashSet<int>();
            // Replay stops at the first entry that fails to parse, is out of range, repeats or is
            // refused, and earlier entries stay. An entry that the replay has already crossed
            // itself (11 after 10) is passed over. At most 56 entries are read.
            for (var i = 0; i < markFields.Length && i < maxIndex; ++i)
            {
                if (int.TryParse(markFields[i], out var field) &&
                    IsValidField(field) &&
                    knownFieldValues.Add(field) && // Feldwert bisher unbekannt
                    (Crosses.Contains(field) || SetField(field) != GameTransition.None))
                    { }
                else
                    break;
            }
        }
        /// <summary>
        /// Accepts 100 to 908: classes 1 to 4 with numbers 0 to 11, and misses 900 to 908. Classes
        /// 5 to 8 and row numbers 12 to 99 fail.
        /// </summary>
        private bool IsValidField(int field)
        {
            if (field < 100 || field > 900 + MaxMisses)
            {
                return false;
            }
            var fieldClass = field / 100;
            if (fieldClass >= 1 && fieldClass < 5)
            {
                var fieldNumber = field % 100;
                return fieldNumber >= 0 && fieldNumber < FieldsPerRow;
            }
            return fieldClass == 9 && field >= 900 && field <= 900 + MaxMisses;
        }
        internal int GetCrossCount()
        {
            return Crosses.Count;
        }
    }
}
