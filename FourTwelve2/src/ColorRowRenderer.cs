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
        private readonly FBColors _nrColors = new FBColors(Color.Gainsboro, Color.FromRgb(64, 64, 64));
        readonly Grid _rootGrid2;
        readonly Label[] _btns;
        readonly Frame[] _frames;
        /// <summary>
        /// Three shapes i every fields: OK-Mark-Ball, back half of Dots, front half of Dots<br />
        /// Each three shapes form a logical unit: OK, Mark or Dot
        /// </summary>
        readonly Shape[] _shapes;
        private readonly ConnectedFieldsProxy _connectedFieldsProxy;

        public ColorRowModel RowModel { get; set; }

        internal Grid Root => _rootGrid2;

        private FBColors FbColors { get => _fbColors; }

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

            _btns = new Label[12];
            _frames = new Frame[12];
            _shapes = new Shape[12 * 3];
            _rootGrid2 = new Grid();
            _connectedFieldsProxy = connectedFieldsProxy;
            CreateGrid();
        }


        private void CreateGrid() {
            var grid2 = Root;
            var rowModel = this.RowModel;
            if (!rowModel.HasMixedColors && !_gameSettings.DarkMode) {
                grid2.BackgroundColor = GameColors.GetDarkColor(rowModel.Color);
            } else {
                grid2.BackgroundColor = FbColors.Background;
            }
            grid2.Padding = new Thickness(0, 0, 0, 0);
            grid2.RowSpacing = 0;
            grid2.ColumnSpacing = 1;
            grid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0) });

            var dash2 = new DoubleCollection {
                2, 1
            };
            var numbers = rowModel.Numbers;
            for (int f = 0; f < 11; f++) {
                grid2.ColumnDefinitions.Add(new ColumnDefinition());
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
                grid2.Children.Add(fr, f + 1, 0);


                var connectedField = _connectedFieldsProxy.GetConnectedField(_fieldClass+f);
                var dir = connectedField.CompareTo(_fieldClass + f);
                var playerIsUp = dir > 0;

                // Now:
                // Define the three shapes for each field 
                Ellipse yes = new Ellipse {
                    WidthRequest = 50,
                    HeightRequest = 50,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Stroke = FbColors.ForegroundBrush,
                    StrokeThickness = 3,
                    StrokeDashArray = dash2,
                    Fill = Brush.Transparent,
                    InputTransparent = true,
                    IsVisible = connectedField > 0,
                };
                _shapes[f*3] = yes;

                Line eraserfg = new Line {
                    Stroke = FbColors.BackgroundBrush,
                    StrokeThickness = 8,
                    X1 = 4,
                    X2 = 4,
                    Y1 = 0,
                    Y2 = 16,
                    InputTransparent = true,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = playerIsUp ? LayoutOptions.End : LayoutOptions.Start,
                    IsVisible = connectedField > 0 && dir != 0,
                };
                _shapes[f * 3 + 2] = eraserfg;
                grid2.Children.Add(eraserfg, f + 1, 0);

                Line linefg = new Line {
                    Stroke = FbColors.ForegroundBrush,
                    StrokeThickness = 4,
                    X1 = 2,
                    X2 = 2,
                    Y1 = 0,
                    Y2 = 16,
                    InputTransparent = true,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = playerIsUp ? LayoutOptions.End : LayoutOptions.Start,
                    IsVisible = connectedField > 0 && dir != 0,
                };
                _shapes[f * 3 + 1] = linefg;
                grid2.Children.Add(linefg, f + 1, 0);


                grid2.Children.Add(btn, f + 1, 0);
                grid2.Children.Add(yes, f + 1, 0);
            }
        }

        internal void Refresh() {
            var grid2 = Root;
            var rm = this.RowModel;
            
            if (!rm.HasMixedColors && !_gameSettings.DarkMode) {
                grid2.BackgroundColor = GameColors.GetDarkColor(rm.Color);
            } else {
                grid2.BackgroundColor = FbColors.Background;
            }

            var brr = rm.Numbers;
            for (var f = 0; f < 11; f++) {
                var fieldNr = brr[f];
                var l = _btns[f];
                l.Text = string.Format("{0}", fieldNr);
                var dCol = rm.GetDarkColor(f);
                l.TextColor = dCol;
                _frames[f].BackgroundColor = dCol;

                UpdateShapes(f);
            }
        }

        private void HideButton(Label btn) {
            btn.TextColor = _gameSettings.DarkMode ? _nrColors.Background : _nrColors.Foreground;
        }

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
                var playerIsUp = dir > 0;
                var shapeFront = _shapes[col * 3 + 1];
                shapeFront.IsVisible = dir != 0;
                shapeFront.Stroke = FbColors.ForegroundBrush;
                shapeFront.VerticalOptions = playerIsUp ? LayoutOptions.End : LayoutOptions.Start;

                var shapeBack = _shapes[col * 3 + 2];
                shapeBack.IsVisible = dir != 0;
                shapeBack.Stroke = FbColors.BackgroundBrush;
                shapeBack.VerticalOptions = playerIsUp ? LayoutOptions.End : LayoutOptions.Start;
            }
        }
    }
}
