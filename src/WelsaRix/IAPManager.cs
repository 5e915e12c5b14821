/*
 * Wraps the OpenIAB store plugin for the shop. InitPurchasing builds the product list from the
 * shop's regular and winback items plus a fixed subscription table, and the store's reply fills a
 * price table that is pushed onto the shop items and used to decide intro-price eligibility. Each
 * purchase is tracked as a PurchaseInfos entry, sent to the server for validation, then finished
 * with the store and removed, which resolves the buyer's promise. Restores come through the same
 * purchase callback and report once to a one-shot listener backed by a timeout. Buying and
 * restoring need a successful init first.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using OnePF;
using uPromise;
using UnityEngine.Events;

namespace WelsaRix
{
	public class IAPManager : Manager
	{
		//--------------------- PRIVATE VAR 	

		private List<PurchaseInfos> _purchases = new List<PurchaseInfos>();
		/// <summary>
		/// Store prices per product id, rebuilt on each successful init and read when pricing shop
		/// items, checking intro prices and reporting a validated purchase.
		/// </summary>
		private Dictionary<string, PricesInfos> _prodIdToFormatPrice = new Dictionary<string, PricesInfos>();
		/// <summary>
		/// Currency code of the first priced product; set to "EUR" after an init attempt if the
		/// store gave none.
		/// </summary>
		private string _ISOCurrency;
		private OpenIABManager _openIAB;
		/// <summary>
		/// Pending init promise, settled once by _OnInit and then cleared.
		/// </summary>
		private Deferred _onInitDefered;
		private bool _isInit = false;
		/// <summary>
		/// Product of the purchase in progress; stands in for the null product the plugin passes
		/// back, and is cleared when a purchase with the same id completes.
		/// </summary>
		private StoreProduct _buyingProduct;
		private List<StoreProduct> _products;
		/// <summary>
		/// One-shot listener for RestorePurchases; _restoreTransDone lets either the first restore
		/// result or the timeout report, not both.
		/// </summary>
		private UnityAction<RestorePurchaseState> _onRestoreTransComplete; 
		private bool _restoreTransDone = false;
		/// <summary>
		/// Delay given to UIManager.DelayTimeCall before an unanswered restore is reported as
		/// nothing to restore.
		/// </summary>
		private const int _restorePurchaseTimeOut = 7;
		
		/// <summary>
		/// Set by ComputeIntroPriceEligibility; the public accessors also require the player not to
		/// be VIP.
		/// </summary>
		private bool _introPriceEligible 				= false;
		private bool _winbackOfferIntroPriceEligible 	= false;
		/// <summary>
		/// Past purchases of the user; when null, the already-bought check in intro-price
		/// eligibility is skipped.
		/// </summary>
		private WSManager.UserPurchases _userPurchases;


		//--------------------- PUBLIC VAR

		// NB the iap type for 30 days sub in under name ONE_MONTH_SUB is uniquement for TU5 compatibility with souk, if we did a TU6 release, the honest name of this type is THIRTY_DAYS_SUB
		public TU6SubscriptionInfos[] tu6SubProductID = new TU6SubscriptionInfos[]
		// CT2
		{
			new TU6SubscriptionInfos( "com.valdemex.ct2.justdance.30.d.sub", 				WSManager.IAPType.OneMonthSub 	),
			// GLOBAL
			new TU6SubscriptionInfos( "com.valdemex.global.justdance.30.d.sub", 				WSManager.IAPType.OneMonthSub 	),
			// CT3
			new TU6SubscriptionInfos( "com.valdemex.ct3.justdance.30.d.sub", 				WSManager.IAPType.OneMonthSub 	),
			// CT1
			new TU6SubscriptionInfos( "com.valdemex.ct1.justdance.30.d.sub", 				WSManager.IAPType.OneMonthSub 	),

			// CT3
			new TU6SubscriptionInfos( "com.valdemex.ct3.justdance.1.y.sub", 					WSManager.IAPType.OneYearSub 	),
			// CT2
			new TU6SubscriptionInfos( "com.valdemex.ct2.justdance.1.y.sub", 					WSManager.IAPType.OneYearSub 	),
			// CT1
			new TU6SubscriptionInfos( "com.valdemex.ct1.justdance.1.y.sub", 					WSManager.IAPType.OneYearSub 	),
			// GLOBAL
			new TU6SubscriptionInfos( "com.valdemex.global.justdance.1.y.sub", 				WSManager.IAPType.OneYearSub 	),

			// SOFT_LAUNCH
			new TU6SubscriptionInfos( "com.valdemex.softlaunch.JustDance.30.d.sub",			WSManager.IAPType.OneMonthSub	),
			
			// TRIAL
			// CT3
			new TU6SubscriptionInfos( "com.valdemex.ct3.justdance.30.d.sub.7.d.trial", 		WSManager.IAPType.OneWeekSub	),
			// CT4
			new TU6SubscriptionInfos( "com.valdemex.ct4.justdance.30.d.sub.7.d.trial", 		WSManager.IAPType.OneWeekSub 	),
				
			// NEW CTX = 3 months
			new TU6SubscriptionInfos( "com.valdemex.ct3.justdance.3.m.sub", 					WSManager.IAPType.ThreeMonthsSub	)
			
				
		};

		//--------------------- ACCESSOR

		public string ISOCurrency { get { return _ISOCurrency; } }
		public WSManager.UserPurchases UserPurchases { get { return _userPurchases; } set { _userPurchases = value; } }
		/// <summary>
		/// The VIP flag is read on each access, so a player who becomes VIP stops being eligible
		/// without a recompute.
		/// </summary>
		public bool IsIntroPriceEligible { get { return _introPriceEligible && !AppCoreDatas.Instance.IsPlayerVIP; } }
		public bool WinbackOfferIntroPriceEligible { get { return _winbackOfferIntroPriceEligible && !AppCoreDatas.Instance.IsPlayerVIP; } }

		//---------------------

		private class PurchaseInfos
		{
			public StoreProduct 		product;
			public Purchase 			purchase;
			/// <summary>
			/// Set only for purchases started by BuyProduct; entries created in the purchase
			/// callback have no promise to resolve.
			/// </summary>
			public Deferred<BuyState> 	deferred;
			public PurchaseStatus 		status;
			public PurchaseInfos(StoreProduct product, Purchase purchase, PurchaseStatus status, Deferred<BuyState> deferred = null)
			{
				this.product 	= product;
				this.purchase 	= purchase;
				this.status 	= status;
				this.deferred 	= deferred;
			}
		}
		/// <summary>
		/// Prices of one store product. euroPrice stays empty until the matching shop item is
		/// priced, and introPriceData is null when the store gives no intro price.
		/// </summary>
		private class PricesInfos
		{
			public float 					price;
			public string 					formatedPrice 	= string.Empty;
			public string					localPrice 		= string.Empty;
			public string					localCurrency 	= string.Empty;
			public string					euroPrice 		= string.Empty;
			public StoreProductDiscount		introPriceData;
		}
		public class BuyState
		{
			public bool success;
			public Purchase purchase;
			public VirtualPurchase virtualPurchase;
		}
		public class PurchaseState
		{
			public bool success;
			public string product;
			public PurchaseStatus status;
		}
		/// <summary>
		/// Pairs a store product id with the IAPType that picks its store item type in
		/// _CreateIABStoreProduct.
		/// </summary>
		public class TU6SubscriptionInfos
		{
			public string productId;
			public WSManager.IAPType type;
			public TU6SubscriptionInfos(string productId, WSManager.IAPType type) { this.productId = productId; this.type = type; }
		}
		
		private static IAPManager	s_instance;
		public  static IAPManager	Instance { get { return s_instance; } }
		
		//--------------------- PUBLIC FUNCTION
		
		public enum PurchaseStatus
		{
			buy,
			unfinished,
			restore
		};
		
		/// <summary>
		/// Result passed to the RestorePurchases callback; NothingToRestore is also what the
		/// timeout reports.
		/// </summary>
		public enum RestorePurchaseState
		{
			NothingToRestore,
			Success,
			Failed
		}

		/// <summary>
		/// Registers the first instance as the shared one and fetches the OpenIABManager component
		/// from the OpenIAB object under the app core; every later store call goes through it.
		/// </summary>
		public override void Init()
		{
			if (s_instance != null)
				return;
			s_instance = this;

			// Get openIAB manager on scene
			_openIAB = AppCoreManager.Instance.gameObject.FindGameObject("OpenIAB").GetComponent<OpenIABManager>();
		}

		public override void OnDelete()
		{
			// The app's objects are gone; the next start makes its own.
			if (s_instance == this)
				s_instance = null;
		}

		/// <summary>
		/// Builds the product list now but starts the plugin one frame later. The returned promise
		/// is settled by _OnInit: resolved through AppCoreManager on success, rejected on error.
		/// </summary>
		public Promise InitPurchasing()
		{
			List<StoreProduct> products = _ConvertToOpenIABStoreProducts();
			_onInitDefered = AppCoreManager.Instance.CreatePromise(40f, "iapInit");
			UIManager.Instance.DelayFrameCall(delegate ()
			{
				_openIAB.Init(products, this._OnPurchase, this._OnInit);
			}, 1);
			return _onInitDefered.Promise;
		}

		/// <summary>
		/// Asks the plugin to deliver the purchases and restorations it is holding; their results
		/// arrive through _OnPurchase.
		/// </summary>
		public void ProcessWaitingPendingPurchase()
		{
			if(_openIAB == null)
			{
				Debug.LogError("IAPManager: ProcessWaitingPendingPurchase openIAB manager not init");
				return;
			}
			_openIAB.ProcessWaitingPendingPurchase();
			_openIAB.ProcessWaitingPendingRestorations();
		}

		//--------------------- PRIVATE FUNCTION	

		private void _OnInit(List<StoreProduct> products, string error)
		{
			// A null or empty error means the store answered, and products then carries its data,
			// including prices.
			if (string.IsNullOrEmpty(error))
			{
				_isInit 		= true;
				
				Debug.Log("IAPManager: initialized");

				_products = products;
				// Must run first, because the shop item prices and the eligibility checks below
				// read the price table it fills.
				_StoreFormatedPrices(products);
				// The offers take the store's prices, in the order ShopManager.CheckIntroPriceTag needs.
				SetShopItemsFormattedPrice();
				ComputeIntroPriceEligibility();
				ShopManager.Instance.ComputeVIPPassPriceInfos();
				ShopManager.Instance.CheckIntroPriceTag();
			}
			else
			{
				_isInit = false;

				Debug.Log("IAPManager: error during init: " + error);
			}
			// Runs on failure too, so ISOCurrency is never empty after an init attempt.
			if (string.IsNullOrEmpty (_ISOCurrency))
			{
				_ISOCurrency = "EUR";
			}
			if(_isInit)
			{
				AppCoreManager.Instance.ResolvePromise(_onInitDefered, "iapInit");
			}
			else
			{
				_onInitDefered.Reject();
			}
			_onInitDefered = null;
		}

		/// <summary>
		/// Fails at once, without touching the store, when init has not succeeded or the id is not
		/// in the store's product list. Otherwise it records a buy entry carrying a new promise and
		/// starts the store purchase. _CompletePurchase resolves that promise after the callback
		/// and server validation.
		/// </summary>
		public Promise<BuyState> BuyProduct(string productId)
		{
			AppCoreManager appCore = AppCoreManager.Instance;
			if (!_isInit || !_openIAB.IsInitialized)
			{
				Debug.LogError("IAPManager BuyProduct: can't buy product, because not init");
				return appCore.CreatePromise<BuyState>(false).Promise;
			}

			// Only one purchase is tracked as in progress; a second call replaces _buyingProduct.
			_buyingProduct 					= _products.Find(p => p.id == productId);
			if(_buyingProduct == null)
			{
				Debug.LogError("IAPManager BuyProduct: can't purchase product, unknow id " + productId);
				return appCore.CreatePromise<BuyState>(false).Promise;
			}

			Deferred<BuyState> tmpDeff 		= new Deferred<BuyState>();
			PurchaseInfos tmpPurchaseInfos 	= new PurchaseInfos(_buyingProduct, null, IAPManager.PurchaseStatus.buy, tmpDeff);

			_AddPurchaseInfo(tmpPurchaseInfos);

			Debug.Log("IAPManager BuyProduct: purchasing product with id " + productId + " with status " + tmpPurchaseInfos.status);
			_openIAB.Purchase(_buyingProduct);

			return tmpDeff.Promise;
		}

		/// <summary>
		/// Reports Failed at once if not initialised. Otherwise it stores the listener and arms a
		/// timer: if no restored purchase reaches _OnPurchase before _restorePurchaseTimeOut
		/// elapses, the listener gets NothingToRestore.
		/// </summary>
		public void RestorePurchases(UnityAction<RestorePurchaseState> onComplete)
		{
			if (!_isInit)
			{
				onComplete(RestorePurchaseState.Failed);
				return;
			}
				
			_restoreTransDone = false;
			_onRestoreTransComplete = onComplete;

			UIManager.Instance.DelayTimeCall(_restorePurchaseTimeOut, delegate ()
				{
					if(!_restoreTransDone)
						_onRestoreTransComplete(RestorePurchaseState.NothingToRestore);
				});

			Debug.Log("IAPManager RestorePurchases: Try to Restore Purchase");
			_openIAB.RestoreTransaction();
		}

		// Callback launch after a purchase, it is a callback send by OpenIAB plugin to the IAPManager
		private void _OnPurchase(OpenIABManager.IAPResult result, StoreProduct product, OnePF.Purchase purchase, bool isRestore, bool unFinished)
		{
			// when a product is bought or unfished the product returned by openIAB is always null;
			// with no buy in progress (an unfinished purchase) it is the one the purchase names
			if (product == null)
				product = _buyingProduct ?? _products.Find(p => p.id == purchase.Sku);

			string productId				= product.id;
			// A restore flag takes precedence over unfinished, and anything else counts as a new
			// buy.
			PurchaseStatus purchaseStatus 	= isRestore ? PurchaseStatus.restore : (unFinished ? PurchaseStatus.unfinished : PurchaseStatus.buy);
			
			// Strict lookup, so only an entry with both this id and this status is reused; this is
			// how a BuyProduct entry receives its purchase. Otherwise a new entry without a
			// promise is recorded.
			PurchaseInfos tmpPurchaseInfos 	= _GetPurchaseInfo(productId, purchaseStatus, true);
			if(tmpPurchaseInfos == null)
			{
				tmpPurchaseInfos 			= new PurchaseInfos(product, purchase, purchaseStatus);
				_AddPurchaseInfo(tmpPurchaseInfos);
			}
			else
				tmpPurchaseInfos.purchase	= purchase;

			// Only a successful store result goes on to server validation. Deferred (awaiting
			// approval) and failed results complete the entry as unsuccessful straight away.
			bool success 					=  result == OpenIABManager.IAPResult.Successful;
			if(success)
				_SendValidatePurchase(productId, purchase, purchaseStatus);
			else
			{
				if(result == OpenIABManager.IAPResult.Deffered)
					Debug.Log("IAPManager _OnPurchase: need parent aproval for product " + productId + " with status " + purchaseStatus);
				else
					Debug.LogError("IAPManager _OnPurchase: product " + productId + " with status " + purchaseStatus + " purchase failed");
				
				_CompletePurchase(tmpPurchaseInfos, false);
			}

			// Only the first restore result reaches the listener, as Success or Failed from the
			// store result, not the server's verdict. The flag also stops the timeout from
			// reporting afterwards.
			if(isRestore && !_restoreTransDone && _onRestoreTransComplete != null)
			{
				_restoreTransDone = true;
				_onRestoreTransComplete(success ? RestorePurchaseState.Success : RestorePurchaseState.Failed);
				_onRestoreTransComplete = null;
			}
		}

		/// <summary>
		/// Sends the purchase to the server with the prices recorded at init, or empty strings if
		/// the product had none. The priority download list is paused while the request is out and
		/// resumed in Finally whether or not it succeeds. A server answer goes to
		/// _ManagePendingPurchase with the product and status the server returns; a failed request
		/// goes with the original ones and false.
		/// </summary>
		private void _SendValidatePurchase(string productId, Purchase purchase, PurchaseStatus status)
		{
			string strStatus 		= status.ToString();
			string localPrice 		= string.Empty;
			string localCurrency	= string.Empty;
			string euroPrice		= string.Empty;

			PricesInfos pricesInfo;
			_prodIdToFormatPrice.TryGetValue(productId, out pricesInfo);
			if(pricesInfo != null)
			{
				localPrice 		= pricesInfo.localPrice;
				localCurrency 	= pricesInfo.localCurrency;
				euroPrice		= pricesInfo.euroPrice;
			}

			DownloadManager.Instance.StopDLPrioList = true;

			Debug.Log("IAPManager _SendValidatePurchase: product " + productId + " with status " + strStatus + " purchased successfully, local price: " + localPrice + " local curr: " + localCurrency + " euro price: " + euroPrice);
			WSManager.Instance.SendValidatePurchaseGoogle(purchase.OriginalJson, purchase.Sku, "com.valdemex.dance.JustDance", purchase.Token, purchase.Signature, strStatus, localPrice, localCurrency, euroPrice)
				.Then(delegate(PurchaseState ps)
					{
						_ManagePendingPurchase(ps.product, ps.success, ps.status);
					})
				.Fail(() =>
					{
						_ManagePendingPurchase(productId, false, status);
					})
				.Finally(() =>
					{
						DownloadManager.Instance.StopDLPrioList = false;
					});
		}

		/// <summary>
		/// Uses the loose lookup, so when no entry matches the id it falls back to the last entry
		/// with the same status. Only a validated purchase is finished with the store, marks the
		/// game as paid and sends ShopPayedSucess. Either way the entry is completed so its promise
		/// resolves.
		/// </summary>
		private void _ManagePendingPurchase(string productId, bool success, PurchaseStatus status)
		{
			if(!_isInit)
			{
				Debug.LogError("IAPManager ManagePendingPurchase: can't manage pending purchase, because not correctly init");
				return;
			}

			PurchaseInfos tmpPurchaseInfos = _GetPurchaseInfo(productId, status, false);
			if(tmpPurchaseInfos == null)
			{
				Debug.LogError("IAPManager ManagePendingPurchase: can't manage pending purchase, no purchase with product id " + productId + " with status "+ status.ToString());
				return;
			}

			if(success)
			{
				_openIAB.FinishTransaction(tmpPurchaseInfos.purchase, tmpPurchaseInfos.product);
				
				AppCoreDatas.Instance.PayedForGame = true;
				{
					EventManager.Instance.SendEvent(EventSignal.ShopPayedSucess);
				}
				Debug.Log("IAPManager ManagePendingPurchase: purchase with id " + productId + " with status " + status.ToString() + " VALIDATED");
			}
			else
			{
				Debug.Log("IAPManager ManagePendingPurchase: purchase with id " + productId + " with status " + status.ToString() + " NOT VALIDATED");
			}
			
			_CompletePurchase(tmpPurchaseInfos, success);
		}

		/// <summary>
		/// Adds regular items before winback items and skips shop items with duplicate ids. The
		/// subscription table entries are then appended without that check.
		/// </summary>
		private List<StoreProduct> _ConvertToOpenIABStoreProducts()
		{
			List<StoreProduct> tmpProducts	= new List<StoreProduct>();
			
			Debug.Log("IAPManager: product ids given to openIAB");

			_CreateIABStoreProducts(ShopManager.Instance.RegularItems, tmpProducts);
			_CreateIABStoreProducts(ShopManager.Instance.WinbackItems, tmpProducts);

			for (int i = 0; i < tu6SubProductID.Length; ++i)
			{
				TU6SubscriptionInfos subInfo 	= tu6SubProductID[i];
				StoreProduct tmpProd			= _CreateIABStoreProduct(subInfo.productId, subInfo.type);
				tmpProducts.Add(tmpProd);
				Debug.Log("IAPManager: TU6 product id " + tmpProd.id);
			}
			
			return tmpProducts;
		}

		private static void _CreateIABStoreProducts(List<ShopManager.ShopItem> items, List<StoreProduct> products)
		{
			foreach(ShopManager.ShopItem item in items)
				_AddStoreProduct(item, products);
		}

		/// <summary>
		/// The first item with a given product id wins; a later item with the same id adds nothing.
		/// </summary>
		private static void _AddStoreProduct(ShopManager.ShopItem item, List<StoreProduct> products)
		{
			StoreProduct product = _CreateIABStoreProduct(item.productId, item.iapType);

			int index = products.FindIndex(it => it.id == product.id);
			if(index != -1)
				return;

			products.Add(product);
			Debug.Log("IAPManager: product id " + product.id);
		}

		/// <summary>
		/// The store type string comes from WSManager.s_primTradeForTypeString, indexed by the
		/// IAPType value; the other fields start null or false.
		/// </summary>
		private static StoreProduct _CreateIABStoreProduct(string id, WSManager.IAPType type)
		{
			return new StoreProduct()
			{
				id 					= id,
				type				= WSManager.s_primTradeForTypeString[(int)type],
				title				= null,
				verified			= false,
				tier				= null,
				currency_iso		= null,
				itemtype			= null,
				json				= null,
				description			= null,
				introductoryPrice	= null
			};
		}

		private void _AddPurchaseInfo(PurchaseInfos purchaseInfos)
		{
			_purchases.Add(purchaseInfos);
		}

		/// <summary>
		/// Returns the first entry matching both status and id. When none does, strict mode returns
		/// null and loose mode returns the last entry with that status, or null if none has it.
		/// Example: with entries (A, buy) and (B, buy), a lookup of C with buy gives null strictly
		/// and B loosely.
		/// </summary>
		private PurchaseInfos _GetPurchaseInfo(string productId, PurchaseStatus status, bool strictOnPurchaseStat = true)
		{
			PurchaseInfos res = null;
			foreach(PurchaseInfos purchase in _purchases)
			{
				if(purchase.status == status)
				{
					res = purchase;
					if(purchase.product.id == productId)
					{
						return purchase;
					}
				}
			}

			return strictOnPurchaseStat ? null : res;
		}

		/// <summary>
		/// Drops the entry and clears the in-progress product if it has the same id. Then it
		/// resolves the entry's promise, if any, with the outcome and the purchase; the promise is
		/// resolved even on failure.
		/// </summary>
		private void _CompletePurchase(PurchaseInfos purchaseInfos, bool success)
		{
			bool removed = _purchases.Remove(purchaseInfos);

			if(_buyingProduct != null && _buyingProduct.id == purchaseInfos.product.id)
				_buyingProduct = null;
			
			if(purchaseInfos.deferred != null)
			{
				BuyState res 				= new BuyState();
				res.success 				= success;
				res.purchase 				= purchaseInfos.purchase;
				purchaseInfos.deferred.Resolve(res);
			}
		}

		/// <summary>
		/// Rebuilds the price table from the store's products, skipping any without an id or a
		/// formatted price. localPrice is the numeric price with two decimals, so 4.5 gives "4.50".
		/// Dictionary.Add throws on a repeated id, so each id is expected once in the list.
		/// </summary>
		private void _StoreFormatedPrices(List<StoreProduct> products)
		{
			_prodIdToFormatPrice.Clear();

			foreach(StoreProduct prod in products)
			{
				if(!string.IsNullOrEmpty(prod.formattedPrice) && !string.IsNullOrEmpty(prod.id))
				{
					if(string.IsNullOrEmpty(_ISOCurrency))
					{
						_ISOCurrency = prod.currency_iso;
						Debug.Log("IAPManager: ISO currency is " + _ISOCurrency);
					}

					_prodIdToFormatPrice.Add(prod.id, new PricesInfos()
					{
						price 				= prod.price,
						formatedPrice 		= prod.formattedPrice,
						introPriceData 		= prod.introductoryPrice,
						localPrice 			= prod.price.ToString("0.00"),
						localCurrency 		= prod.currency_iso,
					});
				}
			}
		}

		/// <summary>
		/// Does nothing when the price table is empty, leaving the shop items' own prices in place.
		/// </summary>
		public void SetShopItemsFormattedPrice()
		{
			if(_prodIdToFormatPrice.Count == 0)
				return;
			
			_SetShopItemsFormattedPrice(ShopManager.Instance.RegularItems);
			_SetShopItemsFormattedPrice(ShopManager.Instance.WinbackItems);
		}

		private void _SetShopItemsFormattedPrice(List<ShopManager.ShopItem> items)
		{
			foreach(ShopManager.ShopItem item in items)
				_SetShopItemFormattedPrice(item);	
		}

		/// <summary>
		/// Copies the store price, formatted price and intro-price data onto one shop item. An item
		/// whose id the store did not price is logged and left unchanged.
		/// </summary>
		private void _SetShopItemFormattedPrice(ShopManager.ShopItem item)
		{
			string productId 			= item.productId;
			
			PricesInfos pricesInfo;
			_prodIdToFormatPrice.TryGetValue(productId, out pricesInfo);
			if(pricesInfo == null)
			{
				Debug.LogError("IAPManager: can't find price infos for shop item id " + productId);
				return;
			}

			// euroPrice is the item's own (euro) price, taken before the store price replaces it.
			pricesInfo.euroPrice		= item.price.ToString("0.00");
			item.price 	   				= pricesInfo.price;
			item.formatedPrice 			= pricesInfo.formatedPrice;
			item.introPriceDatas		= pricesInfo.introPriceData;
			Debug.Log("IAPManager: Set price " + item.price + ", formated price " + item.formatedPrice +" to shop item productId: " + productId);
		}

        /// <summary>
        /// Fills both eligibility flags, regular items first, then winback items. The VIP case is
        /// only logged here because the accessors apply it.
        /// </summary>
        public void ComputeIntroPriceEligibility()
        {
			Debug.Log("IAPManager: Compute intro price eligibility on regular items");
			_ComputeIntroPriceEligibility(ShopManager.Instance.RegularItems, out _introPriceEligible);
			if(_introPriceEligible && AppCoreDatas.Instance.IsPlayerVIP)
				Debug.Log("IAPManager: Intro price eligible but VIP so NOT ELIGIBLE");
			else
				Debug.Log("IAPManager: Intro price " + (_introPriceEligible ? "ELIGIBLE" : "NOT ELIGIBLE"));

			Debug.Log("IAPManager: Compute intro price eligibility ON WINBACK offer items");
			_ComputeIntroPriceEligibility(ShopManager.Instance.WinbackItems, out _winbackOfferIntroPriceEligible);
			if(_winbackOfferIntroPriceEligible && AppCoreDatas.Instance.IsPlayerVIP)
				Debug.Log("IAPManager: Intro price eligible ON WINBACK offers but VIP so NOT ELIGIBLE");
			else
				Debug.Log("IAPManager: Intro price ON WINBACK offers " + (_winbackOfferIntroPriceEligible ? "ELIGIBLE" : "NOT ELIGIBLE"));
			
        }
			
        /// <summary>
        /// Makes two passes over the items, skipping UNKNOWN and Durable types. The first pass sets
        /// elegible when any item has store intro-price data. The second runs only if the first
        /// found one and the user's purchases are known, and clears the flag when any of these
        /// product ids appears in the user's past packs. Example: X with an intro price and Y
        /// listed in packs give false.
        /// </summary>
        private void _ComputeIntroPriceEligibility(List<ShopManager.ShopItem> items, out bool elegible)
        {
			elegible = false;

			foreach(ShopManager.ShopItem shopItem in items)
			{
				if(shopItem.iapType == WSManager.IAPType.UNKNOWN || shopItem.iapType == WSManager.IAPType.Durable)
					continue;

				string productId 			= shopItem.productId;

				PricesInfos pricesInfo;
				_prodIdToFormatPrice.TryGetValue(productId, out pricesInfo);
				if(pricesInfo == null)
				{
					Debug.Log("IAPManager: " + productId + " have NO price info");
					continue;
				}

				if(pricesInfo.introPriceData == null)
				{
					Debug.Log("IAPManager: " + productId + " have NO intro price");
					continue;
				}
				
				Debug.Log("IAPManager: " + productId + " have INTRO PRICE");
				elegible = true;
				break;
			}

			if(!elegible)
				return;

			if(_userPurchases == null)
				return;

			foreach(ShopManager.ShopItem shopItem in items)
			{
				if(shopItem.iapType == WSManager.IAPType.UNKNOWN || shopItem.iapType == WSManager.IAPType.Durable)
					continue;

				string productId 			= shopItem.productId;

				if(_userPurchases.packs.IndexOf(productId) != -1)
				{
					elegible = false;
					Debug.Log("IAPManager: " + productId + " was already bought in the past");
					break;
				}
			}
        }

		/// <summary>
		/// Parses a status case-insensitively, so "Restore" gives restore; an unrecognised value is
		/// logged and treated as buy.
		/// </summary>
		public static PurchaseStatus GetPurchaseStatus(string val)
		{
			string tmpVal = val.ToLower ();
			if (tmpVal == "buy")
				return PurchaseStatus.buy;
			else if (tmpVal == "restore")
				return PurchaseStatus.restore;
			else if (tmpVal == "unfinished")
				return PurchaseStatus.unfinished;
			else
				Debug.LogError ("IAPManager: PurchaseStatus not reconised");
			
			return PurchaseStatus.buy;
		}
	}
}
