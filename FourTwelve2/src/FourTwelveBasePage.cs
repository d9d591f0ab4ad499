/*
 * Builds on ContentPage in two stages. The constructor applies settings, restores the saved game
 * and subscribes to the menu and ad messages. OnStart then checks purchases and has the subclass
 * build its layout through the abstract methods before anything is drawn. Each tap goes through
 * OnFieldTapped to GameEngine.PlayStep, and the rows, points, sound and screen lock are then
 * refreshed from the engine's state. OnSleep stores the game in Application.Current.Properties,
 * where RestoreGame finds it when the page is next constructed. Everything acts on player 0 of the
 * engine.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Essentials;
using Xamarin.Forms;

using FourTwelve2.Resources;

namespace FourTwelve2
{
    /// <summary>
    /// The game page without its layout. It plays each field tap through the engine and keeps the
    /// rows, misses, points and sounds in step, saves and restores the game, shows the new game
    /// menu and answers its messages, and runs purchases, ads, statistics and the review prompt.
    /// The layout is built at start, after the subclass is constructed.
    /// </summary>
    public abstract class FourTwelveBasePage : ContentPage, IStandardPage
    {
        /// <summary>
        /// Keys in Application.Current.Properties: OnSleep writes them and RestoreGame reads them.
        /// </summary>
        private const string GameStateKey = "GameState";
        private const string HidePointsKey = "HidePoints";

        protected readonly GameEngine _engine = new GameEngine();
        /// <summary>
        /// The parameter is a field code. The hundreds digit is the row, 1 to 4, and the rest is
        /// the number, 0 to 11; the misses are 900 plus their index.
        /// </summary>
        protected readonly ICommand _command;
        /// <summary>
        /// While true, the row, extra and missed labels stay empty and the total shows Eye. The
        /// value survives sleep through HidePointsKey.
        /// </summary>
        protected bool _hidePoints;
        /// <summary>
        /// These stay null until the subclass assigns them. ShowGame, UpdatePoints and RenewCulture
        /// dereference them with !, so they must be set before ShowGame runs in OnStart.
        /// </summary>
        protected Label? _lblPu;
        protected Label? _lblCurrentGame;
        protected Label? _lblEq;
        protected Label? _lblMinus;
        protected Label? _lblMissed;

        /// <summary>Rows 0 to 3, extra points, misses and total.</summary>
        protected readonly Label?[] _lblsPunkte = new Label?[7];

        private readonly PurchaseModel _purchaseModel = new PurchaseModel();
        /// <summary>
        /// Both are null until OnStart. Any method that uses them, such as ShowGame,
        /// UpdateAllFields or OnNewGameClicked, must not run before then.
        /// </summary>
        private GameVariants _gameVariants = null!;
        private ColorRowViewBase[] _rowViews = null!;
        /// <summary>
        /// Built on the first New Game tap and reused afterwards.
        /// </summary>
        private GameMenuView? _gameMenu;
        /// <summary>
        /// Null until ads are initialized, and set back to null when ads are hidden;
        /// ShowAdBetweenGames does nothing while it is null.
        /// </summary>
        private IAdInterstitial? _interstitial;

        protected FourTwelveBasePage()
        {
            _command = new Command<int>(OnFieldTapped);
            // Runs before any layout exists, so it only sets state and draws nothing.
            ApplyUserSettings(DependencyService.Get<IUserSettings>());
            RestoreGame();
            // Root is still empty here. PopulateRoot fills it during OnStart.
            Content = Root;

            _purchaseModel.PurchasesChanged += OnPurchasesChanged;
            _purchaseModel.PurchaseFailed += OnPurchaseFailed;

            MessagingCenter.Subscribe<GameMenuView, BoardComposition>(this, "PlayGame", OnPlayGame);
            MessagingCenter.Subscribe<GameMenuView, List<string>>(this, "DisplayActionSheetQuestion", OnDisplayActionSheetQuestion);
            MessagingCenter.Subscribe<GameMenuView, string>(this, "BuyProduct", OnBuyProduct);
            MessagingCenter.Subscribe<GameMenuView>(this, "DisplayInAppPurchaseDisabled", OnDisplayInAppPurchaseDisabled);
            MessagingCenter.Subscribe<GameMenuView, string>(this, "ExitMainMenu", OnExitMainMenu);
            MessagingCenter.Subscribe<AgePromptPage, int>(this, "AgeResponse", OnAgeResponse);
            // This message may arrive on another thread, so the first ad is loaded on the main
            // thread.
            MessagingCenter.Subscribe<IAdsService>(this, "AdsInitialized", sender => Device.BeginInvokeOnMainThread(LoadFirstAd));
        }

        protected Grid Root { get; } = new Grid();

        protected GameSettings Settings { get; } = new GameSettings();

        protected FontSizes FontSizes { get; } = new FontSizes();

        protected FBColors FbColors { get; } = new FBColors(FBColors.Dark);

        protected ConnectedFieldsProxy ConnectedFieldsProxy => _engine.GetConnectedFieldsProxy(0);

        protected BoardComposition CurrentBoardComposition => _engine.GetBoardComposition(0);

        protected abstract string Eye { get; }

        protected abstract View[] CreateMissedButtons();

        protected abstract ColorRowViewBase[] CreateRowViews();

        protected abstract void SetMissedField(int btnIndex, bool set);

        protected abstract void PopulateRoot();

        protected abstract Task OpenSettingsAsync();

        protected abstract Uri GetWriteReviewUri();

        protected abstract void RestoreButtons();

        protected abstract void ResetMissedFields();

        public static bool UserCanMakePayments()
        {
            return DependencyService.Get<IOfflinePurchases>()?.CanMakePayments() ?? false;
        }

        #region IStandardPage

        /// <summary>
        /// The restore flag is cleared only after a restore succeeded, so a failed restore is tried
        /// again at the next start. The layout steps that follow run in order: the row views must
        /// exist before PopulateRoot, and ShowGame needs both.
        /// </summary>
        public async Task OnStart()
        {
            var userSettings = DependencyService.Get<IUserSettings>();
            if (userSettings.GetRestorePurchases())
            {
                (bool restored, _) = await _purchaseModel.RestorePurchasesAsync();
                if (restored)
                {
                    userSettings.SetRestorePurchases(false);
                }
            }
            await _purchaseModel.CheckPurchasesOfflineAsync();

            _gameVariants = new GameVariants();
            CreateMissedButtons();
            _rowViews = CreateRowViews();
            PopulateRoot();
            RenewAppearance();
            ShowGame();
            UpdateScreenLock();

            // With no birth year yet, the age prompt is shown, and its AgeResponse message later
            // calls InitAdsOnMainPage through OnAgeResponse.
            if (AreAdsShown())
            {
                if (App.AdYear == 0)
                {
                    await Navigation.PushModalAsync(new AgePromptPage());
                }
                else
                {
                    InitAdsOnMainPage();
                }
            }
        }

        /// <summary>
        /// Releasing the screen here lets the display turn off in the background. OnResume takes it
        /// again through UpdateScreenLock, but only while the game isn't over.
        /// </summary>
        public void OnSleep()
        {
            var props = Application.Current.Properties;
            props[GameStateKey] = _engine.SerializeGame();
            props[HidePointsKey] = _hidePoints;
            DependencyService.Get<IAudioService>()?.Sleep();
            DependencyService.Get<IDeviceService>()?.UnlockScreen();
        }

        public Task OnResume()
        {
            DependencyService.Get<IAudioService>()?.Resume();
            UpdateScreenLock();
            return Task.CompletedTask;
        }

        #endregion

        #region Playing

        private void RestoreGame()
        {
            // Starts a fresh game first, so a fresh game stands when nothing was stored.
            _engine.NewGame();
            var props = Application.Current.Properties;
            if (props.TryGetValue(GameStateKey, out object state))
            {
                _engine.DeserializeFrom(state as string, GameModel.Default);
            }
            // Points are hidden only when a stored bool is true. A missing or non-bool value shows
            // them.
            _hidePoints = props.TryGetValue(HidePointsKey, out object hide) && hide is bool hidden && hidden;
        }

        /// <summary>Rows 1 to 4 with numbers 0 to 11, and the misses from 900. Anything else, such
        /// as the misses counter's 899 while no miss is set, is no field of the sheet.</summary>
        private static bool IsSheetField(int field)
        {
            // For example, 411 is class 4 with number 11, a field; 412 fails the limit of 12; 907
            // is a miss; 908 is not.
            var fieldClass = field / 100;
            return fieldClass == 9
                ? field % 100 < 8
                : fieldClass >= 1 && fieldClass <= 4 && field % 100 < 12;
        }

        private void OnFieldTapped(int field)
        {
            if (!IsSheetField(field))
            {
                return;
            }

            // OnGameOver runs only on the step that moves the state into GameOver, not on taps
            // made while the game is already over.
            var wasOver = _engine.CurrentState == GameState.GameOver;
            var transition = _engine.PlayStep(0, field);
            if (transition == GameTransition.None)
            {
                return;
            }

            UpdateAllFields();
            // For field 903, miss button 3 is set when the transition is SetMissed and cleared for
            // any other, such as UndoMissed.
            if (field / 100 == 9)
            {
                SetMissedField(field - 900, transition == GameTransition.SetMissed);
            }
            UpdatePoints();
            PlaySound(transition);
            UpdateScreenLock();

            if (!wasOver && _engine.CurrentState == GameState.GameOver)
            {
                OnGameOver();
            }
        }

        private static void PlaySound(GameTransition transition)
        {
            switch (transition)
            {
                case GameTransition.SetCross:
                    PlaySound(Sound.Cross);
                    break;
                case GameTransition.SetConnectedCross:
                    PlaySound(Sound.DoubleCross);
                    break;
                case GameTransition.ExtraCross:
                    PlaySound(Sound.ExtraCross);
                    break;
                case GameTransition.SetMissed:
                    PlaySound(Sound.Missed);
                    break;
                case GameTransition.ClosedRow:
                    PlaySound(Sound.RowClosed);
                    break;
                case GameTransition.UndoCross:
                case GameTransition.UndoConnectecCross:
                case GameTransition.UndoMissed:
                    PlaySound(Sound.Undo);
                    break;
            }
        }

        private static void PlaySound(Sound sound)
        {
            DependencyService.Get<IAudioService>()?.PlaySound(sound);
        }

        /// <summary>
        /// The game is saved as finished before the review prompt. Statistics go out first, so a
        /// declined review can't delay them.
        /// </summary>
        private async void OnGameOver()
        {
            var points = _engine.GetScore(0).TotalScore;
            var statistic = GameStatistics.SaveGame(CurrentBoardComposition, points, true, _engine.LastStepDay);
            await SendStatisticIfDueAsync(statistic);

            if (GameStatistics.IsTimeForReview(points))
            {
                var writeReview = await DisplayAlert(AppTexts.WriteReviewMenu, AppTexts.ReviewQuestion, AppTexts.Yes, AppTexts.No);
                GameStatistics.SetTimeForReview(writeReview);
                if (writeReview)
                {
                    await Launcher.OpenAsync(GetWriteReviewUri());
                }
            }
        }

        /// <summary>Sends the counts once as many games as the send interval says were counted,
        /// and starts counting anew when the server took them.</summary>
        private static async Task SendStatisticIfDueAsync(GameStatistic statistic)
        {
            var userSettings = DependencyService.Get<IUserSettings>();
            // With a send interval of 20, 15 played plus 4 started is 19 and nothing is sent. At
            // 20, the counts are sent.
            if (statistic.TotalPlayed + statistic.TotalStarted < userSettings.GetSendInterval())
            {
                return;
            }
            var gameService = DependencyService.Get<IGameService>();
            // The counters are reset only when the service returns true. Otherwise they keep
            // growing and are sent again at the next due check. Nothing is sent when no
            // IGameService is registered.
            if (gameService != null && await gameService.SendStatisticAsync(statistic, DependencyService.Get<IFeatureService>()))
            {
                GameStatistics.ResetCounter(statistic);
            }
        }

        /// <summary>The screen stays on while a game is played.</summary>
        private void UpdateScreenLock()
        {
            var deviceService = DependencyService.Get<IDeviceService>();
            if (_engine.CurrentState == GameState.GameOver)
            {
                deviceService?.UnlockScreen();
            }
            else
            {
                deviceService?.LockScreen();
            }
        }

        protected void OnTappedTotal()
        {
            _hidePoints = !_hidePoints;
            UpdatePoints();
            PlaySound(Sound.HidePoints);
        }

        #endregion

        #region Board

        protected GameVariant GetCurrentVariant()
        {
            return _gameVariants.GetVariantOrFallback(CurrentBoardComposition.Model);
        }

        /// <summary>
        /// The current board's own name is used only when the variant is for the board's model. A
        /// fallback variant gets its generic name.
        /// </summary>
        protected string GetGameName(GameVariant variant)
        {
            return variant.GameModel == CurrentBoardComposition.Model
                ? CurrentBoardComposition.ToString()
                : GameVariants.GetName(variant);
        }

        /// <summary>The board of the current game with its crosses, misses and points.</summary>
        private void ShowGame()
        {
            // The rows are reset to empty before the crosses are drawn on them, and the points
            // follow the fields.
            ResetButtons();
            UpdateAllFields();
            RestoreButtons();
            UpdatePoints();
            _lblCurrentGame!.Text = GetGameName(GetCurrentVariant());
        }

        private void UpdateAllFields()
        {
            for (int row = 0; row < _rowViews.Length; ++row)
            {
                // Row view 0 shows engine row 1, matching the row codes 1 to 4 of the fields.
                _rowViews[row].UpdateFields(_engine.GetCrosses(0, row + 1));
            }
        }

        private void UpdatePoints()
        {
            var score = _engine.GetScore(0);
            for (int row = 0; row < Game.RowCount; ++row)
            {
                _lblsPunkte[row]!.Text = PointsText(score.RowScores[row]);
            }
            _lblsPunkte[4]!.Text = PointsText(score.ExtraScore);
            // The missed score is shown with its sign flipped. All point texts use the invariant
            // culture, so they don't depend on the device language.
            _lblsPunkte[5]!.Text = PointsText(-score.MissedScore);
            _lblsPunkte[6]!.Text = _hidePoints ? Eye : score.TotalScore.ToString(CultureInfo.InvariantCulture);
        }

        private string PointsText(int points)
        {
            return _hidePoints ? string.Empty : points.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Empty rows and misses on the board of the current game.</summary>
        protected virtual void ResetButtons()
        {
            var variant = GetCurrentVariant();
            for (int row = 0; row < _rowViews.Length; ++row)
            {
                _rowViews[row].ResetRow(variant.RowModels[row], ConnectedFieldsProxy);
            }
            ResetMissedFields();
        }

        protected virtual void RenewAppearance()
        {
            BackgroundColor = FbColors.Background;
        }

        protected void RenewCulture()
        {
            // Needs OnStart to have run, because it uses _gameVariants and the labels.
            _gameVariants.RenewCulture();
            _lblPu!.Text = AppTexts.Points;
            _lblMissed!.Text = AppTexts.Missed;
            _lblCurrentGame!.Text = GetGameName(GetCurrentVariant());
            _gameMenu?.RenewCulture();
        }

        protected void RenewGameSettings(IUserSettings userSettings)
        {
            ApplyUserSettings(userSettings);
            RenewAppearance();
            UpdateAllFields();
            _gameMenu?.RenewAppearance();
        }

        private void ApplyUserSettings(IUserSettings userSettings)
        {
            // Only state is set here. RenewGameSettings adds the redraw for changes made while the
            // page is shown.
            Settings.DarkMode = userSettings.GetIsDarkStyleEnabled();
            Settings.EnableCrosses = userSettings.GetCrossStyleEnabled();
            Settings.EnableAccessibility = userSettings.GetAccessibilityEnabled();
            Settings.FontSizePercent = userSettings.GetFontSizePercent();
            FbColors.SetDarkStyle(Settings.DarkMode);
            GameColors.SetDarkMode(Settings.DarkMode);
            _engine.IsUndoDisabled = userSettings.GetIsDisabledUndo();
        }

        #endregion

        #region New game menu

        protected async void OnNewGameClicked(object sender, EventArgs e)
        {
            if (_gameMenu == null)
            {
                _gameMenu = new GameMenuView(Settings, FbColors, FontSizes, CurrentBoardComposition, _gameVariants);
                _gameMenu.Canceled += (s, args) => HideMenu();
            }
            else
            {
                _gameMenu.Reset();
            }
            // Root is kept while the menu replaces it, so HideMenu can put it back unchanged.
            Content = _gameMenu;
            await _gameMenu.BeforeAppearing(!_purchaseModel.HasAnythingPurchased(), DependencyService.Get<IUserSettings>().GetIsVoluntaryAdsEnabled());
        }

        private void HideMenu()
        {
            Content = Root;
            OnMenuHidden();
        }

        protected virtual void OnMenuHidden()
        {
        }

        /// <summary>A game left before it was over counts as started; the new one is played on
        /// a copy of the menu's board.</summary>
        private async void OnPlayGame(GameMenuView menu, BoardComposition composition)
        {
            // A statistic is saved only for a game in progress, and before NewGame replaces the
            // score. It is sent after the new game is on screen.
            var statistic = _engine.CurrentState == GameState.GameStarted
                ? GameStatistics.SaveGame(CurrentBoardComposition, _engine.GetScore(0).TotalScore, false, _engine.LastStepDay)
                : null;

            // The engine gets its own board object, not the menu's.
            _engine.NewGame(new BoardComposition().CopyFrom(composition));
            _purchaseModel.SetModelUsed(composition.Model);
            HideMenu();
            ShowGame();
            UpdateScreenLock();
            ShowAdBetweenGames();

            if (statistic != null)
            {
                await SendStatisticIfDueAsync(statistic);
            }
        }

        private async void OnDisplayActionSheetQuestion(GameMenuView menu, List<string> boardNames)
        {
            var answer = await DisplayActionSheet(AppTexts.ChooseBoard, AppTexts.Cancel, null, boardNames.ToArray());
            // The menu receives whatever DisplayActionSheet returned, including the cancel text.
            MessagingCenter.Send<FourTwelveBasePage, string>(this, "DisplayActionSheetAnswer", answer);
        }

        private async void OnBuyProduct(GameMenuView menu, string thingToBuy)
        {
            await Navigation.PushModalAsync(new ProductsPage(_purchaseModel) { InitialProduct = thingToBuy });
        }

        private async void OnDisplayInAppPurchaseDisabled(GameMenuView menu)
        {
            await DisplayAlert(AppTexts.InAppPurchasesTitle, AppTexts.InAppPurchasesDisabled, AppTexts.Ok);
        }

        private async void OnExitMainMenu(GameMenuView menu, string action)
        {
            HideMenu();
            // Any other action only closes the menu.
            if (action == "WriteReview")
            {
                await Launcher.OpenAsync(GetWriteReviewUri());
            }
            else if (action == "ShowSettings")
            {
                await OpenSettingsAsync();
            }
        }

        #endregion

        #region Purchases

        private void OnPurchasesChanged(object sender, EventArgs e)
        {
            // PurchasesChanged may be raised off the main thread, so all updates run on it. The
            // variants are rebuilt, and an open menu is refreshed with the new purchase state.
            Device.BeginInvokeOnMainThread(async () =>
            {
                _purchaseModel.SetDirtyHasAnythingPurchased();
                _gameVariants = new GameVariants();
                if (!AreAdsShown())
                {
                    HideRowWithAds();
                }
                if (_gameMenu != null && Content == _gameMenu)
                {
                    await _gameMenu.BeforeAppearing(!_purchaseModel.HasAnythingPurchased(), DependencyService.Get<IUserSettings>().GetIsVoluntaryAdsEnabled());
                }
            });
        }

        private async void OnPurchaseFailed(object sender, PurchaseFailedEventArgs e)
        {
            await DisplayAlert(AppTexts.InAppPurchasesTitle, $"{AppTexts.PurchaseFailed} ({e.Reason})", AppTexts.Ok);
        }

        #endregion

        #region Ads

        private bool AreAdsShown()
        {
            // For example, after buying one product with voluntary ads off, no ads are shown.
            // Turning voluntary ads on shows them again.
            return !_purchaseModel.HasAnythingPurchased() || DependencyService.Get<IUserSettings>().GetIsVoluntaryAdsEnabled();
        }

        private void OnAgeResponse(AgePromptPage page, int adYear)
        {
            // Kept in App.AdYear, so OnStart won't ask again while the app runs.
            App.AdYear = adYear;
            InitAdsOnMainPage();
        }

        /// <summary>Starts the ads service with the age given; the subclass adds the banner.</summary>
        protected virtual void InitAdsOnMainPage()
        {
            DependencyService.Get<IAdsService>().Initialize(App.AdYear);
            _interstitial = DependencyService.Get<IAdInterstitial>();
        }

        protected virtual void LoadFirstAd()
        {
            _interstitial?.PrepareAd();
        }

        protected virtual void HideRowWithAds()
        {
            _interstitial = null;
        }

        /// <summary>An interstitial where one can be shown, else the donation page, which turns
        /// interstitials on again when it closes.</summary>
        private void ShowAdBetweenGames()
        {
            // No interstitial means ads were not initialized or were hidden after a purchase, so
            // nothing is shown between games.
            if (_interstitial == null)
            {
                return;
            }
            var userSettings = DependencyService.Get<IUserSettings>();
            if (userSettings.GetIsShowingInterstitial()
                && DependencyService.Get<IAdsService>().MayPresentAds(AdType.Interstitial)
                && _interstitial.ShowAd())
            {
                return;
            }
            // When the setting is off, the ads service refuses, or ShowAd fails, the setting is
            // turned off and the full page is shown instead.
            userSettings.SetIsShowingInterstitial(false);
            _ = Navigation.PushModalAsync(new AdFullPage(FbColors));
        }

        #endregion
    }
}
