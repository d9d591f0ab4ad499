/*
 * Fallback page showing a large surprised emoji above a localized apology and the app name, all
 * centered. It has no actions and no state.
 */
using Xamarin.Forms;
using System;
using FourTwelve2.Resources;

namespace FourTwelve2
{
    public class ErrorPage : ContentPage
    {
        public ErrorPage()
        {
            Content = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = {
                    new Label
                    {
                        // The font size is ten times the platform's Large label size, so the emoji
                        // dominates the page.
                        Text = "😲",
                        FontSize = 10d * Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                        Margin = new Thickness(20d),
                    },
                    new Label
                    {
                        Text = AppTexts.SorrySomethinWrong + Environment.NewLine +  "Four Twelve",
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        LineBreakMode = LineBreakMode.WordWrap
                    },
                },
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
        }
    }
}
