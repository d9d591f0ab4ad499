/*
 * Checks the products page, features unlocked by purchases, and the receipt kept offline.
 * Purchases go through CrossInAppBilling.Current: by default the unpaid store, which lists
 * products and refuses every sale, and for some tests PaidStore, put in by WithStore. WithStore
 * puts the unpaid store back even when the action fails, so later tests see no purchases. Tests
 * that restart after WithStore check that a bought product lasts without the store that sold it.
 * The FeatureService and OfflinePurchases tests call the services directly; the receipt test gives
 * its process a data folder of its own and deletes it at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FourTwelve2;
using FourTwelve2.Droid;
using Plugin.InAppBilling;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace FourTwelve.Tests
{
    /// <summary>The products page, purchases unlocking features and the receipt kept
    /// offline.</summary>
    public class PurchaseTests
    {
        /// <summary>A store that sells: test code only, in place of the unpaid stand-in.</summary>
        sealed class PaidStore : IInAppBilling
        {
            /// <summary>
            /// Purchases pile up in this list; GetPurchasesAsync hands out a copy, so callers
            /// cannot change it.
            /// </summary>
            readonly List<InAppBillingPurchase> _owned = new List<InAppBillingPurchase>();

            public Task<bool> ConnectAsync() => Task.FromResult(true);

            public Task DisconnectAsync() => Task.CompletedTask;

            /// <summary>
            /// Every id asked for is known, at 1,00 € or 1 000 000 micros. The Select is not
            /// materialized, so each enumeration builds new product objects.
            /// </summary>
            public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds) =>
                Task.FromResult(productIds.Select(id => new InAppBillingProduct { ProductId = id, LocalizedPrice = "1,00 €", MicrosPrice = 1000000 }));

            public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) =>
                Task.FromResult<IEnumerable<InAppBillingPurchase>>(_owned.ToList());

            /// <summary>
            /// Every purchase succeeds, and its id and token are built from the product id; buying
            /// the same product again adds a second entry.
            /// </summary>
            public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
            {
                var purchase = new InAppBillingPurchase
                {
                    Id = "GPA." + productId,
                    ProductId = productId,
                    PurchaseToken = "token-" + productId,
                    TransactionDateUtc = DateTime.UtcNow,
                    State = PurchaseState.Purchased,
                };
                _owned.Add(purchase);
                return Task.FromResult(purchase);
            }

            public Task<bool> ConsumePurchaseAsync(string productId, string purchaseToken) => Task.FromResult(true);

            public Task<bool> AcknowledgePurchaseAsync(string purchaseToken) => Task.FromResult(true);
        }

        /// <summary>Runs the action with the store in place of the unpaid stand-in.</summary>
        static void WithStore(IInAppBilling store, Action action)
        {
            // Current is static and shared by all tests, so the previous store is kept here to be
            // put back.
            IInAppBilling unpaid = CrossInAppBilling.Current;
            CrossInAppBilling.Current = store;
            try
            {
                action();
            }
            finally
            {
                // Runs even when the action throws.
                CrossInAppBilling.Current = unpaid;
            }
        }

        [Fact]
        public void TheProductsPageListsTheStoreAndBuyingFailsUnpaid()
        {
            using var phone = new Phone().Start();
            phone.Tap("🎮");
            phone.Tap("⟨HamIcon⟩");
            phone.Tap("🛒 Erweiterungen");
            Assert.Contains("Werbefrei", phone.Device.Texts);
            Assert.Contains("Spende", phone.Device.Texts);
            // Reads the products behind the list on screen; their prices come from the catalogue
            // file that the unpaid store reads.
            var products = (IEnumerable<Product>)((ContentPage)FormsHost.CurrentPage).Content.LogicalChildren.OfType<CollectionView>().Single().ItemsSource;
            Assert.Equal(new[] { "3,29 €", "1,99 €" }, products.Select(p => p.Price));

            // The first Kaufen on the page buys the ad-free product; the refusal error's name
            // appears in the dialog text.
            phone.Tap("Kaufen");
            Assert.Contains("store: purchase of iap.fourtwelve.adfreesingle refused (unpaid)", phone.Screen);
            Assert.Contains("Der Kauf konnte nicht abgeschlossen werden. (PaymentNotAllowed)", phone.Screen);
            phone.Do("answer OK");

            // The unpaid store returns no purchases, so the restore finds nothing and Kaufen
            // stays.
            phone.Tap("Käufe wiederherstellen");
            Assert.Contains("Kaufen", phone.Device.Texts);
            phone.Tap("Schließen");
            Assert.Contains("🎛", phone.Device.Texts);
        }

        [Fact]
        public void BuyingAdFreeUnlocksBoardsAndOdoAndRemovesAdsAfterARestartToo()
        {
            // The phone is created outside WithStore but started inside it, so the app meets the
            // paid store from the start.
            using var phone = new Phone();
            WithStore(new PaidStore(), () =>
            {
                phone.Start();
                phone.Tap("🎮");
                for (int i = 0; i < 4; i++)
                {
                    phone.Do("swipe up");
                }
                // The first Kaufen, on locked board D, opens the products page; the second buys
                // the first product listed there.
                phone.Tap("Kaufen");
                phone.Tap("Kaufen");
                Assert.Contains("✅", phone.Device.Texts);
                phone.Tap("Schließen");
                Assert.Contains("Spielblatt D", phone.Device.Texts);
                Assert.DoesNotContain("Kaufen", phone.Device.Texts);
                phone.Tap("⊗");
                Assert.DoesNotContain("⟨ad: blank banner⟩", phone.Device.Texts);
            });

            // The restart runs with the unpaid store back in place, so no ads and the unlocked Odo
            // must come from the receipt the app kept.
            phone.Restart();
            // No ads line at all means ads are not even initialized.
            Assert.DoesNotContain("ads:", phone.Screen);
            phone.Tap("🎮");
            for (int i = 0; i < 4; i++)
            {
                phone.Do("swipe up");
            }
            phone.Tap("Odo");
            phone.Tap("⟨PlayFrame⟩");
            Assert.Contains("Spielblatt D / Odo-A", phone.Device.Texts);
            Assert.DoesNotContain("ads: interstitial", phone.Screen);

            // Field (0, 4) is item 5 and field (1, 4) is item 17; a single tap marks both.
            phone.TapField(0, 4);
            Assert.Equal("X◯╷", phone.Text(5));
            Assert.Equal("X◯╵", phone.Text(17));
        }

        [Fact]
        public void FeaturesFollowTheProductsBought()
        {
            var features = new FeatureService();
            // Feat001 and Feat503 are on without any purchase; Feat504 is not.
            Assert.True(features.IsFeatureEnabled("Feat001"));
            Assert.True(features.IsFeatureEnabled("Feat503"));
            Assert.False(features.IsFeatureEnabled("Feat504"));

            // A donation product together with a null entry enables nothing new and returns false.
            Assert.False(features.EnableFeatures(new[] { "don.fourtwelve.don1", null }));
            Assert.True(features.EnableFeatures(new[] { "iap.fourtwelve.doris" }));
            Assert.True(features.IsFeatureEnabled("Feat504"));
            Assert.False(features.IsFeatureEnabled("Feat505"));
            // Enabling the same product a second time returns false.
            Assert.False(features.EnableFeatures(new[] { "iap.fourtwelve.doris" }));

            Assert.True(features.EnableFeatures(new[] { "iap.fourtwelve.adfreefamily" }));
            Assert.All(new[] { "Feat701", "Feat201", "Feat505", "Feat506", "Feat507" }, f => Assert.True(features.IsFeatureEnabled(f)));
        }

        [Fact]
        public async Task TheReceiptIsSavedLoadedBackedUpAndRestored()
        {
            string dir = Path.Combine(Path.GetTempPath(), "fourtwelve-test-" + Guid.NewGuid().ToString("N"));
            // The process gets the fresh folder as its data folder, so the receipt files start
            // empty.
            Host.StartProcess(dir);
            try
            {
                var purchases = new OfflinePurchases();
                purchases.Load();
                // The pending odo entry is followed by a completed purchase of the same product;
                // after loading, odo counts as purchased and only the donation stays pending.
                await purchases.AppendPendingPurchaseAsync(new PurchaseDetails { ProductId = "iap.fourtwelve.odo" });
                await purchases.AppendPurchaseAsync(new PurchaseDetails { Id = "GPA.1", ProductId = "iap.fourtwelve.odo" });
                await purchases.AppendPendingPurchaseAsync(new PurchaseDetails { ProductId = "don.fourtwelve.don1" });
                purchases.Save();

                var loaded = new OfflinePurchases();
                loaded.Load();
                string[] ids = { "iap.fourtwelve.odo", "iap.fourtwelve.doris", "don.fourtwelve.don1" };
                Assert.Equal(new[] { "iap.fourtwelve.odo" }, loaded.CheckPurchased(null, ids));
                Assert.Equal(new[] { "don.fourtwelve.don1" }, loaded.CheckPendingPurchases(ids));

                // After Backup, a Load finds no purchases; Restore and another Load bring them
                // back.
                loaded.Backup();
                loaded.Load();
                Assert.Empty(loaded.CheckPurchased(null, ids));
                loaded.Restore();
                loaded.Load();
                Assert.Equal(new[] { "iap.fourtwelve.odo" }, loaded.CheckPurchased(null, ids));

                loaded.Backup();
                // A discarded backup leaves Restore nothing to bring back.
                loaded.DiscardBackup();
                loaded.Restore();
                loaded.Load();
                Assert.Empty(loaded.CheckPurchased(null, ids));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void APurchaseTheStoreKnowsIsRestoredAtTheFirstStart()
        {
            using var phone = new Phone();
            var store = new PaidStore();
            // PaidStore completes its task at once, so the purchase is owned before the app
            // starts, without an await.
            store.PurchaseAsync("iap.fourtwelve.adfreesingle", ItemType.InAppPurchase);
            WithStore(store, () => phone.Start());
            // Owning the ad-free product at the first start skips the age prompt and the banner.
            Assert.DoesNotContain("── AgePromptPage", phone.Screen);
            Assert.DoesNotContain("⟨ad: blank banner⟩", phone.Device.Texts);
            phone.Restart();
            Assert.DoesNotContain("⟨ad: blank banner⟩", phone.Device.Texts);
        }
    }
}
