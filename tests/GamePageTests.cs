/*
 * Plays the board through the Phone helper and reads the result back from the device's texts.
 * Fields are numbered row by row, 12 to a row, so field (row, column) is item row·12+column+1;
 * Text(13) is field (1, 0) and Text(28) is field (2, 3). Points() gives rows 0 to 3, then misses,
 * then total. Settings and stored files are changed outside the app, and a restart or a later
 * start is what lets the app see them.
 */
using System.IO;
using FourTwelve2;
using Xamarin.Forms;
using Xunit;

namespace FourTwelve.Tests
{
    /// <summary>Start, play, restore, hidden points and the error page, on the stand-in phone.</summary>
    public class GamePageTests
    {
        [Fact]
        public void StartAsksTheAgeThenShowsTheBoard()
        {
            using var phone = new Phone();
            phone.Start();
            Assert.Contains("── FourTwelveAndroidPage", phone.Screen);
            // The first row holds the numbers 2 to 12 in its first eleven fields.
            Assert.Equal(new[] { "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12" }, phone.Device.Texts[..11]);
            Assert.Contains("Standard", phone.Device.Texts);
            Assert.Contains("Punkte", phone.Device.Texts);
        }

        [Fact]
        public void CrossesGoLeftToRightAndTheSameFieldTakesThemBack()
        {
            using var phone = new Phone().Start();
            phone.TapField(0, 0);
            phone.TapField(0, 2);
            // A number skipped between two crosses is shown struck through, as ~3~ between the
            // crosses on 2 and 4.
            Assert.Equal(new[] { "X", "~3~", "X" }, phone.Device.Texts[..3]);
            Assert.Equal(new[] { "3", "0", "0", "0", "0", "3" }, phone.Points());

            // Tapping the struck field to the left of the last cross changes nothing, since
            // crosses only go rightwards.
            phone.TapField(0, 1);
            Assert.Equal("~3~", phone.Text(2));

            // Tapping the row's last cross again takes it back, with its own sound, and the struck
            // 3 becomes plain again.
            phone.TapField(0, 2);
            Assert.Contains("sound: audio_android_checkbox_off", phone.Screen);
            Assert.Equal(new[] { "X", "3", "4" }, phone.Device.Texts[..3]);
            Assert.Equal("1", phone.Points()[^1]);
        }

        [Fact]
        public void FourMissesEndTheGameAndTakingOneBackGoesOn()
        {
            using var phone = new Phone().Start();
            for (int i = 0; i < 4; i++)
            {
                phone.Tap("😞");
            }
            Assert.Contains("screen: may turn off", phone.Screen);
            // Each miss counts 5: four misses show 20 here, and three show 15 after one is taken
            // back below.
            Assert.Equal(new[] { "0", "0", "0", "0", "20", "0" }, phone.Points());

            // Once the game is over, a further miss and a field tap leave field (0, 0) uncrossed.
            phone.Tap("😞");
            phone.TapField(0, 0);
            Assert.Equal("2", phone.Text(1));

            // The item right after 😞 is the misses counter; tapping it takes one miss back and the
            // game goes on.
            phone.Do($"tap {phone.Device.Find("😞") + 1}");
            Assert.Contains("screen: kept on", phone.Screen);
            phone.TapField(0, 0);
            Assert.Equal(new[] { "1", "0", "0", "0", "15", "0" }, phone.Points());
        }

        [Fact]
        public void TheMissesCounterWithoutMissesIsNoField()
        {
            using var phone = new Phone().Start();
            string[] before = phone.Device.Texts;
            // With no misses, tapping the counter leaves every text as it was.
            phone.Do($"tap {phone.Device.Find("😞") + 1}");
            Assert.Equal(before, phone.Device.Texts);
        }

        [Fact]
        public void UndoDisabledInTheSettingsKeepsTheCross()
        {
            using var phone = new Phone().Start();
            // The setting is written from outside, and the restart starts the app again with it.
            DependencyService.Get<IUserSettings>().SetIsDisabledUndo(true);
            phone.Restart();
            phone.TapField(1, 0);
            // The second tap on the same field would take the cross back if undo were enabled.
            phone.TapField(1, 0);
            Assert.Equal("X", phone.Text(13));
        }

        [Fact]
        public void TheGameIsThereAgainAfterARestart()
        {
            using var phone = new Phone().Start();
            phone.TapField(2, 3);
            phone.Tap("😞");
            phone.Restart();
            Assert.Equal("X", phone.Text(28));
            Assert.Equal(new[] { "0", "0", "1", "0", "5", "0" }, phone.Points());
        }

        [Fact]
        public void TappingTheTotalHidesAndShowsThePoints()
        {
            using var phone = new Phone().Start();
            phone.TapField(0, 0);
            // The item right before 🎮 is the total; tapping it hides all points behind 🙈.
            phone.Do($"tap {phone.Device.Find("🎮") - 1}");
            Assert.Contains("sound: audio_android_new_column", phone.Screen);
            Assert.Equal(new[] { "🙈" }, phone.Points());

            phone.Tap("🙈");
            Assert.Equal(new[] { "1", "0", "0", "0", "0", "1" }, phone.Points());
        }

        [Fact]
        public void AReceiptThatCannotBeReadShowsTheErrorPage()
        {
            using var phone = new Phone();
            Directory.CreateDirectory(phone.DataDir);
            // The receipt entry is not valid JSON, so the app must show its error page at start.
            File.WriteAllText(Path.Combine(phone.DataDir, "securestorage.json"), "{\"fourtwelvereceipt\":\"{broken\"}");
            phone.Start();
            Assert.Contains("── ErrorPage", phone.Screen);
            Assert.Contains("Four Twelve", phone.Screen);
        }
    }
}
