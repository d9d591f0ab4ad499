/*
 * Drives the main-menu screen: a board preview the player can swipe between game models, extension
 * buttons that change that board, a slide-out hamburger menu, and overlay panes for the rules,
 * info and board rules. Every change to the previewed BoardComposition follows the same steps:
 * re-render the board, refresh the title label and buttons, then switch between the Play and Buy
 * frames. The view talks to the rest of the app through MessagingCenter, sending requests such as
 * PlayGame or BuyProduct and receiving action-sheet answers and board-rule changes. _currentMenuId
 * records which overlay is open and steers taps, cancel and label updates. BeforeAppearing is
 * meant to run before each showing, since it builds the ad area on first use and syncs the
 * extension controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using FourTwelve2.Resources;

namespace FourTwelve2 {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GameMenuView : ContentView {

        /// <summary>
        /// Number of GameModel values; swiping wraps modulo this count, and the board indicator
        /// uses it as its dot count.
        /// </summary>
        private readonly int _boardCount;
        /// <summary>
        /// Source of the variant drawn whenever the user's choice is Rnd, both on tap and on each
        /// BeforeAppearing.
        /// </summary>
        private RandomExtensionVariant _rndExtensionVariant;
        /// <summary>
        /// Product the Buy frame opens; null or empty means the current board needs no purchase and
        /// the Play frame is shown instead.
        /// </summary>
        private string _firstThingToBuy;
        /// <summary>
        /// Lazily cached answer to whether payments are possible; null means not asked yet, and
        /// Reset clears it so it is queried again.
        /// </summary>
        private bool? _userCanMakePayments;
        private List<MainMenuItem> _menuItems;
        private FontSizes _fontSizes;
        private FBColors _fbColors;
        private MessageBanner _msgBanner;
        private AdControlView _adControl;
        /// <summary>
        /// Raised by OnCancelClicked when the cancel button closes the menu, but not when it only
        /// closes the board rules pane.
        /// </summary>
        public EventHandler Canceled;
        private bool _hasNoPurchase;
        /// <summary>
        /// Id of the open menu item or overlay: 0 game, 3 play rules, 5 info, 6 board rules; ids 1,
        /// 2 and 4 never get stored here because they leave the menu.
        /// </summary>
        private int _currentMenuId;
        /// <summary>
        /// Set by EnsureAdFrame so that the banner and ad view are built only once.
        /// </summary>
        private bool _adFrameCreated;
        private bool _isAdsEnabled;

        /// <summary>
        /// Wires up the view in order: layout margins for notched screens, the board preview,
        /// button commands and sizes, the menu list, tap handlers, and finally the MessagingCenter
        /// subscriptions.
        /// </summary>
        public GameMenuView(GameSettings settings, FBColors fbColors, FontSizes fontSizes, BoardComposition boardComposition, GameVariants currentGameVariants) {
            _boardCount = Enum.GetValues(typeof(GameModel)).Length;
            CurrentGameVariants = currentGameVariants;

            InitializeComponent();

            // Both the field and the fbColors parameter are set to FBColors.Dark, so every later
            // use of fbColors in this constructor uses the dark scheme, not the caller's argument.
            _fbColors = fbColors = FBColors.Dark;
            _fontSizes = fontSizes;

            // Game block
            CancelBtn.Text = "⊗";
            CancelBtn.TextColor = Color.White;
            CancelBtn.FontSize = 28;
            CancelBtn.HorizontalOptions = LayoutOptions.End;
            CancelBtn.Padding = new Thickness(10, 14, 14, 0);

            DetailFrame.BackgroundColor = fbColors.Background;

            // The extra left and right insets are added to the existing margins and paddings of
            // each edge element, so content clears the screen cut-outs while keeping the XAML
            // spacing.
            var additionalMargin = DetermineAdditionalMargin();
            // The top of 58 matches the y position the overlay panes slide to, so overlays line up
            // with the board.
            BoardRenderer.Margin = new Thickness(0 + additionalMargin.Left, 58, 0, 0);
            var margin = FrameExt.Margin;
            FrameExt.Margin = new Thickness(0, 0, margin.Right + additionalMargin.Right, 0);
            margin = RulesFrame.Margin;
            RulesFrame.Margin = new Thickness(margin.Left + additionalMargin.Left, margin.Top, margin.Right + additionalMargin.Right, margin.Bottom);
            margin = BoardRulesFrame.Margin;
            BoardRulesFrame.Margin = new Thickness(margin.Left + additionalMargin.Left, margin.Top, margin.Right + additionalMargin.Right, margin.Bottom);
            margin = InfoFrame.Margin;
            InfoFrame.Margin = new Thickness(margin.Left + additionalMargin.Left, margin.Top, margin.Right + additionalMargin.Right, margin.Bottom);

            var padding = CancelBtn.Padding;
            CancelBtn.Padding = new Thickness(padding.Left, padding.Top, padding.Right + additionalMargin.Right, padding.Bottom);
            padding = MenuPane.Padding;
            MenuPane.Padding = new Thickness(padding.Left + additionalMargin.Left, padding.Top, padding.Right, padding.Bottom);
            padding = HamIcon.Padding;
            HamIcon.Padding = new Thickness(padding.Left + additionalMargin.Left, padding.Top, padding.Right, padding.Bottom);

            // Board composition
            _rndExtensionVariant = new RandomExtensionVariant(boardComposition.Variant);

            // The renderer gets a fresh BoardComposition filled by CopyFrom; all later model,
            // extension and variant changes in this view act on the renderer's instance.
            BoardRenderer.Settings = settings;
            BoardRenderer.FbColors = fbColors;
            BoardRenderer.FontSizes = fontSizes;
            BoardRenderer.BoardComposition = new BoardComposition().CopyFrom(boardComposition);
            BoardRenderer.RenderBoard();

            UpdateGameLabel();

            // Menu
            BuyLabelText.Text = AppTexts.BuyVerb;
            BuyLabelShadow.Text = BuyLabelText.Text;

            // Expansion variants
            BoardIndicator.Count = _boardCount;
            // The indicator position is the model's numeric value, so it assumes GameModel values
            // run from 0 to count minus 1.
            BoardIndicator.Position = (int)boardComposition.Model;

            // One shared command serves all six variant buttons; the CommandParameter tells
            // OnExtensionVariantToggled which choice was tapped.
            var cmd = new Command<ExtensionVariantChoice>(OnExtensionVariantToggled);
            BtnA.Command = cmd;
            BtnA.CommandParameter = ExtensionVariantChoice.A;
            BtnB.Command = cmd;
            BtnB.CommandParameter = ExtensionVariantChoice.B;
            BtnC.Command = cmd;
            BtnC.CommandParameter = ExtensionVariantChoice.C;
            BtnD.Command = cmd;
            BtnD.CommandParameter = ExtensionVariantChoice.D;
            BtnE.Command = cmd;
            BtnE.CommandParameter = ExtensionVariantChoice.E;
            BtnR.Command = cmd;
            BtnR.CommandParameter = ExtensionVariantChoice.Rnd;

            var btnFontSize = fontSizes.ButtonLarge;
            GameLabelText.FontSize = fontSizes.MenuGameLabel;
            GameLabelShadow.FontSize = fontSizes.MenuGameLabel;
            OdoBtn.FontSize = btnFontSize;
            BtnA.FontSize = btnFontSize;
            BtnB.FontSize = btnFontSize;
            BtnC.FontSize = btnFontSize;
            BtnD.FontSize = btnFontSize;
            BtnE.FontSize = btnFontSize;
            BtnR.FontSize = btnFontSize;

            // Runs after the font sizes are set; it restyles colors, corners and icon paths of the
            // buttons, and shifts the play triangle and label.
            InitAndroidButtonStyle();

            // Builds the menu list once and caches it in _menuItems; FindMenuById depends on it
            // existing, so this must come before any selection change.
            MenuView.ItemsSource = GetMenuItems();

            BoardRulesDialogView.Initialize(BoardRenderer.BoardComposition.PlayRules, fontSizes);

            // tap gesture recognizers
            GameLabel.GestureRecognizers.Add(
                new TapGestureRecognizer {
                    Command = new Command(OnGameLabelClicked)
                }
            );
            PlayFrame.GestureRecognizers.Add(
                new TapGestureRecognizer {
                    Command = new Command(OnPlayClicked),
                }
            );
            BuyFrame.GestureRecognizers.Add(
                new TapGestureRecognizer {
                    Command = new Command(OnBuyClicked)
                }
            );
            HamIcon.GestureRecognizers.Add(
                new TapGestureRecognizer {
                    Command = new Command(OnMenuClicked)
                }
            );
            // Tapping the knobs frame acts like menu id 6 and opens the board rules pane through
            // OnMenuItemClicked.
            KnobsFrame.GestureRecognizers.Add(
                new TapGestureRecognizer {
                    Command = new Command<int>(OnMenuItemClicked),
                    CommandParameter = 6
                }
            );
            // The invisible pane covers the shifted detail pane while the menu is open; tapping it
            // closes the menu.
            InvisiblePane.GestureRecognizers.Add(
                new TapGestureRecognizer {
                    Command = new Command(OnInvisiblePaneClicked)
                }
            );

            // Brings the extension and variant buttons in line with the board composition the view
            // was built with.
            UpdateExtensionButtonState();

            // On tablets the second grid row takes the remaining space instead of its XAML height.
            if (Device.Idiom == TargetIdiom.Tablet) {
                RootGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
            }

            // The answer to the action sheet sent in OnGameLabelClicked arrives here as the chosen
            // board name.
            MessagingCenter.Subscribe<FourTwelveBasePage, string>(this, "DisplayActionSheetAnswer", OnDisplaySheetClicked);
            // Keeps the title label current when the board rules dialog changes the play rules.
            MessagingCenter.Subscribe<BoardRulesDialogView, string>(this, "BoardRulesChanged", OnBoardRulesChanged);
        }

        /// <summary>
        /// Cached localized board names, indexed by GameModel value; RenewCulture clears it so it
        /// is rebuilt in the new language.
        /// </summary>
        private List<string> _boardNames;

        public GameSettings Settings { get; }

        public GameVariants CurrentGameVariants { get; }

        /// <summary>
        /// Returns the menu to the game item, forgets the cached purchase state, refreshes the
        /// label and shows the next ad or banner message.
        /// </summary>
        public void Reset() {
            MainMenuItem item;

            item = FindMenuById(_currentMenuId);
            if (item != null)
                item.IsSelected = false;

            _currentMenuId = 0;
            _firstThingToBuy = null;
            _userCanMakePayments = null;
            // Id 0 is always in the menu list, so this lookup finds an item.
            item = FindMenuById(_currentMenuId);
            item.IsSelected = true;

            UpdateGameLabel();
            LoadNextAd();
        }

        private void LoadNextAd() {
            _msgBanner?.ShowMessage();
            _adControl?.NextAd();
        }

        /// <summary>
        /// Applies one look to the listed buttons: the extension frame's background, a blue text
        /// color and small rounded corners, then sets exceptions for cancel and the round extension
        /// buttons.
        /// </summary>
        private void InitAndroidButtonStyle() {
            // Color scheme
            Button[] buttons = { BtnA, BtnB, BtnC, BtnD, BtnE, BtnR, CancelBtn, OdoBtn, ZinoBtn };
            Color bg = FrameExt.BackgroundColor;
            Color fg = Color.FromHex("#0a84ff");
            foreach (var button in buttons) {
                button.BackgroundColor = bg;
                button.TextColor = fg;
                button.CornerRadius = 6;
            }
            CancelBtn.TextColor = Color.White;
            CancelBtn.BackgroundColor = Color.Black;

            OdoBtn.CornerRadius = 20;
            OdoBtn.Padding = new Thickness(0);
            ZinoBtn.CornerRadius = 20;
            ZinoBtn.Padding = new Thickness(0);

            HamIconPath.Data = (PathGeometry)new PathGeometryConverter().ConvertFromInvariantString("M0 3L20 3M0 9L20 9M0 15L20 15");
            // A triangle from (10,10) down to (10,62) and across to (50,36); the translations
            // below undo its 10-unit offset.
            PlayTriangle.Data = (PathGeometry)new PathGeometryConverter().ConvertFromInvariantString("M10 10L10 62 50 36z");
            PlayTriangle.TranslationX -= 10;
            PlayTriangle.TranslationY -= 10;
            PlayFrame.TranslationX -= 10;
            GameLabel.TranslationX -= 20;
        }

        #region Methods

        /// <summary>
        /// Forwarded to the message banner if it exists; EnsureAdFrame copies the value when the
        /// banner is first built.
        /// </summary>
        public bool IsAdsEnabled {

            get { return _isAdsEnabled; }

            set {
                _isAdsEnabled = value;
                if (_msgBanner != null)
                    _msgBanner.IsAdsEnabled = value;
            }
        }
        /// <summary>
        /// Acts only on a change from true to false: the banner learns the new state and, if ads
        /// are disabled, the ad view is disconnected and the banner takes over the ad frame. Any
        /// exception there is swallowed, so the flag still changes.
        /// </summary>
        public bool HasNoPurchase {

            get { return _hasNoPurchase; }

            set {
                if (value == _hasNoPurchase)
                    return;

                if (_hasNoPurchase) {
                    _hasNoPurchase = value;
                    try {
                        if (_msgBanner != null)
                            _msgBanner.HasNoPurchase = value;
                        if (!IsAdsEnabled) {
                            _adControl.Disconnect();
                            AdFrame.Content = null;
                            AdFrame.Content = _msgBanner;
                        }
                    }
                    catch (Exception) { }
                }
                else {
                    _hasNoPurchase = value;
                }
            }
        }

        /// <summary>
        /// Creates the menu items once; the German names are immediately replaced by localized
        /// texts in UpdateMenuTexts. Id 2 has no entry, so its review case is never reached from
        /// the list.
        /// </summary>
        private List<MainMenuItem> GetMenuItems() {
            if (_menuItems == null) {
                var fontSize = _fontSizes.MenuItem;
                var cmd = new Command<int>(OnMenuItemClicked);
                _menuItems = new List<MainMenuItem> {
                    new MainMenuItem{ Id=0, Name = "Spiel", TapCommand=cmd, CommandParameter=0, FontSize=fontSize, IsSelected=true },
                    new MainMenuItem{ Id=1, Name = "Erweiterungen", TapCommand=cmd, CommandParameter=1, FontSize=fontSize },
                    new MainMenuItem{ Id=3, Name = "Spielregeln", TapCommand=cmd, CommandParameter=3, FontSize=fontSize },
                    new MainMenuItem{ Id=4, Name = "Einstellungen", TapCommand=cmd, CommandParameter=4, FontSize=fontSize },
                    new MainMenuItem{ Id=5, Name = "Folge uns", TapCommand=cmd, CommandParameter=5, FontSize=fontSize }
                };
                UpdateMenuTexts();
            }
            return _menuItems;
        }

        /// <summary>
        /// Rewrites each item's name from AppTexts with a leading symbol; Name raises
        /// PropertyChanged, so the bound list updates when the culture changes.
        /// </summary>
        private void UpdateMenuTexts() {
            var enumerator = _menuItems.GetEnumerator();
            while (enumerator.MoveNext()) {
                var item = enumerator.Current;
                switch (item.Id) {
                    case 0: // Play game
                        item.Name = $"🎮 {AppTexts.PlayMenu}";
                        break;
                    case 1: // Extensions
                        item.Name = $"🛒 {AppTexts.InAppPurchasesTitle}";
                        break;
                    case 2: // Review
                        item.Name = $"⭐ {AppTexts.WriteReviewMenu}";
                        break;
                    case 3: // Rules
                        item.Name = $"📖 {AppTexts.ManualMenu}";
                        break;
                    case 4: // Settings
                        item.Name = $"⚙\uFE0F {AppTexts.SettingsMenu}";
                        break;
                    case 5: // Info
                        item.Name = $"ⓘ {AppTexts.InfoMenu}";
                        break;
                }
            }

        }

        /// <summary>
        /// Linear search of the five menu items; returns null for ids with no entry, such as 2 and
        /// 6.
        /// </summary>
        private MainMenuItem FindMenuById(int id) {
            MainMenuItem item;

            var enumerator = _menuItems.GetEnumerator();
            while (enumerator.MoveNext()) {
                item = enumerator.Current;
                if (item.Id == id) {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Handles menu taps and the knobs frame. Tapping the open item just closes the menu, or
        /// the board rules pane for 6. Otherwise the old item is deselected, the old view hidden
        /// and the new one shown.
        /// </summary>
        private async void OnMenuItemClicked(int parameter) {
            var prevMenuId = _currentMenuId;

            if (prevMenuId == parameter) {
                // selection is unchanged
                if (parameter == 6) {
                    await HideBoardRulesDialogAsync();
                }
                else
                    await HideInvisiblePane();
                return;
            }

            // menu item is changed
            MainMenuItem item;

            // When moving to 6 no item is selected afterwards, since 6 has no menu entry;
            // HideBoardRulesDialogAsync later reselects item 0.
            item = FindMenuById(prevMenuId);
            if (item != null)
                item.IsSelected = false;


            if (parameter == 0) {
                _currentMenuId = parameter;
                await HideView(prevMenuId);
            }
            else if (parameter == 1) { // Purchase 
                // The menu entry opens the product page with no preselected product, unlike the
                // Buy frame which passes _firstThingToBuy.
                _firstThingToBuy = null;
                await HideView(prevMenuId);
                await GotoProductPage(null);
            }
            else if (parameter == 2) { // App review
                await HideView(prevMenuId);
                // Ids 1, 2 and 4 leave _currentMenuId unchanged, so the lookup at the end
                // reselects the item that was active before.
                MessagingCenter.Send<GameMenuView, string>(this, "ExitMainMenu", "WriteReview");
            }
            else if (parameter == 3) { // Play rules
                _currentMenuId = parameter;
                // Hiding the old view and sliding in the rules run together.
                await Task.WhenAll(HideView(prevMenuId), ShowGameRulesAsync());
            }
            else if (parameter == 4) {
                await HideView(prevMenuId);
                MessagingCenter.Send<GameMenuView, string>(this, "ExitMainMenu", "ShowSettings");
            }
            else if (parameter == 5) {
                _currentMenuId = parameter;
                await Task.WhenAll(HideView(prevMenuId), ShowInfoDialogAsync());
            }
            else if (parameter == 6) {
                _currentMenuId = parameter;
                await Task.WhenAll(HideView(prevMenuId), ShowBoardRulesDialogAsync());
            }
            else {
                // Any unknown id falls back to the game view.
                _currentMenuId = 0;
                await HideView(prevMenuId);
            }

            item = FindMenuById(_currentMenuId);
            if (item != null)
                item.IsSelected = true;
        }

        /// <summary>
        /// Closes whatever the given id had opened; for 0 that is only the slide-out menu, and ids
        /// 1, 2 and 4 need nothing.
        /// </summary>
        private async Task HideView(int menuId) {
            switch (menuId) {
                case 0:
                    await HideInvisiblePane();
                    break;
                case 3:
                    UpdateGameLabel();
                    await HideGameRulesAsync();
                    break;
                case 5:
                    UpdateGameLabel();
                    await HideInfoDialogAsync();
                    break;
                case 6:
                    UpdateGameLabel();
                    await HideBoardRulesDialogAsync();
                    break;
            }
        }

        private async Task ShowGameRulesAsync() {
            // Moves the pane below the visible area at once while the menu closes, so the
            // following animation slides it up from the bottom.
            await Task.WhenAll(RulesView.TranslateTo(0, DetailPane.Height, 0), HideInvisiblePane());

            GameRules.UpdateText();

            RulesView.IsVisible = true;
            GameLabelText.Text = AppTexts.ManualMenu;
            GameLabelShadow.Text = GameLabelText.Text;

            // slide in
            await RulesView.TranslateTo(0, 58, 250);
        }

        private async Task ShowInfoDialogAsync() {
            await Task.WhenAll(InfoView.TranslateTo(0, DetailPane.Height, 0), HideInvisiblePane());

            InfoDialogView.UpdateText();

            InfoView.IsVisible = true;
            GameLabelText.Text = AppTexts.InfoMenu;
            GameLabelShadow.Text = GameLabelText.Text;

            // slide in
            await InfoView.TranslateTo(0, 58, 250);
        }

        private async Task ShowBoardRulesDialogAsync() {
            await Task.WhenAll(BoardRulesView.TranslateTo(0, DetailPane.Height, 0), HideInvisiblePane());

            BoardRulesDialogView.UpdateText();
            BoardRulesView.IsVisible = true;

            // The label shows only the title while the rules are at their defaults, else the title
            // plus a short summary of the changed rules.
            if (BoardRenderer.BoardComposition.PlayRules.HasDefaultValues())
                GameLabelText.Text = AppTexts.TitleBoardRules;
            else
                GameLabelText.Text = $"{AppTexts.TitleBoardRules} / {BoardRenderer.BoardComposition.PlayRules.ToGameLabel()}";
            GameLabelShadow.Text = GameLabelText.Text;

            // slide in
            await BoardRulesView.TranslateTo(0, 58, 250);
        }

        private async Task HideGameRulesAsync() {
            // Hidden first, then put back at its start position with no animation.
            RulesView.IsVisible = false;
            await Task.WhenAll(RulesView.TranslateTo(0, 0, 0), HideInvisiblePane());
            UpdateGameLabel();
        }

        private async Task HideInfoDialogAsync() {
            InfoView.IsVisible = false;
            await Task.WhenAll(InfoView.TranslateTo(0, 0, 0), HideInvisiblePane());
            UpdateGameLabel();
        }

        private async Task HideBoardRulesDialogAsync() {
            // Unlike the other panes this one slides down out of view over 250 ms before it is
            // hidden.
            await Task.WhenAll(BoardRulesView.TranslateTo(0, DetailPane.Height, 250), HideInvisiblePane());
            BoardRulesView.IsVisible = false;
            // Closing the board rules always returns to the game view, whoever called it.
            _currentMenuId = 0;
            UpdateGameLabel();
            var item = FindMenuById(_currentMenuId);
            if (item != null)
                item.IsSelected = true;
        }

        private async void OnInvisiblePaneClicked(object obj) {
            await HideInvisiblePane();
        }

        /// <summary>
        /// InputTransparent doubles as the "menu closed" flag: when true the pane is already hidden
        /// and nothing happens.
        /// </summary>
        private async Task HideInvisiblePane() {
            if (InvisiblePane.InputTransparent)
                return;

            await Task.WhenAll(
                DetailPane.TranslateTo(0, 0, 200),
                InvisiblePane.TranslateTo(0, 0, 100)
            );

            // Makes taps pass through the pane again once the detail pane is back in place.
            InvisiblePane.InputTransparent = true;
        }

        private async void OnMenuClicked(object obj) {
            await ShowMenuAsync();
        }

        /// <summary>
        /// Closes the board rules pane first, then shifts the detail and invisible panes right by
        /// the menu width to uncover the menu.
        /// </summary>
        private async Task ShowMenuAsync() {
            if (_currentMenuId == 6) {
                await HideBoardRulesDialogAsync();
            }

            double width = MenuPane.Width;
            await Task.WhenAll(
                DetailPane.TranslateTo(width, 0, 200),
                InvisiblePane.TranslateTo(width, 0, 100)
            );

            // From now on the invisible pane catches taps, which close the menu.
            InvisiblePane.InputTransparent = false;
        }

        /// <summary>
        /// Builds the ad area on first call: an ad control if ads are allowed and the ads service
        /// may show a banner, otherwise the message banner alone. Later calls do nothing.
        /// </summary>
        private void EnsureAdFrame() {
            if (!_adFrameCreated) {
                _adFrameCreated = true;
                _msgBanner = new MessageBanner(_fbColors) {
                    IsAdsEnabled = IsAdsEnabled,
                    HasNoPurchase = HasNoPurchase
                };
                if (HasNoPurchase || IsAdsEnabled) {
                    if (DependencyService.Get<IAdsService>().MayPresentAds(AdType.Banner)) {
                        // Tablets get a 728 by 90 banner with 10 units of top padding; other
                        // devices 640 by 60.
                        bool onIpad = (Device.Idiom == TargetIdiom.Tablet);
                        int adHeight = 60;
                        int adWidth = 640;
                        if (onIpad) {
                            adWidth = 728;
                            adHeight = 90;
                        }
                        AdFrame.Content = _adControl = new AdControlView(_msgBanner) {
                            MinimumWidthRequest = adWidth,
                            HeightRequest = adHeight,
                            BackgroundColor = _fbColors.Background
                        };
                        if (onIpad) {
                            AdFrame.Padding = new Thickness(0, 10, 0, 0);
                        }
                        // The ad control wraps the banner, so the message-only path below is
                        // skipped.
                        return;
                    }
                }
                _msgBanner.ShowMessage();
                AdFrame.Content = _msgBanner;
            }
        }

        /// <summary>
        /// Sends the renderer's board composition, with the chosen model, extension, variant and
        /// rules, to start a game.
        /// </summary>
        private void OnPlayClicked(object obj) {
            MessagingCenter.Send<GameMenuView, BoardComposition>(this, "PlayGame", BoardRenderer.BoardComposition);
        }

        private async void OnBuyClicked(object obj) {
            await GotoProductPage(_firstThingToBuy);
        }

        /// <summary>
        /// Closes the menu, then asks for a purchase or for the "purchases disabled" notice
        /// depending on whether the user can pay.
        /// </summary>
        private async Task GotoProductPage(string thingToBuy) {
            await HideInvisiblePane();

            // The ?? runs the payment check only while the cache is null and stores its result in
            // the same expression; later calls reuse the stored value until Reset.
            var userCanMakePayments = _userCanMakePayments ?? (bool)(_userCanMakePayments = FourTwelveBasePage.UserCanMakePayments());
            if (userCanMakePayments) {
                MessagingCenter.Send<GameMenuView, string>(this, "BuyProduct", thingToBuy);
            }
            else {
                MessagingCenter.Send<GameMenuView>(this, "DisplayInAppPurchaseDisabled");
            }
        }

        /// <summary>
        /// Asks the game variants which product the current board still needs; a non-empty answer
        /// shows the cart and Buy frames and hides Play, otherwise the reverse.
        /// </summary>
        private async Task UpdateBuyStateAsync() {
            _firstThingToBuy= CurrentGameVariants.FirstThingToBuyOrDefault(BoardRenderer.BoardComposition);
             if (!string.IsNullOrEmpty(_firstThingToBuy)) {
                // Fades run while the frames may still be hidden; visibility is switched only
                // after the fades finish.
                await Task.WhenAll(CartFrame.FadeTo(1, 150), BuyFrame.FadeTo(1, 150), PlayFrame.FadeTo(0, 250));
                CartFrame.IsVisible = true;
                BuyFrame.IsVisible = true;
                PlayFrame.IsVisible = false;
            }
            else {
                await Task.WhenAll(CartFrame.FadeTo(0, 250), BuyFrame.FadeTo(0, 250), PlayFrame.FadeTo(1, 150));
                BuyFrame.IsVisible = false;
                CartFrame.IsVisible = false;
                PlayFrame.IsVisible = true;
            }
        }
        /// <summary>
        /// Sets the title for the game, play rules or board rules view; for any other id the text
        /// is left as is, and the shadow copy is synced in every case.
        /// </summary>
        private void UpdateGameLabel() {
            switch (_currentMenuId) {
                case 0: // Game
                    var strVar = BoardRenderer.BoardComposition.ToString();
                    GameLabelText.Text = strVar;
                    break;
                case 3: // Play rules
                    GameLabelText.Text = AppTexts.ManualMenu;
                    break;
                case 6: // Board rules
                    if (BoardRenderer.BoardComposition.PlayRules.HasDefaultValues())
                        GameLabelText.Text = AppTexts.TitleBoardRules;
                    else
                        GameLabelText.Text = $"{AppTexts.TitleBoardRules} / {BoardRenderer.BoardComposition.PlayRules.ToGameLabel()}";
                    break;
            }
            GameLabelShadow.Text = GameLabelText.Text;
        }

        /// <summary>
        /// Reapplies the large button font size after font settings change, including in the rules
        /// and info views.
        /// </summary>
        internal void RenewAppearance() {
            double btnFontSize = _fontSizes.ButtonLarge;
            OdoBtn.FontSize = btnFontSize;
            BtnA.FontSize = btnFontSize;
            BtnB.FontSize = btnFontSize;
            BtnC.FontSize = btnFontSize;
            BtnD.FontSize = btnFontSize;
            BtnE.FontSize = btnFontSize;
            BtnR.FontSize = btnFontSize;
            GameRules.RenewAppearance();
            InfoDialogView.RenewAppearance();
        }

        /// <summary>
        /// Clearing the board names makes the next label tap rebuild them; until then
        /// OnDisplaySheetClicked ignores answers, since it needs the list.
        /// </summary>
        internal void RenewCulture() {
            _boardNames = null;
            UpdateGameLabel();
            UpdateMenuTexts();
            UpdateRulesText();
            InfoDialogView.UpdateText();
            BoardRulesDialogView.UpdateText();

            _msgBanner?.RenewCulture();
            BuyLabelText.Text = AppTexts.BuyVerb;
            BuyLabelShadow.Text = BuyLabelText.Text;
        }

        private void UpdateRulesText() {
            GameRules.UpdateText();
        }

        #endregion

        #region Private Types

        /// <summary>
        /// Bindable row of the slide-out menu; selection is shown by aligning the row's content to
        /// the end.
        /// </summary>
        sealed class MainMenuItem : INotifyPropertyChanged {

            bool isSelected;
            string name;

            public int Id { get; set; }

            public string Name {
                get { return name; }
                set {
                    if (name != value) {
                        name = value;
                        RaiseChanged(nameof(Name));
                    }
                }
            }

            public Command TapCommand { get; set; }

            public int CommandParameter { get; set; }

            public bool IsSelected {
                get { return isSelected; }
                set {
                    if (isSelected != value) {
                        isSelected = value;
                        // Only HorizontalOp is announced, since the layout binds to it rather than
                        // to IsSelected.
                        RaiseChanged(nameof(HorizontalOp));
                    }
                }
            }

            public LayoutOptions HorizontalOp => (IsSelected) ? LayoutOptions.End : LayoutOptions.Start;

            public double FontSize { get; internal set; }

            public event PropertyChangedEventHandler PropertyChanged;

            void RaiseChanged(string propName) {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion

        #region Board Name

        /// <summary>
        /// Matches the chosen name against the cached list and uses its index as the GameModel
        /// value, so the list order must follow the enum values. If several names match, the last
        /// one wins.
        /// </summary>
        private async void OnDisplaySheetClicked(FourTwelveBasePage page, string action) {

            if (string.IsNullOrEmpty(action) || _boardNames == null)
                return;

            GameModel? targetModel = null;
            for (int n = 0; n < _boardNames.Count; n++) {
                if (_boardNames[n] == action)
                    targetModel = (GameModel)n;
            }

            // An answer that matches no name, or an index outside the enum, leaves the board
            // unchanged.
            if (targetModel.HasValue && Enum.IsDefined(typeof(GameModel), targetModel.Value)) {
                await AnimateBoardTo(targetModel.Value, SwipeDirection.Up);
            }

        }

        private void OnBoardRulesChanged(BoardRulesDialogView view, string dummy) {
            UpdateGameLabel();
        }

        /// <summary>
        /// The board picker is only offered in the game view.
        /// </summary>
        private void OnGameLabelClicked(object obj) {
            if (_currentMenuId == 0) {
                var items = GetBoardNames();
                MessagingCenter.Send<GameMenuView, List<string>>(this, "DisplayActionSheetQuestion", items);
            }
        }

        private List<string> GetBoardNames() {
            if (_boardNames != null)
                return _boardNames;

            var names = new List<string>();
            // Enum.GetValues returns the values sorted by number, so index n of the list holds
            // model n when values start at 0 and have no gaps.
            foreach (GameModel model in Enum.GetValues(typeof(GameModel))) {
                var name = GameVariants.GetName(model);
                names.Add(name);
            }
            return _boardNames = names;
        }

        #endregion


        #region Board swiping
        /// <summary>
        /// Down goes to the previous model, any other direction to the next, wrapping at both ends.
        /// With 5 models, Down from 0 gives -1, plus 5 is 4, and 4 mod 5 is 4; Up from 4 gives 5
        /// mod 5, which is 0.
        /// </summary>
        private async void OnBoardSwiped(object sender, SwipedEventArgs e) {
            var direction = e.Direction;
            var step = (direction == SwipeDirection.Down) ? -1 : 1;
            var value = (int)BoardRenderer.BoardComposition.Model + step;
            if (value < 0)
                value += _boardCount;
            GameModel nextModel = (GameModel)(value % _boardCount);

            await AnimateBoardTo(nextModel, direction);
        }

        /// <summary>
        /// Slides the board out in the swipe direction while fading it, switches the model, places
        /// it on the opposite side at once, then slides it back to 0. For Up, height is positive:
        /// out to -height, jump to +height, back in.
        /// </summary>
        private async Task AnimateBoardTo(GameModel nextModel, SwipeDirection direction) {
            int upDown = (direction == SwipeDirection.Down) ? -1 : 1;
            var height = BoardRenderer.Height * upDown;

            // Buy, cart and play frames fade to 0 here; UpdateBuyStateAsync below fades in
            // whichever one fits the new board.
            await Task.WhenAll(
                GameLabel.FadeTo(0.2, 200),
                BuyFrame.FadeTo(0, 200),
                CartFrame.FadeTo(0, 200),
                PlayFrame.FadeTo(0, 200),
                BoardRenderer.TranslateTo(0, -height, 250),
                BoardRenderer.FadeTo(0, 250)
            );

            BoardRenderer.BoardComposition.Model = nextModel;
            BoardRenderer.RenderBoard();
            UpdateGameLabel();
            BoardIndicator.Position = (int)nextModel;

            await Task.WhenAll(
                BoardRenderer.TranslateTo(0, height, 0),
                BoardRenderer.FadeTo(1, 0)
            );

            await Task.WhenAll(
                UpdateBuyStateAsync(),
                BoardRenderer.TranslateTo(0, 0, 250),
                GameLabel.FadeTo(1, 200)
            );
        }

        /// <summary>
        /// The flag is read before HideView, because hiding the board rules resets _currentMenuId
        /// to 0.
        /// </summary>
        private async void OnCancelClicked(object sender, EventArgs e) {
            bool isBoardRulesOpen = _currentMenuId == 6;

            await HideView(_currentMenuId);
            if (!isBoardRulesOpen) {
                Canceled?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Extension mechanism

        /// <summary>
        /// Toggles the Con2 extension: from Con2 or Zino it goes back to None, otherwise it turns
        /// Con2 on. Turning it on sets the variant to A if the choice still holds the enum's zero
        /// value.
        /// </summary>
        private async void Odo_Clicked(object sender, EventArgs e) {
            GameExtension extension;
            switch (BoardRenderer.BoardComposition.Extension) {
                case GameExtension.Con2:
                case GameExtension.Zino:
                    extension = GameExtension.None;
                    OdoBtn.IsVisible = true;
                    ZinoBtn.IsVisible = true;
                    break;
                case GameExtension.None:
                default:
                    extension = GameExtension.Con2;
                    if (BoardRenderer.BoardComposition.UserChoiceVariant == 0) {
                        BoardRenderer.BoardComposition.UserChoiceVariant = ExtensionVariantChoice.A;
                        BoardRenderer.BoardComposition.Variant = ExtensionVariant.A;
                    }
                    ZinoBtn.IsVisible = false;
                    break;
            }
            BoardRenderer.BoardComposition.Extension = extension;

            BoardRenderer.RenderBoard();
            UpdateGameLabel();
            UpdateExtensionButtonState();
            await Task.WhenAll(UpdateExtensionButtonDisplayAsync(), UpdateBuyStateAsync());
        }

        /// <summary>
        /// Same toggle as Odo_Clicked but for the Zino extension, hiding the Odo button while Zino
        /// is active.
        /// </summary>
        private async void Zino_Clicked(object sender, EventArgs e) {
            GameExtension extension;
            switch (BoardRenderer.BoardComposition.Extension) {
                case GameExtension.Con2:
                case GameExtension.Zino:
                    extension = GameExtension.None;
                    OdoBtn.IsVisible = true;
                    ZinoBtn.IsVisible = true;
                    break;
                case GameExtension.None:
                default:
                    extension = GameExtension.Zino;
                    if (BoardRenderer.BoardComposition.UserChoiceVariant == 0) {
                        BoardRenderer.BoardComposition.UserChoiceVariant = ExtensionVariantChoice.A;
                        BoardRenderer.BoardComposition.Variant = ExtensionVariant.A;
                    }
                    OdoBtn.IsVisible = false;
                    break;
            }
            BoardRenderer.BoardComposition.Extension = extension;

            BoardRenderer.RenderBoard();
            UpdateGameLabel();
            UpdateExtensionButtonState();
            await Task.WhenAll(UpdateExtensionButtonDisplayAsync(), UpdateBuyStateAsync());
        }

        /// <summary>
        /// A repeated tap on the active fixed variant does nothing, while Rnd draws a new random
        /// variant on every tap.
        /// </summary>
        private async void OnExtensionVariantToggled(ExtensionVariantChoice variant) {
            if (BoardRenderer.BoardComposition.UserChoiceVariant == variant && variant != ExtensionVariantChoice.Rnd) {
                return;
            }

            BoardRenderer.BoardComposition.UserChoiceVariant = variant;

            if (variant == ExtensionVariantChoice.Rnd) {
                BoardRenderer.BoardComposition.Variant = _rndExtensionVariant.NextExtensionVariant();
            }
            else {
                // The cast converts by numeric value, so choices A to E must have the same numbers
                // as the matching ExtensionVariant values.
                BoardRenderer.BoardComposition.Variant = (ExtensionVariant)variant;
            }

            BoardRenderer.RenderBoard();
            UpdateGameLabel();
            UpdateExtensionButtonState();
            await UpdateBuyStateAsync();
        }

        /// <summary>
        /// With no extension the variant buttons slide right by the frame width plus 100, which
        /// puts them out of view; otherwise they slide back to 0.
        /// </summary>
        private async Task UpdateExtensionButtonDisplayAsync() {
            if (BoardRenderer.BoardComposition.Extension == GameExtension.None) {
                await Task.WhenAll(VariantButtons.TranslateTo(FrameExt.Width + 100, 0, 200), UpdateBuyStateAsync());
            }
            else {
                await Task.WhenAll(VariantButtons.TranslateTo(0, 0, 200), UpdateBuyStateAsync());
            }
        }

        /// <summary>
        /// Highlights the active extension button and hides the other one; with no extension both
        /// show unhighlighted. Then it marks exactly the variant button for the current choice.
        /// </summary>
        private void UpdateExtensionButtonState() {
            switch (BoardRenderer.BoardComposition.Extension) {
                case GameExtension.Con2:
                    OdoBtn.BorderWidth = 3;
                    OdoBtn.FontAttributes = FontAttributes.Bold;
                    OdoBtn.BackgroundColor = Color.Gainsboro;
                    OdoBtn.IsVisible = true;
                    ZinoBtn.IsVisible = false;
                    break;
                case GameExtension.Zino:
                    ZinoBtn.BorderWidth = 3;
                    ZinoBtn.FontAttributes = FontAttributes.Bold;
                    ZinoBtn.BackgroundColor = Color.Gainsboro;
                    ZinoBtn.IsVisible = true;
                    OdoBtn.IsVisible = false;
                    break;
                case GameExtension.None:
                default:
                    OdoBtn.BorderWidth = 1;
                    OdoBtn.FontAttributes = FontAttributes.None;
                    OdoBtn.BackgroundColor = Color.Transparent;
                    ZinoBtn.BorderWidth = 1;
                    ZinoBtn.FontAttributes = FontAttributes.None;
                    ZinoBtn.BackgroundColor = Color.Transparent;
                    ZinoBtn.IsVisible = true;
                    OdoBtn.IsVisible = true;
                    break;
            }

            var choice = BoardRenderer.BoardComposition.UserChoiceVariant;

            SetButtonActive(BtnA, (choice == ExtensionVariantChoice.A));
            SetButtonActive(BtnB, (choice == ExtensionVariantChoice.B));
            SetButtonActive(BtnC, (choice == ExtensionVariantChoice.C));
            SetButtonActive(BtnD, (choice == ExtensionVariantChoice.D));
            SetButtonActive(BtnE, (choice == ExtensionVariantChoice.E));
            SetButtonActive(BtnR, (choice == ExtensionVariantChoice.Rnd));
        }

        /// <summary>
        /// Active buttons get a 3-unit border and bold text; inactive ones a 1-unit border and
        /// normal text.
        /// </summary>
        private void SetButtonActive(Button btn, bool active) {
            if (active) {
                btn.BorderWidth = 3;
                btn.FontAttributes = FontAttributes.Bold;
            }
            else {
                btn.BorderWidth = 1;
                btn.FontAttributes = FontAttributes.None;
            }
        }
        #endregion

        #region BeforeAppearing

        /// <summary>
        /// IsAdsEnabled is set before HasNoPurchase because the HasNoPurchase setter reads it, and
        /// both come before EnsureAdFrame, which copies them into the banner.
        /// </summary>
        internal async Task BeforeAppearing(bool hasNoPurchase, bool isAdsEnabled) {
            IsAdsEnabled = isAdsEnabled;
            HasNoPurchase = hasNoPurchase;
            EnsureAdFrame();

            // Expansion variants
            UpdateExtensionButtonState();
            await UpdateExtensionButtonDisplayAsync();

            var comp = BoardRenderer.BoardComposition;
            if (comp.Extension != GameExtension.None) {
                // With a random choice a new variant is drawn each time the view appears, and the
                // board is redrawn.
                if (comp.UserChoiceVariant == ExtensionVariantChoice.Rnd) {
                    BoardRenderer.BoardComposition.Variant = _rndExtensionVariant.NextExtensionVariant();
                    BoardRenderer.RenderBoard();
                    UpdateGameLabel();
                }
            }
        }
        #endregion

        #region Cut corners
        /// <summary>
        /// Asks for an extra 32 on the left and 30 on the right, applied only where the device
        /// utilities detect a notched iPhone.
        /// </summary>
        private Thickness DetermineAdditionalMargin() {
            return DeviceUtils.GetAdditionalMarginOnIPhoneWithNotch(new Thickness(32, 0, 30, 0));
        }

        #endregion
    }
}
