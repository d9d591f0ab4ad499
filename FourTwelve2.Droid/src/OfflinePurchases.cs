/*
 * Keeps one receipt in memory and stores it through SecureStore. Load replaces the receipt with
 * the stored JSON, and Save writes it back; the append and update methods change only memory, so
 * their changes are lost unless Save follows. UpdatePurchases sorts the store's report into
 * purchased and pending entries, enables features for every recorded purchase, and returns those
 * that were not recorded before. The check methods filter the product ids they are given against
 * the receipt. Backup, restore and discard are passed on to SecureStore.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Plugin.InAppBilling;
using Xamarin.Forms;

[assembly: Dependency( typeof( FourTwelve2.Droid.OfflinePurchases ) )]

namespace FourTwelve2.Droid
{
    /// <summary>
    /// The purchases recorded on this device, so that features stay unlocked offline. The receipt
    /// (purchased and pending purchases as JSON) is kept by SecureStore.
    /// </summary>
    public class OfflinePurchases : IOfflinePurchases
    {
        /// <summary>
        /// AppendPurchaseAsync keeps at most one purchased entry per product id. A product can
        /// still be in both lists when it went pending after it was bought.
        /// </summary>
        private sealed class Receipt
        {
            public List<PurchaseDetails> Purchased { get; set; } = new List<PurchaseDetails>();
            public List<PurchaseDetails> Pending { get; set; } = new List<PurchaseDetails>();
        }

        /// <summary>PurchaseDetails sets some values internally; the receipt keeps them too.</summary>
        private sealed class ReceiptContractResolver : DefaultContractResolver
        {
            /// <summary>
            /// Json.NET marks a property as not writable when its setter isn't public, and
            /// deserializing then skips its value. This turns Writable on for every property that
            /// has a setter of any access.
            /// </summary>
            protected override JsonProperty CreateProperty( MemberInfo member, MemberSerialization memberSerialization )
            {
                JsonProperty property = base.CreateProperty( member, memberSerialization );
                property.Writable |= ( member as PropertyInfo )?.SetMethod != null;
                return property;
            }
        }

        /// <summary>
        /// The same settings are used to write and to read, so Load reads what Save wrote under the
        /// same rules.
        /// </summary>
        private static readonly JsonSerializerSettings ReceiptSettings = new JsonSerializerSettings { ContractResolver = new ReceiptContractResolver() };

        private readonly SecureStore _store = new SecureStore();
        /// <summary>
        /// Empty until Load runs, so a new instance answers every check with no ids.
        /// </summary>
        private Receipt _receipt = new Receipt();

        public void Load()
        {
            string json = _store.LoadPurchases();
            // Null or empty stored text gives an empty receipt instead of an error.
            _receipt = string.IsNullOrEmpty( json ) ? new Receipt() : JsonConvert.DeserializeObject<Receipt>( json, ReceiptSettings );
        }

        public bool Save()
        {
            // Writes the whole receipt, pending entries included, in place of what was stored.
            _store.SavePurchases( JsonConvert.SerializeObject( _receipt, ReceiptSettings ) );
            return true;
        }

        /// <summary>
        /// Completes before it returns, so UpdatePurchases can call it without awaiting.
        /// </summary>
        public Task AppendPurchaseAsync( PurchaseDetails purchaseDetails )
        {
            // Removing the product from both lists first lets a purchase replace a pending or
            // older entry. For example, a pending entry for product X and then a purchase of X
            // leave one purchased entry and no pending one.
            _receipt.Pending.RemoveAll( p => p.ProductId == purchaseDetails.ProductId );
            _receipt.Purchased.RemoveAll( p => p.ProductId == purchaseDetails.ProductId );
            _receipt.Purchased.Add( purchaseDetails );
            return Task.CompletedTask;
        }

        public Task AppendPendingPurchaseAsync( PurchaseDetails purchaseDetails )
        {
            // Only the pending list loses the product here, so an earlier purchased entry stays.
            _receipt.Pending.RemoveAll( p => p.ProductId == purchaseDetails.ProductId );
            _receipt.Pending.Add( purchaseDetails );
            return Task.CompletedTask;
        }

        /// <summary>Those of the products that were bought.</summary>
        public string[] CheckPurchased( IFeatureService featureService, string[] nonCosumableProductIds )
        {
            // Keeps the order and any duplicates of the ids passed in. An id counts when any
            // purchased entry has it.
            return nonCosumableProductIds.Where( id => _receipt.Purchased.Any( p => p.ProductId == id ) ).ToArray();
        }

        /// <summary>
        /// Gives the same answer as CheckPurchased for the same ids.
        /// </summary>
        public string[] HasAnyPurchased( IFeatureService featureService, string[] productIds )
        {
            return CheckPurchased( featureService, productIds );
        }

        /// <summary>
        /// Same filtering as CheckPurchased, but against the pending list.
        /// </summary>
        public string[] CheckPendingPurchases( string[] productIds )
        {
            return productIds.Where( id => _receipt.Pending.Any( p => p.ProductId == id ) ).ToArray();
        }

        /// <summary>
        /// Records what the store reports, purchased or pending, and enables what the purchases
        /// give. Returns the purchases new to this device, which are yet to be acknowledged.
        /// </summary>
        public List<PurchaseDetails> UpdatePurchases( IFeatureService featureService, List<PurchaseDetails> purchaseDetailsCollection )
        {
            var recentPurchases = new List<PurchaseDetails>();
            foreach( PurchaseDetails purchase in purchaseDetailsCollection )
            {
                // States are compared as strings with the enum names. Only Purchased and Restored
                // count as bought; any other state is recorded as pending.
                if( purchase.State == nameof( PurchaseState.Purchased ) || purchase.State == nameof( PurchaseState.Restored ) )
                {
                    // This must be checked before AppendPurchaseAsync, which adds the product and
                    // would hide that it is new.
                    if( !_receipt.Purchased.Any( p => p.ProductId == purchase.ProductId ) )
                    {
                        recentPurchases.Add( purchase );
                    }
                    AppendPurchaseAsync( purchase );
                }
                else
                {
                    AppendPendingPurchaseAsync( purchase );
                }
            }
            // Enables the features of every recorded purchase, not only those in this report. A
            // receipt holding two products and a report naming one still enables both.
            featureService.EnableFeatures( _receipt.Purchased.Select( p => p.ProductId ).ToArray() );
            return recentPurchases;
        }

        /// <summary>Boards C to G are GameModel 3 to 7 and features Feat503 to Feat507.</summary>
        public void SetModelUsed( int gameModel )
        {
            // The flag is kept by SecureStore, and this class holds no copy of it.
            _store.SetFeatureIsUsed( $"Feat50{gameModel}" );
        }

        public bool CanMakePayments()
        {
            // Answers whether the billing plugin is supported on the device; no purchase is looked
            // at.
            return CrossInAppBilling.IsSupported;
        }

        /// <summary>
        /// Backup, Restore and DiscardBackup leave _receipt as it is. Only Load reads stored data
        /// into it.
        /// </summary>
        public void Backup()
        {
            _store.BackupPurchases();
        }

        public void Restore()
        {
            _store.RestorePurchases();
        }

        public void DiscardBackup()
        {
            _store.DiscardBackup();
        }
    }
}
