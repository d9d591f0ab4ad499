/*
 * Checks which ads appear for a given age and what comes between games, and how a statistics
 * record is posted and its reply stored. The screen tests start a Phone, which answers the age
 * prompt with the given age, and then read the device's logged screen and its texts. The
 * statistics tests point FOURTWELVE_STATISTICS_URL at a local StatisticsServer and then set it
 * back to the address Phone's static constructor uses, where nothing listens. That reset has to
 * happen even when an assertion fails, or later tests would send their records to a server that is
 * already disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Android.Gms.Ads;
using FourTwelve2;
using FourTwelve2.Droid;
using StandIn;
using StandIn.Device;
using Xamarin.Forms;
using Xunit;

namespace FourTwelve.Tests
{
    /// <summary>Ads by age, the ads between games, and statistics sent to the statistics
    /// server.</summary>
    public class AdsAndStatisticsTests
    {
        /// <summary>
        /// Walks the logical tree depth first: each element's children are searched before the
        /// element itself, and an AdControlView counts only when its renderer's native view is an
        /// AdView. For the single main page, Single() therefore fails if the page holds no banner
        /// or more than one.
        /// </summary>
        static IEnumerable<AdView> Banners(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(Banners)
                .Concat(element is AdControlView place && FormsHost.RendererFor(place).NativeView is AdView banner ? new[] { banner } : new AdView[0]);

        [Fact]
        public void AnAdultGetsRatedBannersAndAnInterstitialBetweenGames()
        {
            using var phone = new Phone().Start(18);
            // Age 18 is answered at the age prompt, which gives the MA rating and no
            // child-directed treatment.
            Assert.Contains("ads: initialized, max rating MA, child-directed -1, under age of consent 0", phone.Screen);
            Assert.Contains("ads: banner YOUR_MAIN_PAGE_BANNER_AD_UNIT_ID loaded (blank, 960 dp wide)", phone.Screen);
            Assert.Contains("⟨ad: blank banner⟩", phone.Device.Texts);

            // A banner that fails to load gives its place to the message banner.
            Banners(FormsHost.CurrentPage).Single().AdListener.OnAdFailedToLoad(new LoadAdError());
            // The load failure was raised on the listener directly and not through a device
            // command, so a plain screen command reads the screen again before the texts are
            // checked.
            phone.Do("screen");
            Assert.DoesNotContain("⟨ad: blank banner⟩", phone.Device.Texts);

            // Starting another game from the menu is what brings the interstitial; after it is
            // dismissed, the board page is on screen again.
            phone.Tap("🎮");
            phone.Tap("⟨PlayFrame⟩");
            Assert.Contains("ads: interstitial YOUR_INTERSTITIAL_AD_UNIT_ID shown and dismissed", phone.Screen);
            Assert.Contains("── FourTwelveAndroidPage", phone.Screen);
        }

        [Fact]
        public void AYoungChildGetsTheDonationPageThatClosesAfterItsCountdown()
        {
            // Age 5 gives rating G and child-directed 1, and instead of an interstitial the next
            // game opens AdFullPage.
            using var phone = new Phone().Start(5);
            Assert.Contains("ads: initialized, max rating G, child-directed 1", phone.Screen);

            phone.Tap("🎮");
            phone.Tap("⟨PlayFrame⟩");
            Assert.Contains("── AdFullPage", phone.Screen);
            Assert.DoesNotContain("ⓧ", phone.Device.Texts);
            // Back does not leave the page: ⓧ must be on screen after the wait, or Tap would fail
            // to find it.
            phone.Do("back");
            phone.Do("wait 15");
            phone.Tap("ⓧ");
            Assert.Contains("── FourTwelveAndroidPage", phone.Screen);
        }

        [Fact]
        public void TheAgeGivesTheRatingAndWhetherInterstitialsMayShow()
        {
            // GetAgeRange takes a birth year and not an age. With Y as the current year, Y-7 is
            // still G, Y-8 is PG, Y-13 is T, Y-18 is MA, and Y-121 is Unknown; a birth year of 0
            // gives G.
            int year = DateTime.Today.Year;
            var ads = new AdsService();
            Assert.Equal(AgeRange.G, ads.GetAgeRange(0));
            Assert.Equal(AgeRange.G, ads.GetAgeRange(year - 7));
            Assert.Equal(AgeRange.PG, ads.GetAgeRange(year - 8));
            Assert.Equal(AgeRange.T, ads.GetAgeRange(year - 13));
            Assert.Equal(AgeRange.MA, ads.GetAgeRange(year - 18));
            Assert.Equal(AgeRange.Unknown, ads.GetAgeRange(year - 121));

            // A child born in Y-7 may see banners but no interstitials; one born a year earlier
            // may see both.
            ads.Initialize(year - 7);
            Assert.True(ads.MayPresentAds(AdType.Banner));
            Assert.False(ads.MayPresentAds(AdType.Interstitial));
            ads.Initialize(year - 8);
            Assert.True(ads.MayPresentAds(AdType.Interstitial));
        }

        [Fact]
        public void StatisticsAreSentSignedWhenDueAndTheReplyIsShown()
        {
            // The settings checks below show that the reply sets the send interval to 5 and the
            // server message id to 1; the third argument is the message text that the later test
            // reads back with GetServerMsg.
            using var server = new StatisticsServer(5, 1, null);
            Environment.SetEnvironmentVariable("FOURTWELVE_STATISTICS_URL", server.Url);
            try
            {
                using var phone = new Phone().Start();
                // The first game gets one cross and is then left for a new one; the record below
                // counts it as started, while the games lost through misses count as played.
                phone.TapField(0, 0);
                phone.Tap("🎮");
                phone.Tap("⟨PlayFrame⟩");
                for (int game = 2; game <= 4; game++)
                {
                    for (int miss = 0; miss < 4; miss++)
                    {
                        phone.Tap("😞");
                    }
                    // Nothing has arrived after the first lost game, one record after the second,
                    // and still only one after the third.
                    Assert.Equal(game < 3 ? 0 : 1, server.Records.Count);
                    phone.Tap("🎮");
                    phone.Tap("⟨PlayFrame⟩");
                }

                (string body, bool signed) = server.Records.Single();
                Assert.True(signed);
                JsonElement record = JsonDocument.Parse(body).RootElement;
                IUserSettings settings = DependencyService.Get<IUserSettings>();
                Assert.Equal(settings.EnsureUserId(), record.GetProperty("UserId").GetString());
                Assert.Equal("de-DE", record.GetProperty("Culture").GetString());
                Assert.Equal(2, record.GetProperty("TotalPlayed").GetInt32());
                Assert.Equal(1, record.GetProperty("TotalStarted").GetInt32());
                Assert.Equal(2, record.GetProperty("PvTotals")[0].GetInt32());
                // Without any bought feature AtoZ is lower-case "a"; the next test enables the
                // ad-free product and gets "A".
                Assert.Equal("a", record.GetProperty("AtoZ").GetString());
                Assert.Equal("Phone", record.GetProperty("Idiom").GetString());
                Assert.Equal(1, record.GetProperty("Release").GetInt32());
                Assert.Equal(5, settings.GetSendInterval());
                Assert.Equal(1, settings.GetServerMsgId());

                // The server message need not appear on the first opening of the menu, so the menu
                // is opened up to ten times and closed with ⊗ after each try.
                bool shown = false;
                for (int i = 0; i < 10 && !shown; i++)
                {
                    phone.Tap("🎮");
                    shown = phone.Device.Texts.Contains("Eine neue Version ist im Store verfügbar.");
                    phone.Tap("⊗");
                }
                Assert.True(shown);
            }
            finally
            {
                // Sets the address back even when an assertion failed, so later tests find nothing
                // listening there.
                Environment.SetEnvironmentVariable("FOURTWELVE_STATISTICS_URL", "http://127.0.0.1:9/");
            }
        }

        [Fact]
        public void AReplyWithoutIntervalKeepsTheStoredOneAndAFailedSendIsFalse()
        {
            using var phone = new Phone().Start();
            IUserSettings settings = DependencyService.Get<IUserSettings>();
            // The stored interval is set to 7 beforehand; the reply below carries 0 and the check
            // after it shows that 7 is kept.
            settings.SetSendInterval(7);
            // The first played day is sent as an eight-digit year-month-day number, and an unset
            // last day is sent as 0.
            var statistic = new GameStatistic { TotalPlayed = 2, FirstPlayedDay = new DateTime(2026, 3, 9) };
            var features = new FeatureService();
            features.EnableFeatures(new[] { "iap.fourtwelve.adfreesingle" });
            var service = new GameService();

            using (var server = new StatisticsServer(0, 8, "Hallo"))
            {
                Environment.SetEnvironmentVariable("FOURTWELVE_STATISTICS_URL", server.Url);
                // Blocks on a pool thread until the send finishes, then reads its result; true
                // means the server answered.
                Assert.True(Task.Run(() => service.SendStatisticAsync(statistic, features)).Result);
                JsonElement record = JsonDocument.Parse(server.Records.Single().Body).RootElement;
                Assert.Equal("A", record.GetProperty("AtoZ").GetString());
                Assert.Equal(20260309, record.GetProperty("FirstDay").GetInt32());
                Assert.Equal(0, record.GetProperty("LastDay").GetInt32());
            }
            Environment.SetEnvironmentVariable("FOURTWELVE_STATISTICS_URL", "http://127.0.0.1:9/");
            Assert.Equal(7, settings.GetSendInterval());
            Assert.Equal(8, settings.GetServerMsgId());
            Assert.Equal("Hallo", settings.GetServerMsg());

            // The server is disposed by now and the address points where nothing listens, so the
            // send fails and returns false.
            Assert.False(Task.Run(() => service.SendStatisticAsync(statistic, features)).Result);
            // A null statistic also gives false.
            Assert.False(Task.Run(() => service.SendStatisticAsync(null, features)).Result);
        }
    }
}
