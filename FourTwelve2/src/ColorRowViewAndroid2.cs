/*
 * Builds and restyles the on-screen grid for one colored row: eleven number labels plus a lock
 * label at column 11, each wrapped in two frames, with ring and line shapes that mark linked
 * fields. CreateGrid runs once from the constructor and stores labels, frames and shapes in arrays
 * indexed by column. ResetRow, UpdateFields, RenewAppearance and UpdateShapes then change those
 * objects in place without rebuilding. A field's identity is fieldClass + column, used both as the
 * tap command parameter and as the key passed to ConnectedFieldsProxy. Colors come from the model
 * per field, from the shared FBColors for foreground and background, and from a fixed gray pair
 * for muted numbers.
 */
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using System.Windows.Input;
using System.Collections.Generic;

namespace FourTwelve2
{
    public partial class ColorRowViewAndroid2 : ColorRowViewBase
    {
        private readonly Grid _rootGrid;
        private readonly GameColor _color;
        private readonly double _largeFontsize;
        private readonly Label[] _btns;
        private readonly Frame[] _frames;
        private readonly Shape[] _shapes;
        /// <summary>
        /// Replaced by ResetRow, so UpdateShapes always asks the current proxy for links.
        /// </summary>
        private ConnectedFieldsProxy _connectedFieldsProxy;

        private readonly ICommand _command;
        private readonly int _fieldClass;
        private ColorRowModel _model;
        private readonly FontSizes _fontSizes;
        private readonly FBColors _fbColors;
        private readonly Thickness _additionalMargin;
        private readonly GameSettings _gameSettings;

        /// <summary>
        /// Gray pair used only by HideButton: light gray text in light mode and dark gray in dark
        /// mode, replacing the field color of skipped numbers.
        /// </summary>
        private readonly FBColors _nrColors = new FBColors(Color.Gainsboro, Color.FromRgb(64, 64, 64));

        public ColorRowViewAndroid2(ColorRowModel model,
                                   ICommand command,
                                   int fieldClass,
                                   GameSettings settings,
                                   FontSizes fontSizes,
                                   FBColors fbColors,
                                   Thickness additionalMargin,
                                   ConnectedFieldsProxy connectedFieldsProxy)
        {
            _model = model;
            _color = model.Color;
            _command = command;
            _fieldClass = fieldClass;
            _largeFontsize =
                Device.GetNamedSize(NamedSize.Large, typeof(Label));
            _fontSizes = fontSizes;
            _fbColors = fbColors;
            _additionalMargin = additionalMargin;
            _gameSettings = settings;
            // Twelve labels and frames, one per column, with the lock field at index 11.
            _btns = new Label[12];
            _frames = new Frame[12];
            // Three shapes per column: col * 3 holds the ring, + 1 the line and + 2 the eraser.
            // Only columns 0 to 10 get shapes, so slots 33 to 35 stay null.
            _shapes = new Shape[36];
            _rootGrid = new Grid();
            // Assigned before CreateGrid because CreateGrid calls UpdateShapes, which would
            // dereference a null proxy if the order were swapped.
            _connectedFieldsProxy = connectedFieldsProxy;
            CreateGrid();
        }

        /// <summary>
        /// Twelve tappable columns: the eleven numbers and the lock field. A tap sends the field,
        /// fieldClass + column, to the command. Each number field carries three shapes for linked
        /// and marked fields, as in ColorRowRenderer.
        /// </summary>
        private void CreateGrid()
        {
            var grid = _rootGrid;
            // Only a single-colored row in light mode takes the row color as its background.
            // Mixed-color rows and dark mode both use the neutral FBColors background.
            if (!_model.HasMixedColors && !_gameSettings.DarkMode)
            {
                grid.BackgroundColor = GameColors.GetColor(_color);
            }
            else
            {
                grid.BackgroundColor = FbColors.Background;
            }
            grid.Padding = _additionalMargin;
            grid.RowSpacing = 0;
            grid.ColumnSpacing = 1;

            var dash = new DoubleCollection { 2, 1 };
            var numbers = _model.Numbers;
            for (int col = 0; col < 12; ++col)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                var isLockField = col == 11;
                // The lock field always takes the row color. Number fields take their own color,
                // which differs from the row color only in mixed-color rows.
                var fieldColor = isLockField ? _model.GetColor() : _model.GetColor(col);

                var btn = new Label
                {
                    Text = isLockField ? string.Empty : numbers[col].ToString(),
                    TextColor = fieldColor,
                    FontFamily = Globals.DefaultFont,
                    FontSize = isLockField ? _fontSizes.ButtonMedium * 1.66 : _fontSizes.ButtonLarge,
                    FontAttributes = FontAttributes.Bold,
                    BackgroundColor = isLockField ? fieldColor : FbColors.Background,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                _btns[col] = btn;

                var frame = new Frame
                {
                    Content = new Frame
                    {
                        Content = btn,
                        BackgroundColor = fieldColor,
                        HasShadow = false,
                        Margin = new Thickness(0),
                        Padding = new Thickness(4)
                    },
                    BackgroundColor = fieldColor,
                    HasShadow = false,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, 2)
                };
                // For example, fieldClass 200 and column 4 send 204. UpdateFields reads columns
                // from its crosses the same way, with % 100.
                frame.GestureRecognizers.Add(new TapGestureRecognizer { Command = _command, CommandParameter = _fieldClass + col });
                _frames[col] = frame;
                grid.Children.Add(frame, col, 0);

                // The lock field has no link shapes, so it skips the shape setup below.
                if (isLockField)
                {
                    continue;
                }

                var ring = new Ellipse
                {
                    WidthRequest = 50,
                    HeightRequest = 50,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    StrokeThickness = 3,
                    StrokeDashArray = dash,
                    Fill = Brush.Transparent,
                    InputTransparent = true
                };
                // The eraser is twice as wide as the line and later gets the background brush,
                // leaving a background-colored strip behind the line.
                var eraser = new Line { StrokeThickness = 8, X1 = 4, X2 = 4, Y1 = 0, Y2 = 16, InputTransparent = true, HorizontalOptions = LayoutOptions.Center };
                var line = new Line { StrokeThickness = 4, X1 = 2, X2 = 2, Y1 = 0, Y2 = 16, InputTransparent = true, HorizontalOptions = LayoutOptions.Center };
                _shapes[col * 3] = ring;
                _shapes[col * 3 + 1] = line;
                _shapes[col * 3 + 2] = eraser;
                // Children added later draw on top, so this order stacks eraser, then line, then
                // ring, with the ring uppermost.
                grid.Children.Add(eraser, col, 0);
                grid.Children.Add(line, col, 0);
                grid.Children.Add(ring, col, 0);
                UpdateShapes(col);
            }
        }

        internal View Root => _rootGrid;

        private FBColors FbColors => _fbColors;

        /// <summary>
        /// Rebinds the row to a new model and proxy and rewrites all number labels, frame colors
        /// and link shapes. The light-mode background still comes from _color, which is readonly
        /// and was taken from the first model, not from the new model's Color.
        /// </summary>
        internal override void ResetRow(ColorRowModel model, ConnectedFieldsProxy connectedFieldsProxy)
        {
            _model = model;
            _connectedFieldsProxy = connectedFieldsProxy;

            var root = Root;
            if (!_model.HasMixedColors && !_gameSettings.DarkMode)
            {
                root.BackgroundColor = GameColors.GetColor(_color);
            }
            else
            {
                root.BackgroundColor = FbColors.Background;
            }

            var enableAccessibility = _gameSettings.EnableAccessibility;
            var numbers = _model.Numbers;
            for (int j = 0; j < 11; ++j)
            {
                var number = numbers[j];
                var btn = _btns[j];

                // With accessibility on, field 0 gets a combining mark after its number, the same
                // mark UpdateFields places on the first open field. & evaluates both sides here
                // but gives the same result as &&.
                if (j == 0 & enableAccessibility)
                {
                    btn.Text = $"{number}̣";
                }
                else
                {
                    btn.Text = $"{number}";
                }
                var clr = _model.GetColor(j);
                // With accessibility on, field 10 starts muted. UpdateFields keeps it muted until
                // five number fields in the row are crossed.
                if (j == 10 & enableAccessibility)
                {
                    HideButton(btn);
                }
                else
                {
                    btn.TextColor = clr;
                }

                _frames[j].BackgroundColor = clr;
                ((Frame)_frames[j].Content).BackgroundColor = clr;
                UpdateShapes(j);
            }
            // Clears a lock symbol that UpdateFields may have set.
            _btns[11].Text = "";
        }

        /// <summary>
        /// Redraws the row from the crossed columns, each taken as cross % 100. The muting between
        /// crosses assumes the columns arrive in ascending order. Every column up to the last cross
        /// ends up crossed or muted as skipped, and the later columns are shown again. For example,
        /// crosses 103 and 105 mute columns 0 to 2 and 4, cross 3 and 5, and show 6 to 10. An empty
        /// sequence leaves lastIndex at -1 and shows all eleven numbers.
        /// </summary>
        internal override void UpdateFields(IEnumerable<int> crosses)
        {
            var lastIndex = -1;
            var enableCrosses = _gameSettings.EnableCrosses;
            var enableAccessibility = _gameSettings.EnableAccessibility;
            var numbers = _model.Numbers;

            var cntCrosses = 0;
            foreach(var cross in crosses)
            {
                // A remainder of 12 or more would index past the twelve-element _btns array.
                var btnIndex = cross % 100;

                for (int ii = lastIndex + 1; ii < btnIndex; ++ii)
                {
                    HideButton(_btns[ii]);
                    // Muted fields get their plain number back, dropping any X or accessibility
                    // mark set earlier.
                    _btns[ii].Text = $"{numbers[ii]}";
                }
                var btn = _btns[btnIndex];
                // Columns 0 to 10 are numbers and column 11 is the lock.
                if (btnIndex < 11)
                {
                    if (enableCrosses)
                    {
                        btn.Text = "X";
                    }
                    else
                    {
                        btn.Text = $"{numbers[btnIndex]}";
                    }
                    btn.TextColor = FbColors.Foreground;
                    // Counts only number crosses, and the count gates the accessibility handling
                    // of field 10 below. A repeated column would be counted twice.
                    cntCrosses += 1;
                }
                else if (lastIndex == 10)
                {
                    // A lock crossed right after field 10 gets this symbol. A lock crossed after
                    // skipping field 10 gets the padlock below.
                    btn.Text = "😎";
                }
                else
                {
                    btn.Text = "🔒";
                }
                lastIndex = btnIndex;
            }

            // Skipped when the lock is crossed, because the loop has then already handled every
            // column.
            if (lastIndex < 11)
            {
                for (int ii = lastIndex + 1; ii < 11; ++ii)
                {
                    // & binds tighter than &&, so this reads enableAccessibility && (ii == 10 &
                    // cntCrosses < 5): field 10 stays muted until five crosses.
                    if (enableAccessibility && ii == 10 & cntCrosses < 5)
                    {
                        HideButton(_btns[ii]);
                        _btns[ii].Text = $"{numbers[ii]}";
                    }
                    else
                    {
                        ShowButton(_btns[ii], ii);
                    }
                }
                
                if (enableAccessibility && lastIndex+1 < 11)
                {
                    // The mark goes on the first open field. When that field is 10 (lastIndex 9),
                    // it is marked only once five crosses have unmuted it. Empty crosses put the
                    // mark on field 0.
                    if (lastIndex < 9 || cntCrosses >= 5)
                    {
                        _btns[lastIndex+1].Text = $"{numbers[lastIndex+1]}̣";
                    }
                }
                // The lock label is emptied whenever the lock is not among the crosses.
                _btns[11].Text = string.Empty;
            }
        }

        /// <summary>
        /// Changes only the text color; callers set the text separately.
        /// </summary>
        private void HideButton(Label btn)
        {
            btn.TextColor = _gameSettings.DarkMode
                ? _nrColors.Background
                : _nrColors.Foreground;
        }

        /// <summary>
        /// Restores the number and its own field color, undoing HideButton or a cross.
        /// </summary>
        private void ShowButton(Label btn, int btnIndex)
        {
            var numbers = _model.Numbers;
            btn.Text = numbers[btnIndex].ToString();
            btn.TextColor = _model.GetColor(btnIndex);
        }

        /// <summary>
        /// Reapplies background, font sizes and frame colors from the current model and the shared
        /// FBColors and FontSizes objects, so changes made to those objects show up. It leaves
        /// label texts alone. Unlike ResetRow, it takes the root color from the model rather than
        /// from _color.
        /// </summary>
        internal override void RenewAppearance()
        {
            var root = _rootGrid;
            var clr = _model.GetColor();
            if (!_model.HasMixedColors && !_gameSettings.DarkMode)
            {
                root.BackgroundColor = clr;
            }
            else
            {
                root.BackgroundColor = FbColors.Background;
            }
            // Loops over the eleven number fields only; the lock field is restyled after the loop.
            for (int ii = 0; ii < 11; ++ii)
            {
                var btn = _btns[ii];
                btn.BackgroundColor = FbColors.Background;
                btn.FontSize = _fontSizes.ButtonLarge;
                var frm = _frames[ii];
                var clr2 = _model.GetColor(ii);

                frm.BackgroundColor = clr2;
                ((Frame)frm.Content).BackgroundColor = clr2;

                UpdateShapes(ii);
            }
            _btns[11].BackgroundColor = clr;
            _btns[11].FontSize = _fontSizes.ButtonMedium * 1.66;
            _frames[11].BackgroundColor = clr;
        }

        /// <summary>
        /// Shows the link marks for one number column from the partner the proxy reports, and -1
        /// hides all three shapes. Otherwise the ring appears. The line and eraser appear only when
        /// the partner is a different field: anchored at the bottom when the partner's number is
        /// larger, at the top when it is smaller. For example, field 104 linked to 204 gives dir 1
        /// and bottom-anchored lines. A field that is its own partner shows just the ring.
        /// </summary>
        private void UpdateShapes(int col)
        {
            var connectedField = _connectedFieldsProxy.GetConnectedField(_fieldClass + col);
            if (connectedField < 0)
            {
                _shapes[col * 3].IsVisible = false;
                _shapes[col * 3 + 1].IsVisible = false;
                _shapes[col * 3 + 2].IsVisible = false;
                return;
            }

            var ring = _shapes[col * 3];
            ring.IsVisible = true;
            ring.Stroke = FbColors.ForegroundBrush;

            var dir = connectedField.CompareTo(_fieldClass + col);
            var partnerIsBelow = dir > 0;

            var line = _shapes[col * 3 + 1];
            line.IsVisible = dir != 0;
            line.Stroke = FbColors.ForegroundBrush;
            line.VerticalOptions = partnerIsBelow ? LayoutOptions.End : LayoutOptions.Start;

            var eraser = _shapes[col * 3 + 2];
            eraser.IsVisible = dir != 0;
            eraser.Stroke = FbColors.BackgroundBrush;
            eraser.VerticalOptions = partnerIsBelow ? LayoutOptions.End : LayoutOptions.Start;
        }
    }
}
