/*
 * Draws one board row as a Xamarin.Forms grid of eleven numbered fields and keeps it in step with
 * a ColorRowModel. The constructor builds every view once through CreateGrid. Refresh later
 * rewrites colors, numbers and link marks in place, so the same row can show a new model without
 * rebuilding. Each field gets a colored frame, a number label and three shapes that show whether
 * the field is linked to another field. The link is read from the shared ConnectedFieldsProxy by
 * field id, which is the fieldClass base plus the column index.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace FourTwelve2 {
    /// <summary>
    /// Multi purpose row renderer that can be used for displaying:<br />
    /// one game, <br />
    /// a winning player on game over page or for <br />
    /// both rows on the player overview page
    /// </summary>
    public class ColorRowRenderer : ContentView {
        /// <summary>
        /// Colors read only by HideButton, which picks the number color from them by the dark-mode
        /// setting.
        /// </summary>
        private readonly FBColors _nrColors = new FBColors(Color.Gainsboro, Color.FromRgb(64, 64, 64));
        readonly Grid _rootGrid;
        readonly Label[] _btns;
        /// <summary>
        /// One outer frame per field, kept so Refresh can recolor the field border without
        /// rebuilding it.
        /// </summary>
        readonly Frame[] _frames;
        /// <summary>
        /// Three shapes i every fields: OK-Mark-Ball, back half of Dots, front half of Dots<br />
        /// Each three shapes form a logical unit: OK, Mark or Dot
        /// </summary>
        readonly Shape[] _shapes;
        /// <summary>
        /// Shared with the other rows of a board; for a field id it answers which field that one is
        /// linked to.
        /// </summary>
        private readonly ConnectedFieldsProxy _connectedFieldsProxy;

        /// <summary>
        /// Settable so a board can swap in another row model before calling Refresh; the views
        /// themselves are not rebuilt.
        /// </summary>
        public ColorRowModel RowModel { get; set; }

        internal Grid Root => _rootGrid;

        private FBColors FbColors { get => _fbColors; }

        /// <summary>
        /// Base added to the column index to form field ids for the proxy, e.g. base 200 and column
        /// 3 give id 203.
        /// </summary>
        private readonly int _fieldClass;
        private readonly FontSizes _fontSizes;
        private readonly FBColors _fbColors;
        private readonly GameSettings _gameSettings;

        public ColorRowRenderer(ColorRowModel model, int fieldClass, GameSettings settings, FontSizes fontSizes, FBColors fbColors,
            ConnectedFieldsProxy connectedFieldsProxy) {
            RowModel = model;
            _fieldClass = fieldClass;
            _fontSizes = fontSizes;
            _fbColors = fbColors;
            _gameSettings = settings;

            // The arrays have room for twelve fields with three shapes each; the loops fill
            // indexes 0 to 10.
            _btns = new Label[12];
            _frames = new Frame[12];
            _shapes = new Shape[12 * 3];
            _rootGrid = new Grid();
            _connectedFieldsProxy = connectedFieldsProxy;
            // CreateGrid reads RowModel, the settings and the colors, so every field must be
            // assigned before this call.
            CreateGrid();
        }


        private void CreateGrid() {
            var grid = Root;
            var rowModel = this.RowModel;
            // A single-colored row in light mode takes the dark shade of its color as background;
            // mixed rows and dark mode use the neutral background.
            if (!rowModel.HasMixedColors && !_gameSettings.DarkMode) {
                grid.BackgroundColor = GameColors.GetDarkColor(rowModel.Color);
            } else {
                grid.BackgroundColor = FbColors.Background;
            }
            grid.Padding = new Thickness(0, 0, 0, 0);
            grid.RowSpacing = 0;
            grid.ColumnSpacing = 1;
            // A zero-width first column, so the fields go into grid columns 1 to 11 (f + 1).
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0) });

            // Dash pattern for the ring that marks a linked field: a dash of two units, then a gap
            // of one.
            var dash = new DoubleCollection {
                2, 1
            };
            var numbers = rowModel.Numbers;
            // Eleven fields per row, so RowModel.Numbers must hold at least eleven entries.
            for (int f = 0; f < 11; f++) {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                var fieldNr = numbers[f];
                Color fieldColor = rowModel.GetDarkColor(f);
                Label btn = new Label() {
                    Text = fieldNr.ToString(),
                    TextColor = fieldColor,
                    FontFamily = "",
                    FontSize = _fontSizes.ButtonLarge,
                    
                    FontAttributes = FontAttributes.Bold,
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0, 4, 0, 4)
                };
                _btns[f] = btn;

                // The inner frame is inset by 6 and painted in the background color, so only a
                // ring of the field color stays visible around the number.
                Frame fr = new Frame {
                    Content = new Frame {
                        BackgroundColor = FbColors.Background,
                        HasShadow = false,
                        Margin = new Thickness(6),
                        Padding = new Thickness(0),
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill,
                    },
                    BackgroundColor = fieldColor,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, 2, 0, 2),
                    HasShadow = false
                };
                _frames[f] = fr;
                grid.Children.Add(fr, f + 1, 0);


                // Looks up the field this one is linked to, by id; a positive result makes the
                // dashed ring visible.
                var connectedField = _connectedFieldsProxy.GetConnectedField(_fieldClass+f);
                // Comparing the partner id with this field's id gives the direction. For example,
                // 203 linked to 303 gives dir > 0, so the stub is anchored at the bottom of the
                // cell. A dir of 0 means the field is linked to itself, which shows the ring
                // without a stub.
                var dir = connectedField.CompareTo(_fieldClass + f);
                var partnerIsBelow = dir > 0;

                // Now:
                // Define the three shapes for each field 
                Ellipse yes = new Ellipse {
                    WidthRequest = 50,
                    HeightRequest = 50,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Stroke = FbColors.ForegroundBrush,
                    StrokeThickness = 3,
                    StrokeDashArray = dash,
                    Fill = Brush.Transparent,
                    InputTransparent = true,
                    IsVisible = connectedField > 0,
                };
                // Slot f*3 holds the ring, f*3+1 the foreground line and f*3+2 the wide background
                // line; UpdateShapes relies on this layout.
                _shapes[f*3] = yes;

                // A wider line in the background color. It is added before the foreground line so
                // it lies beneath it and paints a background-colored band around the stub.
                Line eraserfg = new Line {
                    Stroke = FbColors.BackgroundBrush,
                    StrokeThickness = 8,
                    X1 = 4,
                    X2 = 4,
                    Y1 = 0,
                    Y2 = 16,
                    InputTransparent = true,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = partnerIsBelow ? LayoutOptions.End : LayoutOptions.Start,
                    IsVisible = connectedField > 0 && dir != 0,
                };
                _shapes[f * 3 + 2] = eraserfg;
                grid.Children.Add(eraserfg, f + 1, 0);

                Line linefg = new Line {
                    Stroke = FbColors.ForegroundBrush,
                    StrokeThickness = 4,
                    X1 = 2,
                    X2 = 2,
                    Y1 = 0,
                    Y2 = 16,
                    InputTransparent = true,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = partnerIsBelow ? LayoutOptions.End : LayoutOptions.Start,
                    IsVisible = connectedField > 0 && dir != 0,
                };
                _shapes[f * 3 + 1] = linefg;
                grid.Children.Add(linefg, f + 1, 0);


                // Added last, the number and the ring are drawn above the frame and both lines.
                grid.Children.Add(btn, f + 1, 0);
                grid.Children.Add(yes, f + 1, 0);
            }
        }

        /// <summary>
        /// Updates the existing views from the current RowModel and proxy without adding children.
        /// It depends on CreateGrid having run, which the constructor ensures.
        /// </summary>
        internal void Refresh() {
            var grid = Root;
            var rowModel = this.RowModel;
            
            if (!rowModel.HasMixedColors && !_gameSettings.DarkMode) {
                grid.BackgroundColor = GameColors.GetDarkColor(rowModel.Color);
            } else {
                grid.BackgroundColor = FbColors.Background;
            }

            var numbers = rowModel.Numbers;
            for (var f = 0; f < 11; f++) {
                var fieldNr = numbers[f];
                var btn = _btns[f];
                btn.Text = string.Format("{0}", fieldNr);
                var dCol = rowModel.GetDarkColor(f);
                btn.TextColor = dCol;
                _frames[f].BackgroundColor = dCol;

                // Reads the link again for this field, since the proxy's composition may have
                // changed since construction.
                UpdateShapes(f);
            }
        }

        private void HideButton(Label btn) {
            btn.TextColor = _gameSettings.DarkMode ? _nrColors.Background : _nrColors.Foreground;
        }

        /// <summary>
        /// Sets the visibility, brush and anchoring of the three shapes in one column from the
        /// proxy. A negative result hides all three. Otherwise the ring is shown, and the two lines
        /// appear only when the partner is another field. The lines are anchored at the bottom when
        /// the partner's id is higher and at the top when it is lower.
        /// </summary>
        private void UpdateShapes(int col) {
            var connectInfo = _connectedFieldsProxy.GetConnectedField(_fieldClass + col);
            if (connectInfo < 0) {
                _shapes[col * 3].IsVisible = false;
                _shapes[col * 3+1].IsVisible = false;
                _shapes[col * 3+2].IsVisible = false;
            } else { 
                var shapeYes = _shapes[col * 3];
                shapeYes.IsVisible = true;
                shapeYes.Stroke = FbColors.ForegroundBrush;

                var dir = connectInfo.CompareTo(_fieldClass + col);
                var partnerIsBelow = dir > 0;
                var shapeFront = _shapes[col * 3 + 1];
                shapeFront.IsVisible = dir != 0;
                shapeFront.Stroke = FbColors.ForegroundBrush;
                shapeFront.VerticalOptions = partnerIsBelow ? LayoutOptions.End : LayoutOptions.Start;

                var shapeBack = _shapes[col * 3 + 2];
                shapeBack.IsVisible = dir != 0;
                shapeBack.Stroke = FbColors.BackgroundBrush;
                shapeBack.VerticalOptions = partnerIsBelow ? LayoutOptions.End : LayoutOptions.Start;
            }
        }
    }
}
