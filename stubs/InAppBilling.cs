// Stand-in for Plugin.InAppBilling: a store that lists the products asked for, with the prices of
// store-catalogue.json beside it, and answers unpaid: nothing is purchased and a purchase fails
// with a purchase error. Current is settable so that tests, and only tests, can put a store of
// their own in its place. Called members only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using StandIn;

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase,
    }

    public enum PurchaseState
    {
        Purchased,
        Purchasing,
        Restored,
        Deferred,
        PaymentPending,
    }

    public enum PurchaseError
    {
        UserCancelled,
        PaymentNotAllowed,
        AlreadyOwned,
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error)
            : base(error.ToString())
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
        public long MicrosPrice { get; set; }
        public bool HasIntroductoryPrice { get; set; }
        public string LocalizedIntroductoryPrice { get; set; }
        public long MicrosIntroductoryPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public string Payload { get; set; }
        public PurchaseState State { get; set; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync();
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType);
        Task<bool> ConsumePurchaseAsync(string productId, string purchaseToken);
        Task<bool> AcknowledgePurchaseAsync(string purchaseToken);
    }

    public static class CrossInAppBilling
    {
        public static bool IsSupported => true;

        public static IInAppBilling Current { get; set; } = new UnpaidStore();
    }

    /// <summary>Lists the catalogue's products and sells none of them.</summary>
    sealed class UnpaidStore : IInAppBilling
    {
        sealed class Entry
        {
            public string Price { get; set; }
            public long MicrosPrice { get; set; }
        }

        public Task<bool> ConnectAsync() => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        /// <summary>
        /// Reads and parses store-catalogue.json on every call, where the real plugin queries the
        /// store; itemType is ignored and ids not in the file are left out.
        /// </summary>
        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            var catalogue = JsonSerializer.Deserialize<Dictionary<string, Entry>>(
                File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "store-catalogue.json")));
            IEnumerable<InAppBillingProduct> products = productIds
                .Where(catalogue.ContainsKey)
                .Select(id => new InAppBillingProduct { ProductId = id, LocalizedPrice = catalogue[id].Price, MicrosPrice = catalogue[id].MicrosPrice })
                .ToList();
            return Task.FromResult(products);
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            return Task.FromResult<IEnumerable<InAppBillingPurchase>>(new List<InAppBillingPurchase>());
        }

        /// <summary>
        /// Throws when called, not from the returned task as the plugin's async method does; a
        /// caller that awaits the call at once sees the same exception.
        /// </summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
        {
            Host.Print($"store: purchase of {productId} refused (unpaid)");
            throw new InAppBillingPurchaseException(PurchaseError.PaymentNotAllowed);
        }

        /// <summary>
        /// Both return false whatever they are given, where the real plugin returns true once the
        /// store confirms.
        /// </summary>
        public Task<bool> ConsumePurchaseAsync(string productId, string purchaseToken) => Task.FromResult(false);

        public Task<bool> AcknowledgePurchaseAsync(string purchaseToken) => Task.FromResult(false);
    }
}
