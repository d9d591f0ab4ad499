/*
 * Lays out and maintains the Android game page on top of FourTwelveBasePage. The array factory
 * overrides hand arrays to the base class, and PopulateRoot fills Root with one colored row view
 * per game row, a points row and the ad rows. The points row is a 16-column inner grid of score
 * frames, operator labels, a new-game button and the missed-fields view. The labels and frames
 * built there are kept in lists that RenewAppearance later recolors. Ads are created after layout
 * on the main thread, only on tablets or on phones whose shorter display side is at least 720, and
 * HideRowWithAds tears them down. A modal settings page sends a language name by message, which
 * triggers renewal of culture, fonts, audio and game settings.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Essentials;

using SkiaSharp;
using SkiaSharp.Views.Forms;

using InAppBilling = Plugin.InAppBilling;

using FourTwelve2.Resources;


namespace FourTwelve2
{
    internal sealed class FourTwelveAndroidPage : FourTwelveBasePage
    {
        Label[]? _btns;
        /// <summary>
        /// Score frames by index: 0 to 3 for the game rows, and 4 for the extra score that is shown
        /// only with the Zino extension. The subtraction and total frames are not stored here.
        /// </summary>
        readonly Frame?[] _framesPunkte;
        Label? _btnNewGame;
        /// <summary>
        /// Row views in game-row order; view i sits in Root row i.
        /// </summary>
        ColorRowViewAndroid2[]? _rowViews;
        /// <summary>
        /// Text shown in the total label instead of a number when points are hidden; the Eye
        /// property passes it to the base.
        /// </summary>
        const string _eye = "🙈";
        Frame? _frNewGame;
        Frame? _frGrey;
        Frame? _adFrame;
        AdControlView? _adControl;
        /// <summary>
        /// Bottom row of Root for the phone ad. It exists only on phones whose shorter display side
        /// is at least 720 and stays at zero height until the ad control is placed.
        /// </summary>
        RowDefinition? _rowWithAds;
        /// <summary>
        /// Assigned in PopulateRoot, so members that touch it must run after that.
        /// </summary>
        RowDefinition _rowWithPoints = null!;
        MissedContentViewAndroid? _missedContentView;
        /// <summary>
        /// Column 4 of the points grid, holding the extra score frame; setting its width to zero
        /// collapses the column when the Zino extension is off.
        /// </summary>
        ColumnDefinition? _extraPointsColDef;
        protected override string Eye { get { return _eye; } }

        /// <summary>
        /// Labels drawn in the foreground color; RenewAppearance repaints every one of them after a
        /// color change.
        /// </summary>
        readonly List<Label> _lblsForeground = new List<Label>();
        /// <summary>
        /// Frames whose background follows the theme: all seven score frames and the new-game
        /// frame.
        /// </summary>
        readonly List<Frame> _framesForBackground = new List<Frame>();
        /// <summary>
        /// Holds only the subtraction and total frames, whose borders use the foreground color; the
        /// per-row frames take their row's color instead.
        /// </summary>
        readonly List<Frame> _framesForBorder = new List<Frame>();


        public FourTwelveAndroidPage()
            : base()
        {
            // Five slots, one per game row plus one for the extra score; PopulatePointsRow writes
            // indices 0 to 4.
            _framesPunkte = new Frame[5];
        }

        protected override View[] CreateMissedButtons()
        {
            _btns = new Label[4];
            return _btns;
        }

        protected override ColorRowViewBase[] CreateRowViews()
        {
            // Stays filled with nulls until PopulateRoot creates a view for each index.
            _rowViews = new ColorRowViewAndroid2[Game.RowCount];
            return _rowViews;
        }

        protected override void SetMissedField(int btnIndex, bool set)
        {
            // _missedContentView exists only after PopulatePointsRow has run, so a call before
            // that throws a NullReferenceException.
            _missedContentView!.SetMissedField(btnIndex, set);
        }

        /// <summary>
        /// Rows are added in a fixed order because later code addresses them by index. Rows 0 to
        /// RowCount-1 hold the game rows and row RowCount holds the points, followed by a
        /// zero-height row. Tablets then get a 3.5-star ad row, and large phones get a zero-height
        /// ad row that ReserveSpaceForAds appends last. With four game rows the points row is row
        /// 4, the index PopulatePointsRow uses.
        /// </summary>
        protected override void PopulateRoot()
        {
            GameVariant variant = GetCurrentVariant();

            Root.RowSpacing = 0;
            GridLength stdrowheight = new GridLength(1, GridUnitType.Star);

            // Die zunächst normalen Zeilen
            for (int i = 0; i < Game.RowCount; ++i)
            {
                Root.RowDefinitions.Add(new RowDefinition { Height = stdrowheight });
            }
            // Spezialzeile für die Ergebnis-Ausgabe
            _rowWithPoints = new RowDefinition { Height = new GridLength(1.6, GridUnitType.Star) };
            Root.RowDefinitions.Add(_rowWithPoints);
            // Zwischenzeile mit den Ad-Views (normal aber ohne Ads höhe 0)
            Root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0) });
            if (Xamarin.Essentials.DeviceIdiom.Tablet == DeviceInfo.Idiom)
            {
                // Zeile für die größeren Ads
                Root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3.5, GridUnitType.Star) });
            }

            Thickness rowsmargin = DetermineAdditionalMargin();

            // One value per row, passed unchanged to each row view; indexing it by rowidx requires
            // Game.RowCount to be at most four.
            int[] fieldClasses = new int[] { 100, 200, 300, 400 };
            for (int rowidx = 0; rowidx < Game.RowCount; ++rowidx)
            {
                ColorRowViewAndroid2 rowview = new ColorRowViewAndroid2(variant.RowModels[rowidx], _command!, fieldClasses[rowidx], Settings, FontSizes, FbColors, rowsmargin, ConnectedFieldsProxy);
                _rowViews![rowidx] = rowview;
                View view = rowview.Root;
                // Root.RowSpacing is zero, so this one-unit vertical margin leaves a thin gap
                // between adjacent rows.
                view.Margin = new Thickness(0, 1);
                Root.Children.Add(view, 0, rowidx);
            }

            PopulatePointsRow(variant);
            // Must add the last row of Root, because DeferredInitializeAdControl puts the phone ad
            // into row Count - 1.
            ReserveSpaceForAds();
        }

        /// <summary>
        /// Tablets already got their larger ad row in PopulateRoot. Phones whose shorter side is
        /// below 720 get no row, and no ad control is created for them later.
        /// </summary>
        private void ReserveSpaceForAds()
        {
            if (DeviceIdiom.Tablet == DeviceInfo.Idiom)
            {
                // Kein Platz für extra Ad-Zeile
                return;
            }
            // Example: a 1080 by 2340 display gives 1080, so the row is added; a 480 by 800
            // display gives 480, and it is not.
            if (MinDeviceWidthHeight() >= 720)
            {
                _rowWithAds = new RowDefinition { Height = new GridLength(0, GridUnitType.Absolute) };
                Root.RowDefinitions.Add(_rowWithAds);
            }
        }

        protected override void InitAdsOnMainPage()
        {
            base.InitAdsOnMainPage();
            // The control is created on the main thread because it becomes part of the visual
            // tree. The returned task is not awaited, so this method returns before _adControl
            // exists.
            Device.InvokeOnMainThreadAsync(() =>
            {
                DeferredInitializeAdControl();
            });
        }

        protected override void LoadFirstAd()
        {
            // The control may not exist yet, because it is created asynchronously, or may be gone
            // after HideRowWithAds; without it only the base runs.
            if (_adControl != null)
            {
                _adControl.NextAd();
            }
            base.LoadFirstAd();
        }

        /// <summary>
        /// Chooses the ad row, size and alignment per device. Tablets use the last row, the
        /// 3.5-star one, with a 728 by 90 ad aligned to the top. Phones with a shorter side of at
        /// least 720 raise the appended last row from zero to 60 and use a 640 by 60 ad aligned to
        /// the bottom. Any other device gets no control, and row stays at -1 unused.
        /// </summary>
        private void DeferredInitializeAdControl()
        {
            bool initializeAdControl = false;
            int row = -1;
            LayoutOptions addOnLayoutOptions = LayoutOptions.Center;
            int adHeightRequest= 60;
            int adWidthRequest = 640;

            // Here the π-Spot for Ads is placed
            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                initializeAdControl = true;
                row = Root.RowDefinitions.Count - 1;
                addOnLayoutOptions = LayoutOptions.Start;
                adWidthRequest = 728;
                adHeightRequest = 90;
            }
            else if (MinDeviceWidthHeight() >= 720)
            {
                initializeAdControl = true;
                row = Root.RowDefinitions.Count - 1;
                // _rowWithAds is non-null here because ReserveSpaceForAds adds it under the same
                // non-tablet, at-least-720 condition.
                _rowWithAds!.Height = new GridLength(60, GridUnitType.Absolute);
                _rowWithPoints.Height = new GridLength(1.6, GridUnitType.Star);
                addOnLayoutOptions = LayoutOptions.End;
            }

            if (initializeAdControl)
            {
                // The frame below is square-cornered, shadowless and painted in the theme
                // background, and its width request equals the ad width so the control fills it.
                _adControl = new AdControlView(new MessageBanner(FbColors))
                {
                    IsOnMainPage = true,
                    MinimumWidthRequest = adWidthRequest,
                    HeightRequest = adHeightRequest,
                    VerticalOptions = addOnLayoutOptions
                };

                _adFrame = new Frame
                {
                    BackgroundColor = FbColors.Background,
                    HasShadow = false,
                    CornerRadius = 0.0f,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    WidthRequest = adWidthRequest,
                    HeightRequest = adHeightRequest,
                    Content = _adControl
                };

                // Column 0 of the chosen row: the 3.5-star row on tablets, or the 60-unit row on
                // phones.
                Root.Children.Add(_adFrame, 0, row);
            }
        }

        protected override void OnMenuHidden()
        {
            base.OnMenuHidden();
            if (_adControl != null)
            {
                // A new ad is requested each time the menu closes, as long as a control exists.
                _adControl.NextAd();
            }
        }

        /// <summary>
        /// Detaches the control from its frame before disconnecting it. Dropping the reference
        /// makes later LoadFirstAd and OnMenuHidden calls skip ad requests. On phones the ad row
        /// collapses to zero height and its space returns to the star rows; the tablet ad row keeps
        /// its height, and the empty frame stays in Root.
        /// </summary>
        protected override void HideRowWithAds()
        {
            if (_adFrame != null)
            {
                _adFrame.Content = null;
            }
            if (_adControl != null)
            {
                _adControl.Disconnect();
                _adControl = null;
            }
            if (_rowWithAds != null && DeviceIdiom.Tablet != DeviceInfo.Idiom)
            {
                _rowWithAds.Height = new GridLength(0, GridUnitType.Absolute);
                _rowWithPoints.Height = new GridLength(1.6, GridUnitType.Star);
            }
            base.HideRowWithAds();
        }

        /// <summary>
        /// Returns the shorter side of the main display as reported by DeviceDisplay, rounded to
        /// the nearest integer; both ad decisions compare it with 720.
        /// </summary>
        private int MinDeviceWidthHeight()
        {
            DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            double width = mainDisplayInfo.Width;
            double height = mainDisplayInfo.Height;
            return (int)Math.Round(Math.Min(width, height));
        }

        private Thickness DetermineAdditionalMargin()
        {
            // Always zero; every row view receives this thickness as its extra margin.
            return new Thickness(0);
        }


        /// <summary>
        /// Builds the content of the points row. It places everything in Root row 4 and uses fixed
        /// score indices 4, 5 and 6 after the per-row entries, so the layout assumes four game
        /// rows.
        /// </summary>
        private void PopulatePointsRow(GameVariant variant)
        {
            Grid grid = Root!;

            double fontSizeLarge = FontSizes.ButtonLarge;
            double fontSizeMin = FontSizes.ButtonMicro;
            double fontSizeMedium = FontSizes.ButtonMedium;

            _lblPu = new Label { Text = AppTexts.Points, FontFamily = "", FontSize = fontSizeMedium, TextColor = FbColors.Foreground, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.End, HeightRequest = 28 };
            _lblsForeground.Add(_lblPu);

            _lblCurrentGame = new Label { Text = GetGameName(variant), FontFamily = "", FontSize = fontSizeMedium, TextColor = FbColors.Foreground, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.StartAndExpand, HeightRequest = 28 };
            _lblsForeground.Add(_lblCurrentGame);

            // The game name expands to the left and the points caption is pushed to the right end
            // of this horizontal strip.
            StackLayout labelsPlaceHolder = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Fill };
            labelsPlaceHolder.Children.Add(_lblCurrentGame);
            labelsPlaceHolder.Children.Add(_lblPu);

#pragma warning disable CA2000 // Objekte verwerfen, bevor Bereich verloren geht
            _lblEq = new Label
            {
                Text = "=",
                TextColor = FbColors.Foreground,
                FontFamily = "",
                FontSize = fontSizeLarge,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            _lblsForeground.Add(_lblEq);

            _lblMinus = new Label
            {
                Text = "-",
                TextColor = FbColors.Foreground,
                FontFamily = "",
                FontSize = fontSizeLarge,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            _lblsForeground.Add(_lblMinus);

            _missedContentView = new MissedContentViewAndroid(_engine, FbColors, FontSizes, _command)
            {
                HorizontalOptions = LayoutOptions.End
            };

            _lblMissed = new Label
            {
                Text = AppTexts.Missed,
                TextColor = FbColors.Foreground,
                FontFamily = "",
                FontSize = fontSizeMedium,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 28
            };
            _lblsForeground.Add(_lblMissed);

            Thickness frCmpMargin = new Thickness(8, 0, 8, 0);

            // Collects score frames in column order: the row frames, then extra, subtraction and
            // total. The placement calls below depend on this order, and the list grows past its
            // initial capacity of 4 to seven entries.
            List<Frame> framesCmpResult = new List<Frame>(4);

            // CmpResult
            for (int i = 0; i < Game.RowCount; ++i)
            {
                // Each row score uses its row model's color for both text and border, which
                // visually ties the score to its row.
                Color lblBorderColor = variant.RowModels[i].GetColor();
                Label lblCmpResult = new Label
                {
                    Text = _hidePoints ? string.Empty : "0",
                    TextColor = lblBorderColor,
                    FontFamily = "",
                    FontSize = fontSizeLarge,
                    FontAttributes = FontAttributes.Bold,
                    BackgroundColor = FbColors.Background,
                    WidthRequest = 26,
                    HeightRequest = 56,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0)
                };
                _lblsPunkte[i] = lblCmpResult;

                Frame frCmpResult = new Frame
                {
                    BackgroundColor = FbColors.Background,
                    CornerRadius = 6.0f,
                    HasShadow = false,
                    Padding = frCmpMargin,
                    HeightRequest = 50,
                    Content = lblCmpResult,
                    BorderColor = lblBorderColor
                };
                _framesPunkte![i] = frCmpResult;
                _framesForBackground.Add(frCmpResult);

                framesCmpResult.Add(frCmpResult);
            }
            {
                // Extra score frame drawn in the foreground color; RenewAppearance, ResetButtons
                // and RestoreButtons show it only with the Zino extension.
                Label lblCmpResult = new Label
                {
                    Text = _hidePoints ? string.Empty : "0",
                    TextColor = FbColors.Foreground,
                    FontFamily = "",
                    FontSize = fontSizeLarge,
                    FontAttributes = FontAttributes.Bold,
                    BackgroundColor = FbColors.Background,
                    WidthRequest = 26,
                    HeightRequest = 56,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0)
                };
                _lblsPunkte[4] = lblCmpResult;

                Frame frCmpResult = new Frame
                {
                    BackgroundColor = FbColors.Background,
                    CornerRadius = 6.0f,
                    HasShadow = false,
                    Padding = frCmpMargin,
                    HeightRequest = 50,
                    Content = lblCmpResult,
                    BorderColor = FbColors.Foreground
                };
                _framesPunkte![4] = frCmpResult;
                _framesForBackground.Add(frCmpResult);

                framesCmpResult.Add(frCmpResult);
            }

            {
                // Subtraction result, placed between the minus and equals labels. Its frame is in
                // _framesForBorder, so its border follows the foreground color.
                Label lblCmpResult = new Label
                {
                    Text = _hidePoints ? string.Empty : "0",
                    TextColor = FbColors.Foreground,
                    FontFamily = "",
                    FontSize = fontSizeLarge,
                    FontAttributes = FontAttributes.Bold,
                    BackgroundColor = FbColors.Background,
                    WidthRequest = 26,
                    MinimumWidthRequest = 26,
                    HeightRequest = 56,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                _lblsPunkte[5] = lblCmpResult;

                Frame frCmpResult = new Frame
                {
                    BackgroundColor = FbColors.Background,
                    CornerRadius = 6.0f,
                    HasShadow = false,
                    Padding = frCmpMargin,
                    HeightRequest = 50,
                    Content = lblCmpResult,
                    BorderColor = FbColors.Foreground
                };
                _framesForBorder.Add(frCmpResult);

                _framesForBackground.Add(frCmpResult);
                framesCmpResult.Add(frCmpResult);
            }
            {
                // Total score. It is wider than the others, 38 instead of 26, and shows the eye
                // text rather than a blank when points are hidden.
                Label lblCmpResult = new Label
                {
                    Text = _hidePoints ? _eye : "0",
                    TextColor = FbColors.Foreground,
                    FontFamily = "",
                    FontSize = fontSizeLarge,
                    FontAttributes = FontAttributes.Bold,
                    BackgroundColor = FbColors.Background,
                    WidthRequest = 38,
                    MinimumWidthRequest = 38,
                    HeightRequest = 56,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };

                TapGestureRecognizer tapGestureTotal = new TapGestureRecognizer { Command = new Command(OnTappedTotal) };
                _lblsPunkte[6] = lblCmpResult;

                Frame frCmpResult = new Frame
                {
                    BackgroundColor = FbColors.Background,
                    CornerRadius = 6.0f,
                    HasShadow = false,
                    Padding = frCmpMargin,
                    HeightRequest = 50,
                    Content = lblCmpResult,
                    BorderColor = FbColors.Foreground
                };
                _framesForBorder.Add(frCmpResult);

                _framesForBackground.Add(frCmpResult);
                // The tap recognizer sits on the frame, so a tap anywhere inside the bordered area
                // runs OnTappedTotal.
                frCmpResult.GestureRecognizers.Add(tapGestureTotal);
                framesCmpResult.Add(frCmpResult);
            }

            // The new-game button is an emoji label inside a transparent frame. The frame border
            // matches the background, so it is invisible unless accessibility is enabled, when it
            // is drawn in the foreground color.
            Label lblNewGame = new Label { Text = "🎮", TextColor = FbColors.Foreground, FontSize = fontSizeLarge * 1.2, FontAttributes = FontAttributes.Bold, BackgroundColor = FbColors.Background, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, VerticalTextAlignment= TextAlignment.Start, HeightRequest = 72, Margin = 0 };
            _btnNewGame = lblNewGame;

            // Android 5 fontfamily doesnt work with the emoji
            Label lblNewGameLowerLayer = new Label { Text = "N", FontFamily = "", TextColor = FbColors.Foreground, FontSize = fontSizeLarge, FontAttributes = FontAttributes.Bold, BackgroundColor = FbColors.Background, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, HeightRequest = 42, Margin = 0 };

            _frNewGame = new Frame
            {
                BackgroundColor = Color.Transparent, CornerRadius = 6.0f, HasShadow = false, BorderColor = Settings.EnableAccessibility ? FbColors.Foreground : FbColors.Background,
                Padding = 0,
                HeightRequest = 50,
                Content = lblNewGame
            };
            _framesForBackground.Add(_frNewGame);

            // A tap on the frame calls OnNewGameClicked with this page as sender and empty event
            // args.
            _frNewGame.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => OnNewGameClicked(this, EventArgs.Empty))
            });

            // Rounded panel in the same Root cell as the inner grid. It is added first, so it lies
            // behind the grid.
            _frGrey = new Frame
            {
                BackgroundColor = FbColors.Background,
                CornerRadius = 10.0f,
                HasShadow = false,
                Padding = 0
            };
            grid.Children.Add(_frGrey, 0, 4);

            // Insets the inner grid by 6 on every side relative to the panel.
            Grid gridFrCmp = new Grid
            {
                Margin = new Thickness(6, 6, 6, 6),
                RowSpacing = 0
            };
            grid.Children.Add(gridFrCmp, 0, 4);


            // Top row for frames and buttons, bottom row for captions: 1.25 and 0.75 stars split
            // the height 62.5 to 37.5 percent.
            gridFrCmp.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.25, GridUnitType.Star) });
            gridFrCmp.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.75, GridUnitType.Star) });

            // Fill in the columns of the Cmp-Results-Frames
            for (int i = 0; i < 16; ++i)
            {
                gridFrCmp.ColumnDefinitions.Add(new ColumnDefinition());
            }
            _extraPointsColDef = gridFrCmp.ColumnDefinitions[4];
            gridFrCmp.ColumnDefinitions[5].Width = new GridLength(0.25, GridUnitType.Star);
            gridFrCmp.ColumnDefinitions[7].Width = new GridLength(0.25, GridUnitType.Star);
            // Example: once column 4 is collapsed the stars sum to 4 + 0.25 + 1 + 0.25 + 1.25 + 1
            // + 4 = 11.75. The total column then gets 1.25 / 11.75, about 11 percent of the width
            // left after the two one-unit spacers.
            gridFrCmp.ColumnDefinitions[8].Width = new GridLength(1.25, GridUnitType.Star);
            gridFrCmp.ColumnDefinitions[9].Width = new GridLength(1.00);
            gridFrCmp.ColumnDefinitions[11].Width = new GridLength(1.00);

            for (int column = 0; column < 5; ++column)
            {
                // The four row frames and the extra frame fill columns 0 to 4 in list order.
                gridFrCmp.Children.Add(framesCmpResult[column], column, 0);
            }

            gridFrCmp.Children.Add(_lblMinus, 5, 0);
            gridFrCmp.Children.Add(framesCmpResult[5], 6, 0);
            gridFrCmp.Children.Add(_lblEq, 7, 0);
            gridFrCmp.Children.Add(framesCmpResult[6], 8, 0);
            if (App.ApiLevel < 23)
            {
                // With Android 5/S there is problem coloring the NewGame-Button on clicking it.
                // The problem can be solved with 'the lower layer'.
                gridFrCmp.Children.Add(lblNewGameLowerLayer, 10, 0);
            }
            gridFrCmp.Children.Add(_frNewGame, 10, 0);

            Grid.SetColumnSpan(_missedContentView, 4);
            // Spans columns 12 to 15; with no row set it stays in the top row.
            Grid.SetColumn(_missedContentView, 12);
            gridFrCmp.Children.Add(_missedContentView);

            // The game name and points caption span columns 0 to 8 of the caption row, and
            // _lblMissed sits under the missed view.
            Grid.SetColumnSpan(labelsPlaceHolder, 9);
            Grid.SetRow(labelsPlaceHolder, 1);
            gridFrCmp.Children.Add(labelsPlaceHolder);

            Grid.SetColumnSpan(_lblMissed, 4);
            Grid.SetRow(_lblMissed, 1);
            Grid.SetColumn(_lblMissed, 12);
            gridFrCmp.Children.Add(_lblMissed);
        }

        protected override async Task OpenSettingsAsync()
        {
            try
            {
                // Subscribes before the modal push so that messages the settings page sends while
                // open reach OnSettingsChanged. The Disappearing handler later removes both this
                // subscription and itself. Exceptions from creating or pushing the page are
                // swallowed.
                MessagingCenter.Subscribe<SettingsPageAndroid, string>(this, "WaitingForSettingsPage", OnSettingsChanged);

                SettingsPageAndroid settingsPage = new SettingsPageAndroid(FbColors, FontSizes);

                settingsPage.Disappearing += OnDisappearingSettingsPage;
                await Navigation.PushModalAsync(settingsPage);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Should unregister the event handlers</summary>
        private void OnDisappearingSettingsPage(object? sender, EventArgs e)
        {
            // The handler is attached in OpenSettingsAsync to a SettingsPageAndroid, which this
            // cast relies on.
            SettingsPageAndroid settingsPage = (sender as SettingsPageAndroid)!;

            // Unregister this handler.
            settingsPage.Disappearing -= OnDisappearingSettingsPage;
            MessagingCenter.Unsubscribe<SettingsPageAndroid, string>(this, "WaitingForSettingsPage");
        }

        /// <summary>
        /// Maps the received language name to a culture id, stores it, and switches
        /// AppTexts.Culture before RenewCulture so the renewed texts use the new culture. Fonts are
        /// then renewed, audio is reset and game settings reloaded. An exception at any step skips
        /// the remaining steps and is swallowed, leaving earlier steps applied.
        /// </summary>
        private void OnSettingsChanged(object sender, string newculture)
        {
            try
            {
                string newCultureId = Languages.GetCultureId(newculture);
                IUserSettings usersettings = DependencyService.Get<IUserSettings>();
                usersettings.SaveSelectedLanguage(newCultureId);
                AppTexts.Culture = new System.Globalization.CultureInfo(newCultureId);
                RenewCulture();

                RenewFontSizes();
                // Wenn man z.B. Sprache oder Schriftgröße wechselt, soll ein alter Sound nicht hängen bleiben.
                IAudioService audioservice = DependencyService.Get<IAudioService>();
                audioservice.Reset();

                RenewGameSettings(usersettings);
            }
            catch (Exception)
            {
            }
        }

        protected override Uri GetWriteReviewUri()
        {
            string androidappid = "com.evmenix.fourtwelve";
            // Builds the store details URI from the fixed package id.
            Uri result = new Uri($"https://play.google.com/store/apps/details?id={androidappid}");
            return result;
        }

        /// <summary>
        /// Repaints the page after a theme or settings change. The base runs first, then the color
        /// lists, the score labels, the row views and the missed view, followed by RestoreButtons
        /// and the row colors.
        /// </summary>
        protected override void RenewAppearance()
        {
            base.RenewAppearance();
            _frNewGame!.BorderColor = Settings.EnableAccessibility ? FbColors.Foreground : FbColors.Background;
            _frGrey!.BackgroundColor = FbColors.Background;

            GameVariant variant = GetCurrentVariant();

            foreach (Label lblforeground in _lblsForeground)
            {
                lblforeground.TextColor = FbColors.Foreground;
            }

            foreach (Frame framebackground in _framesForBackground)
            {
                framebackground.BackgroundColor = FbColors.Background;
            }

            foreach (Frame frameborder in _framesForBorder)
            {
                frameborder.BorderColor = FbColors.Foreground;
            }

            // All seven score labels get the background explicitly. Labels 5 and 6 also get
            // foreground text here, while labels 0 to 4 get their text color further down.
            _lblsPunkte![0]!.BackgroundColor = FbColors.Background;
            _lblsPunkte![1]!.BackgroundColor = FbColors.Background;
            _lblsPunkte![2]!.BackgroundColor = FbColors.Background;
            _lblsPunkte![3]!.BackgroundColor = FbColors.Background;
            _lblsPunkte![4]!.BackgroundColor = FbColors.Background;
            _lblsPunkte![5]!.BackgroundColor = FbColors.Background;
            _lblsPunkte![6]!.BackgroundColor = FbColors.Background;
            _lblsPunkte![6]!.TextColor = FbColors.Foreground;
            _lblsPunkte![5]!.TextColor = FbColors.Foreground;
            _btnNewGame!.TextColor = FbColors.Foreground;
            _btnNewGame!.BackgroundColor = FbColors.Background;

            for (int i = 0; i < Game.RowCount; ++i)
            {
                _rowViews![i].RenewAppearance();
            }

            _missedContentView!.RenewAppearance();

            // Besides restoring the missed view's buttons, this sets the extra score's visibility,
            // which the block below sets again.
            RestoreButtons();

            // Row frames and labels take the current variant's row colors, which may differ from
            // those used when they were built.
            for (int i = 0; i < Game.RowCount; ++i)
            {
                Color lblBorderColor = variant.RowModels[i].GetColor();
                Frame? frCur = _framesPunkte![i];
                if (frCur != null)
                {
                    frCur!.BorderColor = lblBorderColor;
                }
                Label? lblCur = _lblsPunkte![i];
                if (lblCur != null)
                {
                    lblCur!.TextColor = lblBorderColor;
                }
            }

            {
                Frame? frCur = _framesPunkte![4];
                if (frCur != null)
                {
                    frCur!.BorderColor = FbColors.Foreground;
                }
                Label? lblCur = _lblsPunkte![4];
                if (lblCur != null)
                {
                    lblCur!.TextColor = FbColors.Foreground;
                }
                // With the Zino extension the extra score is shown at one star; otherwise column 4
                // collapses to zero width and the remaining columns share the space.
                bool forextended = CurrentBoardComposition.Extension == GameExtension.Zino;
                _lblsPunkte![4]!.IsVisible = forextended;
                _framesPunkte![4]!.IsVisible = forextended;
                if (_extraPointsColDef != null)
                {
                    _extraPointsColDef!.Width = forextended ? new GridLength(1.0, GridUnitType.Star) : new GridLength(0);
                }
            }
        }

        protected override void ResetButtons()
        {
            base.ResetButtons();
            // Re-applies the extra score visibility after the base reset, since it depends on the
            // current board composition.
            bool forextended = CurrentBoardComposition.Extension == GameExtension.Zino;
            _lblsPunkte![4]!.IsVisible = forextended;
            _framesPunkte![4]!.IsVisible = forextended;
            if (_extraPointsColDef != null)
            {
                _extraPointsColDef!.Width = forextended ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
            }
        }

        protected override void RestoreButtons()
        {
            // Unlike ResetButtons this does not call the base, and it also restores the missed
            // view's buttons.
            bool forextended = CurrentBoardComposition.Extension == GameExtension.Zino;
            _lblsPunkte![4]!.IsVisible = forextended;
            _framesPunkte![4]!.IsVisible = forextended;
            if (_extraPointsColDef != null)
            {
                _extraPointsColDef!.Width = forextended ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
            }

            _missedContentView!.RestoreButtons();
        }

        /// <summary>
        /// Recomputes FontSizes and reapplies them: large for the score and operator labels, 1.2
        /// times large for the new-game emoji, medium for the captions. The loop dereferences every
        /// _lblsPunkte entry, so PopulatePointsRow must have filled each slot.
        /// </summary>
        private void RenewFontSizes()
        {
            FontSizes.Renew();

            double buttonfontsize = FontSizes.ButtonLarge;
            double mediumfontsize = FontSizes.ButtonMedium;

            for (int i = 0; i < _lblsPunkte.Length; ++i)
            {
                _lblsPunkte[i]!.FontSize = buttonfontsize;
            }
            _btnNewGame!.FontSize = buttonfontsize * 1.2;

            _lblMissed!.FontSize = mediumfontsize;
            _lblCurrentGame!.FontSize = mediumfontsize;
            _lblPu!.FontSize = mediumfontsize;

            _lblEq!.FontSize = buttonfontsize;
            _lblMinus!.FontSize = buttonfontsize;


            _missedContentView!.RenewFontSizes();
        }

        protected override void ResetMissedFields()
        {
            // Clears the missed fields through the missed view's ResetButtons.
            _missedContentView!.ResetButtons();
        }

    }
}
