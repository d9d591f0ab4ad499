/*
 * Drives the new-game menu reached through 🎮: board variants, locked boards, board rules, the
 * rules and info pages, and the review prompt. Each test chooses in the menu and then taps the
 * play frame to start the game, after which the texts of the board are checked. CloseTwoRows plays
 * a short good game that tests reuse.
 */
using System;
using Xamarin.Forms;
using Xunit;

namespace FourTwelve.Tests
{
    /// <summary>The new game menu: boards, extensions, board rules, rules text, info and the
    /// review prompt after a game.</summary>
    public class MenuTests
    {
        [Fact]
        public void ZinoMarksElevenFieldsThatGiveExtraPoints()
        {
            using var phone = new Phone().Start();
            phone.Tap("🎮");
            phone.Tap("Zino");
            phone.Tap("B");
            phone.Tap("⟨PlayFrame⟩");
            // The variant is shown on screen after the board's name.
            Assert.Contains("(61) Standard / Zino-B", phone.Screen);
            // ◯ marks the extra-point fields; in the first row of Zino-B these are 5 and 11.
            Assert.Equal(new[] { "2", "3", "4", "5◯", "6", "7", "8", "9", "10", "11◯", "12" }, phone.Device.Texts[..11]);

            phone.TapField(0, 3);
            // With extra points shown, Points has seven values: the extra points sit between the
            // rows and the misses, so crossing the marked 5 gives row 0 one point, extra one, and
            // a total of 2.
            Assert.Equal(new[] { "1", "0", "0", "0", "1", "0", "2" }, phone.Points());
        }

        [Fact]
        public void TheRandomVariantPicksOneOfAToE()
        {
            using var phone = new Phone().Start();
            phone.Tap("🎮");
            phone.Tap("Zino");
            phone.Tap("#");
            // The picked letter is shown after the # of the random choice.
            Assert.Matches("Standard / Zino-#[A-E]", phone.Text(1));
        }

        [Fact]
        public void BoardRulesChosenInTheMenuEndTheGameAfterOneClosedRow()
        {
            using var phone = new Phone().Start();
            phone.Tap("🎮");
            phone.Tap("🎛");
            // Both board rules are toggled and 🎛 is tapped again before playing; the label then
            // lists the chosen rules.
            phone.Tap("○ 😎");
            phone.Tap("○ 3•X + X = 😎");
            phone.Tap("🎛");
            Assert.Equal("Standard / 😎1 3•X 😞4", phone.Text(1));
            phone.Tap("⟨PlayFrame⟩");

            // Row 3 runs from 12 down to 2: three crosses, then the last number 2 in column 10,
            // which closes the row and ends the game.
            phone.TapField(3, 0);
            phone.TapField(3, 1);
            phone.TapField(3, 2);
            phone.TapField(3, 10);
            Assert.Contains("screen: may turn off", phone.Screen);
            // Items 37 to 48 are all of row 3: the numbers skipped in between are struck, and
            // column 11 shows 😎 once the row is closed.
            Assert.Equal(new[] { "X", "X", "X", "~9~", "~8~", "~7~", "~6~", "~5~", "~4~", "~3~", "X", "😎" }, phone.Device.Texts[36..48]);
            Assert.Equal(new[] { "0", "0", "0", "15", "0", "15" }, phone.Points());
        }

        [Fact]
        public void ALockedBoardShowsBuyAndAPickedBoardIsPlayed()
        {
            using var phone = new Phone().Start();
            phone.Tap("🎮");
            // Four swipes up bring the menu to board D, which is locked and shows Kaufen.
            for (int i = 0; i < 4; i++)
            {
                phone.Do("swipe up");
            }
            Assert.Equal("Spielblatt D", phone.Text(1));
            phone.Tap("Kaufen");
            Assert.Contains("── ProductsPage", phone.Screen);
            phone.Tap("Schließen");

            phone.Tap("Spielblatt D");
            Assert.Contains("<3> Spielblatt B", phone.Screen);
            // The choice list opened from the board title is answered with board C, which needs no
            // purchase.
            phone.Do("answer Spielblatt C");
            Assert.DoesNotContain("Kaufen", phone.Device.Texts);
            phone.Tap("⟨PlayFrame⟩");
            Assert.Contains("Spielblatt C", phone.Device.Texts);
            Assert.Equal(new[] { "3", "2", "4", "5" }, phone.Device.Texts[..4]);

            // Closing the menu with ⊗ keeps board C and does not bring back the standard board.
            phone.Tap("🎮");
            phone.Tap("⊗");
            Assert.Contains("── FourTwelveAndroidPage", phone.Screen);
            Assert.Contains("Spielblatt C", phone.Device.Texts);
        }

        [Fact]
        public void TheMenuShowsTheRulesAndTheInfoLink()
        {
            using var phone = new Phone().Start();
            phone.Tap("🎮");
            phone.Tap("⟨HamIcon⟩");
            phone.Tap("📖 Spielregeln");
            Assert.Contains("Allgemein", phone.Screen);

            phone.Tap("⟨HamIcon⟩");
            phone.Tap("ⓘ Info");
            phone.Tap("Twitter: @ExampleGameFeed");
            Assert.Contains("opened: https://twitter.com/ExampleGameFeed", phone.Screen);
        }

        [Fact]
        public void AGoodGameAsksForAReviewOnceTheIntervalIsOver()
        {
            using var phone = new Phone().Start();
            // Moving the last review day seven days back lets the review prompt come after a good
            // game.
            Application.Current.Properties["LastReviewDay"] = DateTime.Today.AddDays(-7);
            CloseTwoRows(phone);
            Assert.Contains("Möchtest du eine Bewertung im Store schreiben?", phone.Screen);
            phone.Do("answer Ja");
            Assert.Contains("opened: https://play.google.com/store/apps/details?id=com.evmenix.fourtwelve", phone.Screen);

            // After the review has been answered, a second good game shows no dialog.
            phone.Tap("🎮");
            phone.Tap("⟨PlayFrame⟩");
            CloseTwoRows(phone);
            Assert.DoesNotContain("── dialog", phone.Screen);
        }

        /// <summary>
        /// For rows 0 and 1 it crosses columns 0 to 4, then column 10, the row's last number. That
        /// closes each row and strikes through the five numbers skipped in between.
        /// </summary>
        static void CloseTwoRows(Phone phone)
        {
            foreach (int row in new[] { 0, 1 })
            {
                for (int column = 0; column < 5; column++)
                {
                    phone.TapField(row, column);
                }
                phone.TapField(row, 10);
            }
        }
    }
}
