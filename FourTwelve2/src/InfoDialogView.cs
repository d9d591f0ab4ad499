/*
 * Shows a centered, tappable row with an icon and an underlined handle label on a dark scroll
 * view. Tapping the row opens a fixed web address with the system launcher. The text is not
 * localized, so RenewAppearance and UpdateText have nothing to do.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FourTwelve2
{
    public class InfoDialogView : ContentView
    {
        /// <summary>
        /// The twitter URL.
        /// </summary>
        private const string TwitterUrl = "https://twitter.com/ExampleGameFeed";
        
        public InfoDialogView()
        {
            var sizeTitle = Device.GetNamedSize(NamedSize.Large, typeof(Label));

            // Android uses a different image file name for the same icon than the other platforms.
            string src = DeviceInfo.Platform == DevicePlatform.Android ? "twitter32.png" : "Twitter-32.png";
            var fileSource = ImageSource.FromFile(src);

            var twitterIcon = new Image
            {
                Source = fileSource,
                Margin = new Thickness(0, 0, 5, 0),
                WidthRequest = 32,
                HeightRequest = 32,
                VerticalOptions = LayoutOptions.Center
            };

            var fs = new FormattedString();

            var prefixSpan = new Span
            {
                Text = "Twitter: ",
                FontSize = sizeTitle,
            };
            fs.Spans.Add(prefixSpan);

            var linkSpan = new Span
            {
                Text = "@ExampleGameFeed",
                FontSize = sizeTitle,
                TextColor = Color.White,
                TextDecorations = TextDecorations.Underline
            };
            fs.Spans.Add(linkSpan);

            var label = new Label()
            {
                TextColor = Color.White,
                Margin = new Thickness(10),
                FormattedText = fs,
                VerticalOptions = LayoutOptions.Center
            };

            // The tap recognizer sits on the whole row, so tapping either the icon or the label
            // opens the link.
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                GestureRecognizers = { new TapGestureRecognizer { Command = new Command(async() => await Launcher.OpenAsync(TwitterUrl)) } },
                Children = { twitterIcon, label }
            };

            var scrollView = new ScrollView
            {
                Content = layout,
                BackgroundColor = Color.FromHex("#444"),
                Padding = new Thickness(0)
            };

            Content = scrollView;
        }

        /// <summary>
        /// Does nothing; together with UpdateText it gives this view the same pair of calls that
        /// GameRulesView offers.
        /// </summary>
        public void RenewAppearance()
        {
        }

        public void UpdateText()
        {
        }
    }
}
