/*
 * Tests of the settings page that drive a simulated Phone. Taps use visible labels, and pickers
 * and switches use a "pick" or "toggle" command with the control's index. Results are read from
 * the Screen text and the device's text list. The tests check that changes apply once the page is
 * closed with "<" and stay after Restart. They also check the stored defaults through
 * IUserSettings, the sound each move reports and the texts for each language.
 */
using System.Globalization;
using FourTwelve2;
using FourTwelve2.Resources;
using Xamarin.Forms;
using Xunit;

namespace FourTwelve.Tests
{
    /// <summary>The settings page, the settings kept and their effect on the game page and
    /// its sounds.</summary>
    public class SettingsTests
    {
        /// <summary>
        /// Goes from the game icon to the menu, then taps the settings entry in German if that
        /// label is found and in English otherwise.
        /// </summary>
        static void OpenSettings(Phone phone)
        {
            phone.Tap("🎮");
            phone.Tap("⟨HamIcon⟩");
            phone.Tap(phone.Device.Find("⚙️ Einstellungen") > 0 ? "⚙️ Einstellungen" : "⚙️ Settings");
        }

        /// <summary>
        /// The switch's index is taken as one below the index of its label.
        /// </summary>
        static void Toggle(Phone phone, string label) => phone.Do($"toggle {phone.Device.Find(label) - 1}");

        [Fact]
        public void SettingsApplyToTheGamePageWhenClosedAndStayAfterARestart()
        {
            using var phone = new Phone().Start();
            OpenSettings(phone);
            // The bracketed number is the control index that the "pick 3" and "pick 15" commands
            // address.
            Assert.Contains("[3] Deutsch ▾", phone.Screen);
            Assert.Contains("Version: 1.0 (1)  User: ", phone.Screen);
            phone.Do("pick 3 English");
            Toggle(phone, "Show crosses instead of numbers");
            Toggle(phone, "Allow undo");
            phone.Do("pick 15 150%");
            phone.Tap("<");

            Assert.Contains("Points", phone.Device.Texts);
            Assert.Contains("Misses", phone.Device.Texts);
            // Tapping the same field twice under the new settings leaves 2 shown struck through
            // and one point counted.
            phone.TapField(0, 1);
            phone.TapField(0, 1);
            Assert.Equal(new[] { "~2~", "3" }, phone.Device.Texts[..2]);
            Assert.Equal("1", phone.Points()[0]);

            // After a restart, the game page still shows the English texts and the same crossed
            // field.
            phone.Restart();
            Assert.Contains("Points", phone.Device.Texts);
            Assert.Equal(new[] { "~2~", "3" }, phone.Device.Texts[..2]);
            OpenSettings(phone);
            Assert.Contains("[3] English ▾", phone.Screen);
            Assert.Contains("[15] 150% ▾", phone.Screen);
        }

        [Fact]
        public void AFreshInstallHasTheDefaultSettings()
        {
            using var phone = new Phone().Start();
            // These are the stored values on a fresh install, read straight from the settings
            // service.
            IUserSettings settings = DependencyService.Get<IUserSettings>();
            Assert.Equal("de-DE", settings.GetSelectedLanguage());
            Assert.True(settings.GetSoundsEnabled());
            Assert.True(settings.GetIsDarkStyleEnabled());
            Assert.True(settings.GetCrossStyleEnabled());
            Assert.False(settings.GetAccessibilityEnabled());
            Assert.False(settings.GetIsDisabledUndo());
            Assert.Equal(100, settings.GetFontSizePercent());
            Assert.Equal(3, settings.GetSendInterval());
            Assert.True(settings.GetIsShowingInterstitial());
            Assert.False(settings.GetIsVoluntaryAdsEnabled());
            Assert.False(settings.GetRestorePurchases());
            // The user id is 32 lowercase hex digits and stays the same on repeated calls.
            Assert.Matches("^[0-9a-f]{32}$", settings.EnsureUserId());
            Assert.Equal(settings.EnsureUserId(), settings.EnsureUserId());
        }

        [Fact]
        public void EachMovePlaysItsSoundUntilSoundsAreSwitchedOff()
        {
            using var phone = new Phone().Start();
            phone.TapField(0, 0);
            // The first cross reports its sound on screen, the tap on field 10 reports none, and a
            // miss reports a different sound.
            Assert.Contains("sound: audio_android_button_on", phone.Screen);
            phone.TapField(0, 10);
            Assert.DoesNotContain("sound:", phone.Screen);
            phone.Tap("😞");
            Assert.Contains("sound: audio_android_checkbox_on", phone.Screen);

            OpenSettings(phone);
            // The label is in German because German is the default language.
            Toggle(phone, "Soundeffekte");
            phone.Tap("<");
            phone.TapField(1, 0);
            // With sounds off the move still registers, shown as "X", but no sound line appears.
            Assert.Equal("X", phone.Text(13));
            Assert.DoesNotContain("sound:", phone.Screen);
        }

        [Fact]
        public void TheRulesAndTextsFollowTheLanguage()
        {
            // Switching the resource culture changes the text lookups directly; it is set back to
            // German before the phone starts.
            AppTexts.Culture = new CultureInfo("en-GB");
            Assert.Equal("Points", AppTexts.Points);
            AppTexts.Culture = new CultureInfo("it-IT");
            Assert.Equal("Punti", AppTexts.Points);
            AppTexts.Culture = new CultureInfo("de-DE");
            Assert.Equal("Punkte", AppTexts.Points);

            using var phone = new Phone().Start();
            OpenSettings(phone);
            phone.Do("pick 3 English");
            phone.Tap("<");
            phone.Tap("🎮");
            phone.Tap("⟨HamIcon⟩");
            // After switching the app to English, the rules page opens with English headings.
            phone.Tap("📖 Rules");
            Assert.Contains("General", phone.Screen);
        }
    }
}
