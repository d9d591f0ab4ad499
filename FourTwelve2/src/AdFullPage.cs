/*
 * Shows a panel of description text, a bold thanks line and an icon for a fixed 15-second
 * countdown, then lets the user close it. The constructor builds the layout through CreateContent
 * and starts two one-shot timers: after one second the progress bar starts draining toward zero,
 * and after the full 15 seconds a close button is added over the content. Both timer callbacks
 * hand their work to the main thread before touching views. Closing sets the interstitial flag
 * through the IUserSettings service, if one is registered, and pops this page off the modal stack,
 * so the page has to be shown modally.
 */
using System;
using FourTwelve2.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FourTwelve2
{
    public partial class AdFullPage : ContentPage
    {
        /// <summary>
        /// Seconds left in the countdown. StartProgress lowers it once, from 15 to 14, and
        /// OnBackButtonPressed reads it.
        /// </summary>
        int _remainingSeconds;
        /// <summary>
        /// Length of the countdown, which is also the delay before the close button appears.
        /// </summary>
        int _totalSeconds;
        /// <summary>
        /// Created in CreateContent, so it is only set once the constructor has built the content.
        /// </summary>
        ProgressBar _progress;
        private readonly FBColors _fbColors;
        /// <summary>
        /// Text of the close button.
        /// </summary>
        private const string _crossInCircle = "\u24E7";

        /// <summary>
        /// Root grid, kept so that EnableClose can add the close button to the same cell as the
        /// main layout.
        /// </summary>
        private Grid _root;

        public AdFullPage(FBColors fbColors)
        {
            _fbColors = fbColors;
            // Both counters start at 15 seconds.
            _remainingSeconds = _totalSeconds = 15;
            BackgroundColor = _fbColors.Background;
            // CreateContent must run before the timers start, because StartProgress uses _progress
            // and EnableClose uses _root.
            Content = _root = this.CreateContent();
            // One-shot timer: its callback returns false, so it fires once, after 15 seconds.
            Device.StartTimer(TimeSpan.FromSeconds(_totalSeconds), CallbackEnableClose);
            // Starts the progress animation one second in, which is why StartProgress animates
            // over only the remaining 14 seconds.
            Device.StartTimer(TimeSpan.FromSeconds(1), CallbackStartProgress);
        }

        bool CallbackStartProgress()
        {
            // The returned task is discarded; this callback only schedules StartProgress on the
            // main thread.
            _ = Device.InvokeOnMainThreadAsync(() =>
            {
                return StartProgress();
            });
            // Returning false stops the timer after this single tick.
            return false;
        }
        bool StartProgress()
        {
            _remainingSeconds--;
            // Animates linearly from the bar's current value (1.0 at first) to 0. After the
            // decrement the duration is 14 * 1000 = 14000 ms, so the bar empties just as the
            // 15-second close timer fires.
            _progress.ProgressTo(0, (uint)(_remainingSeconds * 1000), Easing.Linear);
            return false;
        }
        /// <summary>
        /// Fires once after the countdown and queues EnableClose on the main thread.
        /// </summary>
        bool CallbackEnableClose()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                EnableClose();
            });
            return false;
        }

        /// <summary>The close button, once the countdown is over.</summary>
        void EnableClose()
        {
            // Set to End/Start in a grid that has no row or column definitions, so the button sits
            // in the top-right corner on top of the centred content.
            var closeButton = new Button
            {
                Text = _crossInCircle,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                TextColor = _fbColors.Foreground,
                BackgroundColor = _fbColors.Background,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
            };
            closeButton.Clicked += OnCloseButtonClicked;
            _root.Children.Add(closeButton);
        }

        private void OnCloseButtonClicked(object sender, EventArgs e)
        {
            // The null-conditional skips the call when no IUserSettings implementation is
            // registered, and navigation still happens.
            DependencyService.Get<IUserSettings>()?.SetIsShowingInterstitial(true);
            // Fire-and-forget pop, which needs the page to have been pushed modally.
            _ = Navigation.PopModalAsync();
        }

        /// <summary>
        /// Gives the same close behaviour as the button, shaped as a one-shot timer callback that
        /// runs Dismiss on the main thread.
        /// </summary>
        bool CallbackDismiss()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                this.Dismiss();
            });
            return false;
        }

        /// <summary>
        /// Does the same as OnCloseButtonClicked; the false return lets it serve as a timer result.
        /// </summary>
        bool Dismiss()
        {
            DependencyService.Get<IUserSettings>()?.SetIsShowingInterstitial(true);
            _ = Navigation.PopModalAsync();
            return false;
        }

        Grid CreateContent()
        {
            // The side margins and the padding keep the content inset from the screen edges.
            var root = new Grid
            {
                BackgroundColor = _fbColors.Background,
                Margin = new Thickness(20, 0, 20, 0),
                Padding = new Thickness(20),
            };
            var fontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            // Both the description text and the icon file name are chosen per platform.
            bool isAndroid = DevicePlatform.Android == DeviceInfo.Platform;
            var lblSpan1 = new Span()
            {
                Text = isAndroid ? AppTexts.DonateDescriptionDroid : AppTexts.DonateDescription,
                FontSize = fontSize,
            };
            // This span holds a line break, so the bold thanks text starts on its own line.
            var lblSpan2 = new Span()
            {
                Text = "\n",
                FontSize = fontSize,
            };
            var lblSpan3 = new Span()
            {
                Text = AppTexts.Merci,
                FontAttributes = FontAttributes.Bold,
                FontSize = fontSize,
            };
            var formattedString = new FormattedString()
            {
                Spans = { lblSpan1, lblSpan2, lblSpan3 },
            };
            var lblDonateThanks = new Label
            {
                FormattedText = formattedString,
                TextColor = _fbColors.Foreground,
                BackgroundColor = _fbColors.Background,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontFamily = "",
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new Thickness(0, 0, 0, 3),
            };
            // Android loads icon114.png and every other platform loads Icon-114.png.
            var fnImage = DeviceInfo.Platform == DevicePlatform.Android ? "icon114.png" : "Icon-114.png";
            var imageSource = ImageSource.FromFile(fnImage);

            Image imgIcon = new Image
            {
                Source = imageSource,
                Margin = new Thickness(0, 0, 5, 3),
            };

            var labelAndPicture = new StackLayout { Orientation = StackOrientation.Horizontal };
            labelAndPicture.Children.Add(imgIcon);
            labelAndPicture.Children.Add(lblDonateThanks);

            // Starts full (1.0) and is drained by StartProgress.
            _progress = new ProgressBar
            {
                WidthRequest = 160,
                HeightRequest = 6,
                Progress = 1.0,
                ProgressColor = Color.Orange,
            };

            var mainLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(20),
            };
            mainLayout.Children.Add(labelAndPicture);
            mainLayout.Children.Add(_progress);
            // mainLayout is the grid's first child, so the close button added later is drawn on
            // top of it.
            root.Children.Add(mainLayout);
            return root;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page stays open.
            // _remainingSeconds is only ever 15 or 14 here, so the result is true throughout.
            return _remainingSeconds >= 0;
        }
    }
}
