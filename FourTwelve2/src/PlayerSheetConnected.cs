/*
 * Extends the sheet so that crossing a field also crosses its partner, as paired in a table chosen
 * by the composition's variant, and taking back a plain cross takes the partner back too. A
 * partner is inserted before the first larger cross of its own row, which keeps each row ascending
 * in list order as SetField and Undo expect. Partners added this way are recorded in _autoFields
 * and left out when saving, because replaying the cross that caused them adds them again. Scoring
 * here calls Score.AddCrossCount directly rather than going through the score hooks.
 */
using System;
using System.Collections.Generic;

namespace FourTwelve2
{
    public class PlayerSheetConnected : PlayerSheet
    {
        /// <summary>
        /// Flat list of pairs in which entries 0 and 1 belong together, then 2 and 3, and so on;
        /// when it is null, no field has a partner.
        /// </summary>
        private readonly int[] _connectedFields;
        /// <summary>
        /// Partners that were crossed automatically, which Serialize therefore does not write.
        /// </summary>
        private readonly HashSet<int> _autoFields;
        /// <summary>
        /// Only handed out by GetConnectedFields; the sheet's own lookups use _connectedFields.
        /// </summary>
        private ConnectedFieldsProxy _proxyConnectedFields;
        public PlayerSheetConnected(BoardComposition composition)
            : base(composition)
        {
            var variant = composition.Variant;
            _connectedFields = ConnectedFields.GetConnectedFieldsBy(variant);
            _proxyConnectedFields = new ConnectedFieldsProxy
            {
                CurrentComposition = composition,
            };
            _autoFields = new HashSet<int>();
        }
        internal override GameTransition SetField(int field)
        {
            if (ClosedCount == RowsToGameOver ||
                MissedCount == MissesToGameOver)
            {
                // GameOver!
                return GameTransition.None;
            }
            var fieldClass = field / 100;
            var crossMarks = Crosses.Count;
            var markCount = 0;
            var lastOne = 0;
            int index, mark, clazz;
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
                // Returns -1 when field has no partner, so the positive test below holds for every
                // real partner code.
                var fieldMark = GetConnectedField(field);
                if (fieldMark > 0)
                {
                    // With row 2 holding 203 and 207, a partner 205 goes in before 207, which
                    // keeps the row ascending.
                    var newIndex = Crosses.FindIndex(f => f > fieldMark && f / 100 == fieldMark / 100);
                    if (newIndex == -1)
                        Crosses.Add(fieldMark);
                    else
                        Crosses.Insert(newIndex, fieldMark);
                    // Counted for the partner's own row, which may differ from the clicked row.
                    _autoFields.Add(fieldMark);
                    Score.AddCrossCount(fieldMark / 100, 1);
                }
                // ignore existing crosses on the left
                fieldNumber = field % 100;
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
                    Crosses.Add(fieldClass * 100 + 11);
                    // Counts 10 and 11 at once, the same as two single crosses.
                    Score.AddCrossCount(fieldClass, 2);
                    IsCompleted =
                        IsCompleted |
                        ++ClosedCount == RowsToGameOver;
                    return GameTransition.ExtraCross;
                }
                Crosses.Add(field);
                if (fieldNumber < 10 ||  fieldNumber == 11 && lastOne == 10)
                {
                    // add only crosses or the following field of closed row
                    Score.AddCrossCount(fieldClass, 1);
                }
                if (fieldNumber == 11)
                {
                    // all fields checked, mark column completed
                    IsCompleted =
                        IsCompleted |
                        ++ClosedCount == RowsToGameOver;
                    return GameTransition.ClosedRow;
                }
                // A field with a partner reports SetConnectedCross instead of SetCross.
                if(fieldMark >= 0)
                    return GameTransition.SetConnectedCross;
                return GameTransition.SetCross;
            }
            // Failure column clicked
            Crosses.Add(field);
            Score.AddCrossCount(fieldClass, 1);
            IsCompleted =
                IsCompleted |
                ++MissedCount == MissesToGameOver;
            return GameTransition.SetMissed;
        }
        /// <summary>
        /// Uses the same search and refusal rules as the base: only the rightmost cross of a row,
        /// or 10 and 11 together, or any miss.
        /// </summary>
        internal override GameTransition Undo(int field)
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
            // Stays -1 unless a plain cross with a partner is undone, and that choice picks the
            // transition at the end.
            int fieldMark = -1;
            if (fieldValue == 11)  // Letztes cross im Wertefeld klicken.
            {
                if (Crosses.Remove(field - 1))
                {
                    Score.AddCrossCount(fieldClass, -1);
                    Score.AddCrossCount(fieldClass, -1);
                }
                --ClosedCount;
            }
            else if (fieldValue == 10)
            {
                if (Crosses.Remove(field + 1))
                {
                    Score.AddCrossCount(fieldClass, -1);
                }
                Score.AddCrossCount(fieldClass, -1);
                --ClosedCount;
            }
            else
            {
                // Only plain crosses take their partner back. The partner's count drops only if
                // the partner was still present. Neither field stays automatic, so a field taken
                // back and crossed again later is saved.
                fieldMark = GetConnectedField(field);
                if (fieldMark != -1)
                {
                    if (Crosses.Remove(fieldMark))
                        Score.AddCrossCount(fieldMark / 100, -1);
                    _autoFields.Remove(fieldMark);
                    _autoFields.Remove(field);
                }
                Score.AddCrossCount(fieldClass, -1);
            }
            IsCompleted = false;
            if (fieldClass == 9)
            {
                --MissedCount;
                return GameTransition.UndoMissed;
            }
            if (fieldMark >= 0)
            {
                return GameTransition.UndoConnectecCross;
            }
            return GameTransition.UndoCross;
        }
        /// <summary>
        /// Leaves out the automatic partners, so a saved sheet holds only the crosses that were set
        /// directly; replay restores the rest.
        /// </summary>
        internal override void Serialize(System.Text.StringBuilder sb)
        {
            foreach (var markField in Crosses)
            {
                if (_autoFields.Contains(markField))
                {
                    // Skip this mark field
                }
                else
                {
                    sb.Append(markField.ToString()).Append(",");
                }
            }
        }
        /// <summary>
        /// Clears the automatic set first, because the base replay calls this class's SetField,
        /// which fills the set again.
        /// </summary>
        internal override void DeserializeFrom(string crossesSerialized)
        {
            _autoFields.Clear();
            base.DeserializeFrom(crossesSerialized);
        }
        /// <summary>
        /// Finds field in the table and returns the other half of its pair: a match at index 4
        /// returns the entry at index 5, and a match at index 5 returns index 4. Gives -1 when
        /// there is no table or no match.
        /// </summary>
        private int GetConnectedField(int field)
        {
            if (_connectedFields == null)
                return -1;
            for (var i = 0; i < _connectedFields.Length; ++i)
            {
                if (_connectedFields[i] == field)
                {
                    // Return the connected field
                    return _connectedFields[i + ((i % 2) == 0 ? 1 : -1)];
                }
            }
            return -1;
        }
        public ConnectedFieldsProxy GetConnectedFields()
        {
            return _proxyConnectedFields;
        }
    }

}
