/*
 * Adds extra fields to the plain sheet, where a field that the connected-fields proxy maps to
 * itself counts as extra. Crossing or taking back such a field moves ExtraCrossCount, held between
 * 0 and 11, before the base scoring runs, so the total that is then recalculated already includes
 * the new extra score. SetField and Undo report the connected transitions for these fields.
 */
using System;

namespace FourTwelve2
{
    public class PlayerSheetZino : PlayerSheet
    {
        private ConnectedFieldsProxy _proxyConnectedFields;
        public PlayerSheetZino(BoardComposition composition)
            : base(composition)
        {
            _proxyConnectedFields = new ConnectedFieldsProxy
            {
                CurrentComposition = composition,
            };
        }
        public ConnectedFieldsProxy GetConnectedFields()
        {
            return _proxyConnectedFields;
        }
        /// <summary>
        /// Raised before the base call because only AddCrossCount recalculates TotalScore.
        /// </summary>
        protected override void ScoreAddCross(int field)
        {
            if (IsExtraField(field))
            {
                Score.ExtraCrossCount = Math.Min(11, Score.ExtraCrossCount + 1);
            }
            base.ScoreAddCross(field);
        }
        protected override void ScoreRemoveCross(int field)
        {
            if (IsExtraField(field))
            {
                Score.ExtraCrossCount = Math.Max(0, Score.ExtraCrossCount - 1);
            }
            base.ScoreRemoveCross(field);
        }
        /// <summary>
        /// Field codes of 0 or below never count as extra.
        /// </summary>
        private bool IsExtraField(int field)
        {
            return field > 0 && _proxyConnectedFields.GetConnectedField(field) == field;
        }
        internal override GameTransition SetField(int field)
        {
            var transition = base.SetField(field);
            if (transition == GameTransition.SetCross && IsExtraField(field))
            {
                transition = GameTransition.SetConnectedCross;
            }
            return transition;
        }
        internal override GameTransition Undo(int field)
        {
            var transition = base.Undo(field);
            if (transition == GameTransition.UndoCross && IsExtraField(field))
            {
                transition = GameTransition.UndoConnectecCross;
            }
            return transition;
        }
    }
}
