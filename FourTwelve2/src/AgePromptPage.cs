/*
 * Modal page where the user picks an age from 0 to 18 with a slider. On OK it turns the age into a
 * year, broadcasts that year through MessagingCenter under "AgeResponse" and closes itself.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using FourTwelve2.Resources;

namespace FourTwelve2
{
    public class AgePromptPage : ContentPage
    {
        private Label _currentAgeLabel;
        /// <summary>
        /// Stays 0 until the slider moves, so pressing OK straight away sends the current year.
        /// </summary>
        private int _currentAge;

        public AgePromptPage()
        {
            _currentAgeLabel = new Label
            {
                Text = $"{AppTexts.Age}: 0",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center
            };

            // Range is 0 to 18, starting at 0; the top value is shown as "18+".
            var slider = new Slider(0, 18, 0);
            slider.ValueChanged += OnSliderChanged;

            var closeButton = new Button { Text = AppTexts.Ok };
            closeButton.Clicked += OnCloseClicked;

            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(40),
                Children = { _currentAgeLabel, slider, closeButton }
            };
        }

        private async void OnCloseClicked(object sender, EventArgs e)
        {
            var today = DateTime.Today;

            // Age 10, for example, yields the current year minus 10.
            int adYear = today.Year - _currentAge;

            // Subscribers must listen for sender type AgePromptPage, the message "AgeResponse" and
            // an int argument.
            MessagingCenter.Send<AgePromptPage, int>(this, "AgeResponse", adYear);
            await Navigation.PopModalAsync();
        }

        private void OnSliderChanged(object sender, ValueChangedEventArgs e)
        {
            // Slider values are continuous, and rounding snaps them to whole years; for example,
            // 9.7 becomes 10.
            int age = (int)Math.Round(e.NewValue);
            _currentAge = age;
            var currentAgeText = age == 18 ? "18+" : age.ToString();
            _currentAgeLabel.Text = $"{AppTexts.Age}: {currentAgeText}";
        }

        /// <summary>
        /// Returns true for iOS, watchOS and tvOS, and false for every other platform.
        /// </summary>
        static bool IsApple()
        {
            var p = DeviceInfo.Platform;

            if (p == DevicePlatform.iOS || p == DevicePlatform.watchOS || p == DevicePlatform.tvOS)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
