// Stand-in for the OpenIAB (OnePF) store plug-in and its StoreProduct types, written from the app's
// calls: a store that knows prices but takes no money. Init prices the products from a fixed table
// by product type; every purchase is answered as failed (unpaid); a restore finds nothing. Only a
// test's own call (QueuePaidPurchase) makes it hand over a paid purchase. See the README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace OnePF
{
    /// <summary>A purchase as the store reports it: its receipt (OriginalJson), token and signature.</summary>
    public class Purchase
    {
        public string OrderId;
        public string Sku;
        public string Token;
        public string OriginalJson;
        public string Signature;
    }

    /// <summary>The store: a component on the app's "OpenIAB" object.</summary>
    public class OpenIABManager : MonoBehaviour
    {
        public enum IAPResult
        {
            Successful,
            Failed,
            Deffered,
        }

        /// <summary>Price (EUR) by product type ("inapp", "subs": the type the app gives).</summary>
        static readonly Dictionary<string, double> s_prices = new Dictionary<string, double>
        {
            { "inapp", 1.99 },
            { "subs", 4.99 },
        };
        /// <summary>Subscriptions start with one month at this price (EUR).</summary>
        const double IntroPrice = 0.99;

        private Action<IAPResult, StoreProduct, Purchase, bool, bool> _onPurchase;
        private readonly List<Purchase> _waitingPurchases = new List<Purchase>();

        public bool IsInitialized { get; private set; }

        public void Init(List<StoreProduct> products, Action<IAPResult, StoreProduct, Purchase, bool, bool> onPurchase, Action<List<StoreProduct>, string> onInit)
        {
            _onPurchase = onPurchase;
            foreach (StoreProduct product in products)
            {
                double price;
                if (product.type == null || !s_prices.TryGetValue(product.type, out price))
                    continue; // not sold by the store: no price
                product.price = (float)price;
                product.currency_iso = "EUR";
                product.formattedPrice = _Format(price);
                product.verified = true;
                if (product.type == "subs")
                    product.introductoryPrice = new StoreProductDiscount
                    {
                        price = IntroPrice, formattedPrice = _Format(IntroPrice), currency_iso = "EUR",
                        paymentMode = "PayAsYouGo", subscriptionPeriod = "P1M", numberOfperiods = 1, numberOfUnits = 1,
                    };
            }
            StartCoroutine(_NextFrame(() =>
            {
                IsInitialized = true;
                Debug.Log("OpenIAB stand-in: initialised with " + products.Count + " products");
                onInit(products, null);
            }));
        }

        /// <summary>There is no store to pay: the purchase is answered as failed on the next frame.</summary>
        public void Purchase(StoreProduct product)
        {
            Debug.Log("OpenIAB stand-in: purchase of " + product.id + " not paid (no store on this machine)");
            StartCoroutine(_NextFrame(() => _onPurchase(IAPResult.Failed, null, null, false, false)));
        }

        /// <summary>Nothing was bought with this store, so no restore callback comes.</summary>
        public void RestoreTransaction()
        {
            Debug.Log("OpenIAB stand-in: nothing to restore");
        }

        public void FinishTransaction(Purchase purchase, StoreProduct product)
        {
            _waitingPurchases.Remove(purchase);
            Debug.Log("OpenIAB stand-in: transaction " + (purchase != null ? purchase.OrderId : "none") + " finished");
        }

        /// <summary>Hands over each paid purchase not finished yet, as unfinished (its product left null, as for buys).</summary>
        public void ProcessWaitingPendingPurchase()
        {
            foreach (Purchase purchase in _waitingPurchases.ToArray())
                _onPurchase(IAPResult.Successful, null, purchase, false, true);
        }

        /// <summary>No restore is ever pending.</summary>
        public void ProcessWaitingPendingRestorations()
        {
        }

        /// <summary>
        /// For tests only: a purchase of sku paid outside the app, waiting to be finished; the next
        /// ProcessWaitingPendingPurchase hands it over.
        /// </summary>
        public Purchase QueuePaidPurchase(string sku)
        {
            string token = Guid.NewGuid().ToString("N");
            string orderId = "GPA.STANDIN-" + token.Substring(0, 12);
            var purchase = new Purchase
            {
                OrderId = orderId,
                Sku = sku,
                Token = token,
                OriginalJson = "{\"orderId\":\"" + orderId + "\",\"productId\":\"" + sku + "\",\"purchaseTime\":"
                               + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + ",\"purchaseState\":0,\"purchaseToken\":\"" + token + "\"}",
                Signature = "standin-" + token,
            };
            _waitingPurchases.Add(purchase);
            return purchase;
        }

        /// <summary>As a store formats a euro price for a French account: "3,99 €".</summary>
        private static string _Format(double price)
        {
            return price.ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ',') + "\u00a0€";
        }

        private static IEnumerator _NextFrame(Action action)
        {
            yield return null;
            action();
        }
    }
}

/// <summary>A product as the app gives it to the store and the store fills it in.</summary>
public class StoreProduct
{
    public string id;
    public string type;
    public string title;
    public string tier;
    public string currency_iso;
    public string itemtype;
    public string json;
    public string description;
    public string formattedPrice;
    public bool verified;
    public float price;
    public StoreProductDiscount introductoryPrice;
}

/// <summary>A subscription's introductory offer as the store lists it.</summary>
public class StoreProductDiscount
{
    public string formattedPrice;
    public string currency_iso;
    public double price;
    public string paymentMode;
    public string subscriptionPeriod;
    public int numberOfperiods;
    public int numberOfUnits;
}
