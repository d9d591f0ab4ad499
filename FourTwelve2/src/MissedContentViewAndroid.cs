/*
 * Shows the missed-throw controls for player 0 as two framed labels in a right-aligned row: a face
 * that records the next miss, and a counter that shows how many misses are set and takes back the
 * last one. Both taps go to the one shared command, each with a code 900 + n in the missed class,
 * where n is the slot to set or clear; the view itself only reads the engine. ResetButtons puts
 * the codes back to the empty state, RestoreButtons rebuilds them from the engine, and
 * SetMissedField moves them by one slot as the game reports a change. _missedFlags keeps the same
 * slot from being counted twice.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace FourTwelve2
{
    public sealed class MissedContentViewAndroid : ContentView
    {
        /// <summary>
        /// Read only in RestoreButtons and SetMissedField, and each time for board composition and
        /// sheet 0.
        /// </summary>
        private GameEngine _engine;
        /// <summary>
        /// Index 0 is the face label; index 1 is the counter label, whose text is the number of
        /// misses set.
        /// </summary>
        private Label[] _btns;
        /// <summary>
        /// Frames around the two labels, using the same indexes as _btns; RenewAppearance recolours
        /// them.
        /// </summary>
        private Frame[] _frames;
        /// <summary>
        /// One flag per missed slot 0 to 7, mirroring which of fields 900 to 907 are crossed;
        /// RestoreButtons writes MissesToGameOver of them, so that rule must stay at 8 or below.
        /// </summary>
        private bool[] _missedFlags;
        private ICommand _command;
        /// <summary>
        /// Index 0 carries the code of the next miss to set, and index 1 the code of the last miss
        /// to take back; each tap sends its CommandParameter to _command.
        /// </summary>
        private TapGestureRecognizer[] _tapGestures;

        #region Colors
        private FBColors FbColors
        {
            get;
        }

        #endregion
        #region FontSizes
        private FontSizes FontSizes { get; }

        #endregion

        private List<Label> _lblsForeground = new();
        private List<Frame> _framesForBackground = new();
        private List<Frame> _framesForBorder = new();
        /// <summary>
        /// Builds the layout at once, so the arrays used by every other method exist as soon as the
        /// view does; the tap codes start at the empty state of 900 and 899 without consulting the
        /// engine.
        /// </summary>
        public MissedContentViewAndroid(
            GameEngine engine,
            FBColors fbColors,
            FontSizes fontSizes,
            ICommand command)
        {
            _engine = engine;
            FbColors = fbColors;
            FontSizes = fontSizes;
            _command = command;
            Content = CreateContent();
        }
        private View CreateContent()
        {
            _btns = new Label[2];
            _frames = new Frame[2];
            _tapGestures = new TapGestureRecognizer[2];
            _missedFlags = new bool[8];
            var textSizeBtns = FontSizes.ButtonLarge;
            var textSizeFails = FontSizes.ButtonMicro;
            var sl = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 2, 0, 2),
                HeightRequest = 32
            };
            var lblFailure = new Label
            {
                Text = "😞",
                TextColor = FbColors.Foreground,
                FontFamily = Globals.DefaultFont,
                FontSize = textSizeBtns,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = FbColors.Background,
                WidthRequest = 50,
                HeightRequest = 56,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0)
            };
            _btns[0] = lblFailure;
            var fraFailure = new Frame
            {
                CornerRadius = 6,
                Content = lblFailure,
                BackgroundColor = FbColors.Background,
                BorderColor = FbColors.Background,
                HasShadow = false,
                Padding = new Thickness(3, 1),
                HeightRequest = 50
            };
            _frames[0] = fraFailure;
            // 900 is the first missed field, so with no misses yet a tap on the face asks for slot
            // 0.
            var tapGestureFailure = new TapGestureRecognizer
            {
                Command = _command,
                CommandParameter = 900,
            };
            _tapGestures[0] = tapGestureFailure;
            fraFailure.GestureRecognizers.Add(tapGestureFailure);
            sl.Children.Add(fraFailure);
            var lblFailCount = new Label
            {
                Text = "0",
                FontFamily = Globals.DefaultFont,
                FontSize = textSizeBtns,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = FbColors.Background,
                WidthRequest = 48,
                HeightRequest = 56,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0)
            };
            _btns[1] = lblFailCount;
            var fraFailCount = new Frame
            {
                CornerRadius = 6,
                Content = lblFailCount,
                BackgroundColor = FbColors.Background,
                BorderColor = FbColors.Foreground,
                HasShadow = false,
                Padding = new Thickness(3, 1),
                HeightRequest = 50
            };
            _frames[1] = fraFailCount;
            // 899 is one below the first missed field, so with no misses the counter points at no
            // missed field; its class, 899 / 100 = 8, is not the missed class 9.
            var tapGestureFailCount = new TapGestureRecognizer
            {
                Command = _command,
                CommandParameter = 899
            };
            _tapGestures[1] = tapGestureFailCount;
            fraFailCount.GestureRecognizers.Add(tapGestureFailCount);
            sl.Children.Add(fraFailCount);
            return sl;
        }
        /// <summary>
        /// Reapplies the current FbColors to both labels and frames and then calls RestoreButtons,
        /// so the engine must already hold board composition 0 when the theme changes.
        /// </summary>
        public void RenewAppearance()
        {
            foreach (var lbl in _lblsForeground)
                lbl.TextColor = FbColors.Foreground;
            foreach (var fra in _framesForBackground)
                fra.BackgroundColor = FbColors.Background;
            foreach (var fra in _framesForBorder)
                fra.BorderColor = FbColors.Foreground;
            _btns[0].TextColor = FbColors.Foreground;
            _btns[1].TextColor = FbColors.Foreground;
            _frames[0].Background = FbColors.Background;
            _frames[0].BorderColor = FbColors.Background;
            _frames[1].Background = FbColors.Background;
            _frames[1].BorderColor = FbColors.Foreground;
            RestoreButtons();
            for (var i = 0; i < _btns.Length; ++i)
            {
                var btn = _btns[i];
                btn.BackgroundColor = FbColors.Background;
            }
        }

        internal void RenewCulture()
        {
        }
        /// <summary>
        /// Only the two labels change size; the frames keep their fixed height requests.
        /// </summary>
        internal void RenewFontSizes()
        {
            var textSizeBtns = FontSizes.ButtonLarge;
            _btns[0].FontSize = textSizeBtns;
            _btns[1].FontSize = textSizeBtns;
        }
        /// <summary>
        /// Returns to the state the constructor builds, without reading the engine: face 900,
        /// counter 899, text 0, and all eight flags clear.
        /// </summary>
        public void ResetButtons()
        {
            _tapGestures[0].CommandParameter = 900;
            _tapGestures[1].CommandParameter = 899;
            _btns[1].Text = "0";
            Array.Clear(_missedFlags, 0, 8);
        }
        /// <summary>
        /// Rebuilds the codes, the counter text and the flags from the engine's sheet 0 by testing
        /// fields 900 up to 900 + MissesToGameOver - 1.
        /// </summary>
        public void RestoreButtons()
        {
            var maxMisses = _engine.GetBoardComposition(0).PlayRules.MissesToGameOver;
            var setFields = 0;
            for (var i = 0; i < maxMisses; ++i)
            {
                // The number of crossed slots, not their positions, drives the codes below.
                var isSet = _engine.IsMissedSet(0, 900 + i);
                if (isSet)
                {
                    ++setFields;
                }
                _missedFlags[i] = isSet;
            }
            // With three misses set, the counter gets 902 to take back slot 2, the text reads 3
            // and the face offers 903; with none this gives 899 and 900, as after ResetButtons.
            _tapGestures[1].CommandParameter = 900 + setFields - 1;
            _btns[1].Text = setFields.ToString();
            _tapGestures[0].CommandParameter = 900 + setFields;
        }
        /// <summary>
        /// Moves the two codes by one slot when the game reports that missed slot btnIndex was set
        /// or cleared; a report that matches the flag already held changes nothing, so a repeated
        /// report does no harm.
        /// </summary>
        public void SetMissedField(int btnIndex, bool set)
        {
            if (set)
            {
                if (!_missedFlags[btnIndex])
                {
                    // Setting slot 2 gives t = 3: the counter inherits the face's old code, the
                    // text reads 3 and the face moves to 903. t never passes MissesToGameOver.
                    var t = Math.Min(_engine.GetBoardComposition(0).PlayRules.MissesToGameOver, btnIndex + 1);
                    _tapGestures[1].CommandParameter = _tapGestures[0].CommandParameter;
                    _btns[1].Text = (btnIndex + 1).ToString();
                    _tapGestures[0].CommandParameter = 900 + t;
                    _missedFlags[btnIndex] = true;
                }
            }
            else
            {
                if (_missedFlags[btnIndex])
                {
                    // Clearing slot 2 gives t = 1: the face takes over the counter's code of 902,
                    // the text reads 2 and the counter moves to 901. Clearing slot 0 gives -1 and
                    // so 899, the empty state.
                    var t = Math.Max(-1, btnIndex - 1);
                    _tapGestures[0].CommandParameter = _tapGestures[1].CommandParameter;
                    _btns[1].Text = btnIndex.ToString();
                    _tapGestures[1].CommandParameter = 900 + t;
                    _missedFlags[btnIndex] = false;
                }
            }
        }
    }
}
