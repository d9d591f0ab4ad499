/*
 * Coordinates the app's in-app purchases. It asks the store for prices and existing purchases
 * through the InAppBilling plugin, mirrors those purchases into an offline purchase store from
 * DependencyService, and turns owned product ids into enabled features through IFeatureService.
 * The online paths (GetProducts, CheckPurchasesOnlineAsync, OnBuyProduct) connect, query or buy,
 * record the results offline, acknowledge or consume them, and disconnect in a finally block. The
 * offline path reloads the saved list and recomputes features and pending state. Three nullable
 * flags cache purchase and pending state between calls. PurchasesChanged is raised on a background
 * task and PurchaseFailed on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FourTwelve2.Resources;
using MvvmHelpers.Commands;
using Plugin.InAppBilling;
using Xamarin.Forms;

namespace FourTwelve2
{
	internal sealed class PurchaseModel
	{
		/// <summary>
		/// Present in the product map but absent from AlltimeProductIds, so neither offline nor
		/// online checks enable it. GetProducts also forces it to be unbuyable with no purchase
		/// details.
		/// </summary>
		private const string IAPID1 = "iap.fourtwelve.charlize";
		private const string IAPID2 = "iap.fourtwelve.doris";
		private const string IAPID3 = "iap.fourtwelve.emma";
		private const string IAPID4 = "iap.fourtwelve.frida";
		private const string IAPID5 = "iap.fourtwelve.gloria";
		private const string IAPID201 = "iap.fourtwelve.odo";
		private const string IAPID555 = "iap.fourtwelve.adfreesingle";
		private const string IAPID556 = "iap.fourtwelve.adfreefamily";

		private const string DONID1 = "don.fourtwelve.don1";

		/// <summary>
		/// Purchases of these ids are recognised by offline checks and by the online purchase
		/// filter. It includes products flagged IsNoMoreAvailable, which ToOrderedProductList never
		/// shows but which still count as owned.
		/// </summary>
		private static readonly string[] AlltimeProductIds = {
			IAPID2, IAPID3, IAPID4, IAPID5, IAPID201, IAPID555, DONID1
		};

		/// <summary>
		/// Only these ids are queried for store prices and checked for pending purchases. A product
		/// can therefore get a price, and appear for sale, only if its id is here.
		/// </summary>
		private static readonly string[] ProductIds = {
			IAPID555, DONID1
		};

		/// <summary>
		/// A pending id from this list sets both the pending-purchase flag and the pending-feature
		/// flag.
		/// </summary>
		private static readonly string[] NonCosumableProductIds = {
			IAPID555, DONID1
		};

		/// <summary>
		/// Empty, so the consumable loop in DetermineHasPendingChanges never matches. As a result,
		/// _hasPendingPurchases always equals _hasPendingFeatures.
		/// </summary>
		private static readonly string[] ConsumableIds = Array.Empty<string>();

   		/// <summary>
   		/// If any of these features is already enabled, GetProducts marks IAPID555 as not buyable
   		/// and clears its purchase details.
   		/// </summary>
   		private static readonly string[] OldFeatures = {
   			"Feat201", "Feat504", "Feat505", "Feat506", "Feat507"
   		};

		/// <summary>
		/// Each flag is tri-state: null means "not computed yet", and the next public query
		/// recomputes and stores it.
		/// </summary>
		private bool? _hasAnythingPurchased;
  		private bool? _hasPendingPurchases;
  		private bool? _hasPendingFeatures;

		public PurchaseModel()
		{
		}
		
   		/// <summary>
   		/// Loads the offline list, enables features for every recognised owned id and refreshes
   		/// both pending caches. It returns whether a purchase is pending, or false when no offline
   		/// store is registered.
   		/// </summary>
   		internal async Task<bool> CheckPurchasesOfflineAsync()
		{
			// Clearing this cache makes the next HasAnythingPurchased call re-read the feature
			// service.
			_hasAnythingPurchased = null;
   
   			IOfflinePurchases offlinePurchases = await LoadOfflinePurchasesAsync();
   			if(offlinePurchases != null)
   			{
   				IFeatureService featureService = DependencyService.Get<IFeatureService>();
   				string[] purchasedIds = offlinePurchases.CheckPurchased(featureService, AlltimeProductIds);
   				// EnableFeatures reports whether anything changed, and listeners are notified only
   				// in that case.
   				bool featureChanged = featureService.EnableFeatures(purchasedIds);
   
   				// Check pending purchases
   				string[] pendingIds = offlinePurchases.CheckPendingPurchases(ProductIds);
   				// Sets both pending caches, so reading .Value below cannot hit a null.
   				DetermineHasPendingChanges(pendingIds);
   
   				if(featureChanged)
  				{
					RaisePurchasesChanged();
   				}
   
   				return _hasPendingPurchases.Value;
   			}
   
   			return false;
		}
		
   		/// <summary>
   		/// CheckPerformed is true only when the store connected and returned a purchase list. Any
   		/// exception is swallowed and yields (false, false), after disconnecting.
   		/// </summary>
   		internal async Task<(bool CheckPerformed, bool HasPendingPurchase)> CheckPurchasesOnlineAsync()
   		{
   			if(!CrossInAppBilling.IsSupported)
   			{
   				return (false, false);
   			}
   
   			IInAppBilling billing = CrossInAppBilling.Current;
   
   			try
   			{
   				bool isConnected = await billing.ConnectAsync();
   				if(!isConnected)
   				{
   					return (false, false);
   				}
   
   				IEnumerable<InAppBillingPurchase> purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);
   				if(purchases != null)
   				{
   					List<InAppBillingPurchase> recentPurchases = new List<InAppBillingPurchase>();
   
   					foreach(InAppBillingPurchase purchase in purchases)
   					{
   						string productId = purchase?.ProductId;
   						// Purchases of ids not in AlltimeProductIds are neither persisted nor
   						// acknowledged.
   						if(!string.IsNullOrEmpty(productId) && Contains(AlltimeProductIds, productId))
  						{
   							recentPurchases.Add(purchase);
   						}
   					}
   
   					(bool hasPendingPurchases, List<PurchaseDetails> purchaseDetails) = await UpdatePurchasesAsync(recentPurchases);
   
   					// Runs after UpdatePurchasesAsync has saved, and only for the details that the
   					// offline store's UpdatePurchases returned.
   					await ConsumeRecentPurchasesAsync(billing, purchaseDetails);
   
   					return (true, hasPendingPurchases);
   				}
   
   				return (false, false);
   			}
   			catch(InAppBillingPurchaseException)
   			{
   			}
   			catch(Exception)
   			{
   			}
   			finally
   			{
   				// Runs on every exit from the try, including the early not-connected return.
   				await billing.DisconnectAsync();
   			}
   
   			return (false, false);
   		}
   
		public event EventHandler PurchasesChanged;
		public event EventHandler<PurchaseFailedEventArgs> PurchaseFailed;

		private void RaisePurchasesChanged()
		{
			// Handlers run on a thread-pool thread, so subscribers that touch UI must marshal to
			// the main thread themselves.
			Task.Run(() => PurchasesChanged?.Invoke(this, EventArgs.Empty));
		}

		/// <summary>
		/// A user cancellation raises nothing. A null error still raises the event, with a null
		/// Reason.
		/// </summary>
		private void RaisePurchaseFailed(PurchaseError? purchaseError)
		{
			// Return BEGIN ---
			if(purchaseError.HasValue && purchaseError.Value == PurchaseError.UserCancelled)
			{
				return;
			}
			// Return END ---

			PurchaseFailedEventArgs eventArgs = new PurchaseFailedEventArgs();
   
   			eventArgs.Reason = purchaseError.HasValue ? purchaseError.Value.ToString() : null;
   
   			Device.BeginInvokeOnMainThread(() =>
   			{
   				PurchaseFailed?.Invoke(this, eventArgs);
   			});
		}

   		/// <summary>
   		/// Returns null when billing is unsupported or the connection fails. Otherwise it always
   		/// returns a list, even if a store call threw, because exceptions are swallowed and the
   		/// post-processing below still runs on the map.
   		/// </summary>
   		internal async Task<IList<Product>> GetProducts()
   		{
   			if(!CrossInAppBilling.IsSupported)
   			{
   				return null;
   			}
   
   			// The map is built fresh on each call, so the prices and flags set below live only in
   			// this call's products.
   			IDictionary<string, Product> productMap = GetProductMap();
   			IInAppBilling billing = CrossInAppBilling.Current;
   			bool hasNews = false;
   			bool hasPendingChanges = false;
   
   			try
   			{
   				bool isConnected = await billing.ConnectAsync();
   				if(!isConnected)
   				{
   					return null;
   				}
   
   				IEnumerable<InAppBillingProduct> items = await billing.GetProductInfoAsync(ItemType.InAppPurchase, ProductIds);
   				if(items != null)
   				{
   					// One command is shared by every product; its CanExecute reads the CanBuy of
   					// whichever product is passed.
   					AsyncCommand<Product> buyCommand = new AsyncCommand<Product>(OnBuyProduct, (o) => CanBuyProduct(o), OnBuyException);
   
   					foreach(InAppBillingProduct item in items)
   					{
   						string productId = item?.ProductId;
   						if(!string.IsNullOrEmpty(productId) && productMap.TryGetValue(productId, out Product product))
   						{
   							// The introductory price and its micros value are used instead of the
   							// regular ones whenever the store reports one.
   							product.Price = item.HasIntroductoryPrice ? item.LocalizedIntroductoryPrice : item.LocalizedPrice;
   							product.MicrosPrice = item.HasIntroductoryPrice ? item.MicrosIntroductoryPrice : item.MicrosPrice;
   							product.BuyCommand = buyCommand;
   						}
   					}
   				}
   
 				IEnumerable<InAppBillingPurchase> purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);
   				if(purchases != null)
   				{
   					bool hasPending = false;
   					List<InAppBillingPurchase> recentPurchases = new List<InAppBillingPurchase>();
   
   					foreach(InAppBillingPurchase purchase in purchases)
   					{
   						string productId = purchase?.ProductId;
   						// productMap also holds retired ids, so their state is updated here even
   						// though ToOrderedProductList later drops them.
   						if(!string.IsNullOrEmpty(productId) && productMap.TryGetValue(productId, out Product product))
   						{
   							product.IsPurchasePending = IsPurchasePending(purchase.State);
   							hasPending |= product.IsPurchasePending;
   
   							// For example, Purchased or Restored gives CanBuy false with details
   							// set; Deferred gives pending true, CanBuy false and null details; any
   							// other state leaves CanBuy true.
   							product.CanBuy = !product.IsPurchasePending && !IsPurchased(purchase.State);
   							product.PurchaseDetails = IsPurchased(purchase.State) ? ToPurchaseDetails(purchase, product) : null;
   
   							// Set for any known product found among the purchases, whatever its
   							// state.
   							hasNews = true;
   							recentPurchases.Add(purchase);
   						}
   					}
   
   					(bool hasPendingPurchases, List<PurchaseDetails> purchaseDetails) = await UpdatePurchasesAsync(recentPurchases);
   					hasPendingChanges = hasPendingPurchases;
   
   					await ConsumeRecentPurchasesAsync(billing, purchaseDetails);
   				}
   			}
   			catch(InAppBillingPurchaseException)
   			{
   			}
   			catch(Exception)
   			{
   			}
   			finally
   			{
   				await billing.DisconnectAsync();
   			}
   
   			// Applied after the store queries, so it holds even when they failed.
   			if(productMap.TryGetValue(IAPID1, out Product iap1))
			{
				iap1.IsPurchasePending = false;
				iap1.CanBuy = false;
				iap1.PurchaseDetails = null;
			}
   
   			// Once the family product is owned (not buyable), the single product is taken out of
   			// the result.
   			if(productMap.TryGetValue(IAPID556, out Product product5)
   				&& !product5.CanBuy
   				&& productMap.ContainsKey(IAPID555))
   			{
   				// IAPID556 purchased. Hide/Remove IAPID555
   				productMap.Remove(IAPID555);
   			}
   
   			// Re-reads the map, because the entry may have just been removed.
   			if(productMap.TryGetValue(IAPID555, out product5))
  			{
   				// Is IAPID555 replaced by IAPID556?
   				IFeatureService featureService = DependencyService.Get<IFeatureService>();
   				foreach(string entry in OldFeatures)
   				{
   					if(featureService.IsFeatureEnabled(entry))
   					{
   						product5.CanBuy = false;
   						product5.PurchaseDetails = null;
   						break;
   					}
   				}
   			}
   
   			IList<Product> result = ToOrderedProductList(productMap);
   
   			if(hasPendingChanges)
   			{
   				VerifyPurchases(result);
   			}

			if(hasNews)
			{
				RaisePurchasesChanged();
			}

			return result;
		}

  		/// <summary>
  		/// Donations are consumed and everything else is acknowledged. It returns only the last
  		/// call's result, false for an empty list, and false on an exception, which also skips the
  		/// remaining items.
  		/// </summary>
  		private async Task<bool> ConsumeRecentPurchasesAsync(IInAppBilling billing, List<PurchaseDetails> recentPurchases)
   		{
   			try
   			{
   				bool result = false;
   				foreach(PurchaseDetails purchaseDetails in recentPurchases)
   				{
   					if(purchaseDetails.IsDonate)
   					{
   						result = await billing.ConsumePurchaseAsync(purchaseDetails.ProductId, purchaseDetails.PurchaseToken);
   					}
   					else
   					{
   						result = await billing.AcknowledgePurchaseAsync(purchaseDetails.PurchaseToken);
   					}
   				}
   
   				return result;
   			}
   			catch(InAppBillingPurchaseException)
   			{
   			}
   			catch(Exception)
   			{
   			}
   			
			// Reached only when an exception was swallowed above.
			return false;
		}
		
   		private void OnBuyException(Exception ex)
   		{
   		}
   
   		private void VerifyPurchases(IList<Product> products)
   		{
   		}
   
   		/// <summary>
   		/// Restored counts as owned, just like Purchased.
   		/// </summary>
   		private static bool IsPurchased(PurchaseState state)
   		{
   			return (state == PurchaseState.Purchased || state == PurchaseState.Restored);
   		}
   
  		/// <summary>
  		/// These states mean the store has not finished the payment.
  		/// </summary>
  		private static bool IsPurchasePending(PurchaseState state)
  		{
  			return (state == PurchaseState.Purchasing || state == PurchaseState.Deferred || state == PurchaseState.PaymentPending);
  		}

  		/// <summary>
  		/// Products are emitted in GetProductIdsOrdered order, so map entries not yielded there
  		/// never appear. A product is also dropped if it is retired, or if it has neither a price
  		/// nor purchase details.
  		/// </summary>
  		private IList<Product> ToOrderedProductList(IDictionary<string, Product> productMap)
		{
			List<Product> resultList = new List<Product>();
   
			if(productMap != null)
			{
				foreach(string productId in GetProductIdsOrdered())
				{
					if(productMap.TryGetValue(productId, out Product product))
					{
   						if(!product.IsNoMoreAvailable && (!string.IsNullOrEmpty(product.Price) || product.PurchaseDetails != null))
   						{
   							resultList.Add(product);
   						}
   					}
   				}
   			}
			
   			return resultList;
   		}
   
		/// <summary>
		/// Backs up the offline list before the online check. The backup is discarded only if the
		/// check ran; otherwise, or on an exception, it is restored. If the backup itself throws,
		/// nothing further is attempted.
		/// </summary>
		internal async Task<(bool checkPerformed, bool hasPendingPurchases)> RestorePurchasesAsync()
   		{
   			IOfflinePurchases service = await LoadOfflinePurchasesAsync();
   
   			// Backup --- ***
   			if(service != null)
   			{
   				try
   				{
   					service.Backup();
   				}
   				catch(Exception)
   				{
   					return (false, false);
   				}
   			}
   
   			// Restore online purchases --- ***
   			try
   			{
   				(bool restoredPurchases, bool hasPendingPurchases) = await CheckPurchasesOnlineAsync();
   				if(restoredPurchases)
   				{
   					// Discard backup
   					service?.DiscardBackup();
   				}
   				else
   				{
   					// Restore offline purchase list
					service?.Restore();
				}
   
   				return (restoredPurchases, hasPendingPurchases);
			}
			catch(Exception)
			{
				// Restore offline purchase list
				if(service != null)
				{
					service.Restore();
				}
			}

			return (false, false);
		}

		/// <summary>
		/// Sets the display order of the sale list; ids not yielded here are never shown.
		/// </summary>
		private IEnumerable<string> GetProductIdsOrdered()
		{
			yield return IAPID555;
			yield return DONID1;
		}

		/// <summary>
		/// Every product starts buyable. Retired entries are kept only so their purchases can be
		/// matched.
		/// </summary>
		private IDictionary<string, Product> GetProductMap()
		{
   			Dictionary<string, Product> productMap = new Dictionary<string, Product>
   			{
   				// Purchase IDs
   				[IAPID1] = new Product { Id = IAPID1, Alias = "IAP001", Name = AppTexts.IAP001Title, Description = AppTexts.IAP001Description, CanBuy = true, IsNoMoreAvailable = true },
   				[IAPID2] = new Product { Id = IAPID2, Alias = "IAP002", Name = AppTexts.IAP002Title, Description = AppTexts.IAP002Description, CanBuy = true, IsNoMoreAvailable = true },
   				[IAPID3] = new Product { Id = IAPID3, Alias = "IAP003", Name = AppTexts.IAP003Title, Description = AppTexts.IAP003Description, CanBuy = true, IsNoMoreAvailable = true },
   				[IAPID4] = new Product { Id = IAPID4, Alias = "IAP004", Name = AppTexts.IAP004Title, Description = AppTexts.IAP004Description, CanBuy = true, IsNoMoreAvailable = true },
   				[IAPID5] = new Product { Id = IAPID5, Alias = "IAP005", Name = AppTexts.IAP005Title, Description = AppTexts.IAP005Description, CanBuy = true, IsNoMoreAvailable = true },
   				[IAPID201] = new Product { Id = IAPID201, Alias = "IAP201", Name = AppTexts.IAP201Title, Description = AppTexts.IAP201Description, CanBuy = true, IsNoMoreAvailable = true },
   				[IAPID555] = new Product { Id = IAPID555, Alias = "IAP555", Name = AppTexts.IAP555Title, Description = AppTexts.IAP555Description, CanBuy = true },
   
   				// Donation IDs
   				[DONID1] = new Product { Id = DONID1, Alias = "DON001", Name = AppTexts.DonateTitle, Description = AppTexts.DonateDescriptionShort, IsDonate = true, CanBuy = true },
   			};
   
   			return productMap;
		}

		/// <summary>
		/// IsBusy stays true from before connecting until the finally block. An unconnected store
		/// returns without raising PurchaseFailed.
		/// </summary>
		async Task OnBuyProduct(Product product)
		{
			if(product == null || !CrossInAppBilling.IsSupported)
			{
				return;
			}

			InAppBillingPurchase purchase = null;
			PurchaseError? purchaseError = null;
   			bool failed = false;
   			
   			IInAppBilling billing = CrossInAppBilling.Current;
  			try
   			{
   				product.IsBusy = true;
				bool isConnected = await billing.ConnectAsync();
				if(!isConnected)
				{
					return;
				}

				string productId = product.Id;
    			DateTime startTime = DateTime.UtcNow;
    
 				purchase = await billing.PurchaseAsync(productId, ItemType.InAppPurchase);
    			DateTime endTime = DateTime.UtcNow;
   				// A null result from the store counts as a failure with no reason.
   				if(purchase == null)
   				{
   					failed = true;
   				}
   				else if(IsPurchased(purchase.State))
   				{
   					product.CanBuy = false;
   
   					// Only a fresh Purchased result is consumed or acknowledged; a Restored one is
   					// just recorded.
   					if(purchase.State == PurchaseState.Purchased)
   					{
   						if(product.IsDonate)
   						{
   							await billing.ConsumePurchaseAsync(product.Id, purchase.PurchaseToken);
   						}
   						else
   						{
   							await billing.AcknowledgePurchaseAsync(purchase.PurchaseToken);
   						}
   					}
   
    					await AfterPurchasedAsync(purchase, product);
   				}
   				else if(IsPurchasePending(purchase.State))
   				{
   					product.CanBuy = false;
   
   					await AfterPurchasePendingAsync(purchase, product);
   				}
   			}
   			catch(InAppBillingPurchaseException purchaseEx)
  			{
   				failed = true;
   				purchaseError = purchaseEx.PurchaseError;
   				// AlreadyOwned is treated as success. Here purchase is still null, so
   				// ToPurchaseDetails builds a record from the product with a generated id.
   				if(purchaseError == PurchaseError.AlreadyOwned)
   				{
   					failed = false;
   					purchaseError = null;
   
   					product.CanBuy = false;
   					
   					await AfterPurchasedAsync(purchase, product);
  				}
   			}
  			catch(Exception)
   			{
   				failed = true;
  			}
   			finally
   			{
 				await billing.DisconnectAsync();
   				product.IsBusy = false;
   			}
   
   			if(failed)
   			{
   				RaisePurchaseFailed(purchaseError);
   			}
   		}

		/// <summary>
		/// Persists the given store purchases and reports pending state. Each record built here has
		/// no product, so it carries no price, alias or donate flag of its own. Returns false with
		/// an empty list when there is no offline store or anything throws.
		/// </summary>
		private async Task<(bool HasPendingChanges, List<PurchaseDetails> PurchaseDetails)> UpdatePurchasesAsync(List<InAppBillingPurchase> purchases)
		{
			try
			{
   				IOfflinePurchases offlinePurchases = await LoadOfflinePurchasesAsync();
   				if(offlinePurchases != null)
   				{
					List<PurchaseDetails> purchaseList = new List<PurchaseDetails>();
   
					foreach(InAppBillingPurchase purchase in purchases)
					{
   						PurchaseDetails pd = ToPurchaseDetails(purchase, null);
   						purchaseList.Add(pd);
   					}
   
 					IFeatureService featureService = DependencyService.Get<IFeatureService>();
   					// The returned list, not the input, decides what ConsumeRecentPurchasesAsync
   					// will acknowledge or consume.
   					List<PurchaseDetails> recentPurchases = offlinePurchases.UpdatePurchases(featureService, purchaseList);
   
					string[] pendingIds = offlinePurchases.CheckPendingPurchases(ProductIds);
					bool hasPendingPurchases = false;
   					foreach(string productId in pendingIds)
   					{
   						// Skips null entries, and ignores ids outside ProductIds even if the store
   						// reported them as pending.
   						if(productId != null && Contains(ProductIds, productId))
   						{
   							hasPendingPurchases = true;
						}
   					}
 
					// Saved before returning, so the callers' acknowledge or consume step runs
					// only after the record is stored.
					offlinePurchases.Save();
   				
 					return (hasPendingPurchases, recentPurchases);
   				}
     				
   				return (false, new List<PurchaseDetails>(0));
			}
			catch(Exception)
			{
   				return (false, new List<PurchaseDetails>(0));
			}
		}

   		/// <summary>
   		/// Appends and saves the purchase, then checks only this product's id and raises
   		/// PurchasesChanged if that enables a feature.
   		/// </summary>
   		private async Task AfterPurchasedAsync(InAppBillingPurchase purchase, Product product)
   		{
   			IOfflinePurchases offlinePurchases = await LoadOfflinePurchasesAsync();
    			if(offlinePurchases != null)
   			{
   				PurchaseDetails purchaseDetails = ToPurchaseDetails(purchase, product);
				await offlinePurchases.AppendPurchaseAsync(purchaseDetails);
   
   				offlinePurchases.Save();
   
   				IFeatureService featureService = DependencyService.Get<IFeatureService>();
   				string[] pendingIds = offlinePurchases.CheckPurchased(featureService, new[] { product.Id });
   				if(featureService.EnableFeatures(pendingIds))
   				{
   					RaisePurchasesChanged();
   				}
   			}
   		}
   
   		/// <summary>
   		/// A pending purchase is recorded, but no features are enabled for it.
   		/// </summary>
   		private async Task AfterPurchasePendingAsync(InAppBillingPurchase purchase, Product product)
   		{
   			IOfflinePurchases offlinePurchases = await LoadOfflinePurchasesAsync();
   			if(offlinePurchases != null)
   			{
   				PurchaseDetails purchaseDetails = ToPurchaseDetails(purchase, product);
   				await offlinePurchases.AppendPendingPurchaseAsync(purchaseDetails);
   
   				offlinePurchases.Save();
   			}
   		}
   
   		/// <summary>
   		/// Both arguments null gives null. A null purchase gives a generated record whose id is
   		/// "ng" plus the GUID's 32 hex digits. Otherwise the store's fields are copied, and the
   		/// price, alias and donate flag come from the product when one is given.
   		/// </summary>
   		private PurchaseDetails ToPurchaseDetails(InAppBillingPurchase purchase, Product product)
   		{
   			if(purchase == null && product == null)
   			{
   				return null;
   			}
   
   			if(purchase == null)
   			{
   				return new PurchaseDetails
   				{
   					Id = $"ng{Guid.NewGuid().ToString("N")}",
   					ProductId = product.Id,
   					TransactionDateUtc = DateTime.Today,
   					Price = product?.Price,
   					MicrosPrice = product?.MicrosPrice ?? 0L,
   					Alias = product?.Alias,
   					IsDonate = product?.IsDonate ?? false,
   				};
    			}
   
   			return new PurchaseDetails
   			{
   				Id = purchase.Id,
   				ProductId = purchase.ProductId,
   				PurchaseToken = purchase.PurchaseToken,
   				TransactionDateUtc = purchase.TransactionDateUtc,
   				Payload = purchase.Payload,
   				State = purchase.State.ToString(),
   				Price = product?.Price,
   				MicrosPrice = product?.MicrosPrice ?? 0L,
   				Alias = product?.Alias,
   				IsDonate = product?.IsDonate ?? false,
   			};
   		}
   
   		/// <summary>
   		/// Load runs synchronously on every call, so each caller sees the latest saved state. The
   		/// result is null if no implementation is registered.
   		/// </summary>
   		private Task<IOfflinePurchases> LoadOfflinePurchasesAsync()
   		{
   			IOfflinePurchases offlinePurchases = DependencyService.Get<IOfflinePurchases>();
   			offlinePurchases?.Load();
   
   			return Task.FromResult(offlinePurchases);
   		}

		/// <summary>
		/// Anything that is not a Product, including null, cannot be bought.
		/// </summary>
		private bool CanBuyProduct(object o)
		{
			Product product = o as Product;
			return product?.CanBuy ?? false;
  		}

  		/// <summary>
  		/// Only the four listed models are recorded; the enum value is stored as its integer.
  		/// </summary>
  		public void SetModelUsed(GameModel gameModel)
  		{
  			if(!IsInAppModel(gameModel))
  			{
  				return;
  			}

			IOfflinePurchases service = DependencyService.Get<IOfflinePurchases>();
			service.SetModelUsed((int)gameModel);
   		}

		private bool IsInAppModel(GameModel gameModel)
		{
			switch(gameModel)
			{
				case GameModel.Alt6:
				case GameModel.Alt5:
				case GameModel.Alt7:
				case GameModel.Alt4:
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// Forces the next HasAnythingPurchased call to query the feature service again.
		/// </summary>
		public void SetDirtyHasAnythingPurchased()
		{
			_hasAnythingPurchased = null;
		}

		public bool HasAnythingPurchased()
		{
			if(_hasAnythingPurchased != null)
			{
				return _hasAnythingPurchased.Value;
			}

			_hasAnythingPurchased = DetermineHasAnythingPurchased();
			return _hasAnythingPurchased.Value;
		}

		/// <summary>
		/// Only the Feat701 feature counts as "anything purchased".
		/// </summary>
		private bool DetermineHasAnythingPurchased()
		{
			IFeatureService featureService = DependencyService.Get<IFeatureService>();
			if(featureService.IsFeatureEnabled("Feat701"))
			{
				return true;
			}

			return false;
		}

  		/// <summary>
  		/// On a cache miss, the offline list is reloaded, and both pending caches are filled at
  		/// once.
  		/// </summary>
  		public bool HasPendingPurchases()
  		{
  			if(_hasPendingPurchases != null)
  			{
  				return _hasPendingPurchases.Value;
  			}
  
  			DetermineHasPendingChanges();
  			return _hasPendingPurchases.Value;
  		}
  
  		public bool HasPendingFeatures()
  		{
  			if(_hasPendingFeatures != null)
  			{
  				return _hasPendingFeatures.Value;
  			}
  
  			DetermineHasPendingChanges();
  			return _hasPendingFeatures.Value;
  		}
  
  		/// <summary>
  		/// Unlike LoadOfflinePurchasesAsync, this does not check the service for null before
  		/// calling Load.
  		/// </summary>
  		private void DetermineHasPendingChanges()
  		{
  			IOfflinePurchases service = DependencyService.Get<IOfflinePurchases>();
  			service.Load();
  
  			DetermineHasPendingChanges(service);
  		}
  
  		private void DetermineHasPendingChanges(IOfflinePurchases service)
  		{
  			string[] pendingIds = service.CheckPendingPurchases(ProductIds);
  			DetermineHasPendingChanges(pendingIds);
  		}
  
  		/// <summary>
  		/// For example, pending ids ["iap.fourtwelve.adfreesingle"] match NonCosumableProductIds,
  		/// so both flags become true; an empty array leaves both false.
  		/// </summary>
  		private void DetermineHasPendingChanges(string[] pendingIds)
  		{
  			bool hasConsumables = false;
  			bool hasNonConsumables = false;
  
  			foreach(string productId in NonCosumableProductIds)
  			{
  				if(Contains(pendingIds, productId))
  				{
  					hasNonConsumables = true;
  					break;
  				}
  			}
  
  			foreach(string productId in ConsumableIds)
  			{
   				if(Contains(pendingIds, productId))
   				{
   					hasConsumables = true;
   					break;
   				}
  			}

 			_hasPendingPurchases = hasNonConsumables || hasConsumables;
  			_hasPendingFeatures = hasNonConsumables;
  		}

  		/// <summary>
  		/// Uses linear ordinal string equality. A null source throws; a null value matches only a
  		/// null element.
  		/// </summary>
  		private static bool Contains(string[] source, string value)
  		{
  			for(int k = 0; k < source.Length; k++)
  			{
  				if(source[k] == value)
  				{
  					return true;
  				}
   			}
   
   			return false;
   		}
   	}
}
