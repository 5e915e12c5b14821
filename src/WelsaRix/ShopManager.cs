/*
 * Holds the store items offered for purchase and formats their prices for display. Init builds two
 * fixed lists, regular and win-back offers, each sorted by order, and Items returns one or the
 * other according to AppCoreDatas.Instance.WinbackOffer. ComputeVIPPassPriceInfos reads the
 * currency symbol, its position, spacing and decimal separator from one subscription's formatted
 * price and rebuilds per-month prices, intro ones included, in that style. CheckIntroPriceTag then
 * swaps in intro prices where the player is eligible or drops Promo tags, so it must run after
 * ComputeVIPPassPriceInfos. BuyShopItem runs a store purchase while pausing downloads and ping
 * checks.
 */
using System;
using System.Collections.Generic;
using uPromise;
using Localization;

namespace WelsaRix
{
    public class ShopManager : Manager
    {
        /// <summary>
        /// One store product with its raw price and display strings; the constructor fills the
        /// strings in euros, and ComputeVIPPassPriceInfos and CheckIntroPriceTag later replace
        /// them.
        /// </summary>
        public class ShopItem
        {
            public string productId;
            public WSManager.IAPType iapType;
            public double price;
            public string formatedPrice;
            public string formatedMonthlyPrice;
            /// <summary>
            /// Nothing in this class assigns it; while it is null the item gets no intro price and
            /// loses any Promo tag in CheckIntroPriceTag.
            /// </summary>
            public StoreProductDiscount introPriceDatas;
            public string introPriceFormatedMonthlyPrice;
            public Type type;
            public Tag tag;
            public int promoPercent;
            public int order;
            // The song id of a coin-paid song's item (GetShopItemFromSongID), sent as its trade.
            public string id;

            public ShopItem(string productId, WSManager.IAPType iapType, double price,
                            Type type, Tag tag, int promoPercent, int order)
            {
                this.productId = productId;
                this.iapType = iapType;
                this.price = price;
                this.type = type;
                this.tag = tag;
                this.promoPercent = promoPercent;
                this.order = order;
                // Double-to-string uses the current culture, so 1.1 can read "1.1 €" or "1,1 €".
                // The monthly price below divides by the months in type, e.g. 12 for Sub1Year
                // gives "1.00 €".
                this.formatedPrice = price + " €";
                // Cons1Day has value 0, the divisor below, so one-day items get no monthly price
                // and formatedMonthlyPrice stays null.
                if (type != Type.Cons1Day)
                {
                    this.formatedMonthlyPrice = (price / (int) type).ToString("0.00") + " €";
                }
            }
        }

        /// <summary>
        /// Each value is the number of months the offer covers and serves as the divisor for
        /// monthly prices.
        /// </summary>
        public enum Type
        {
            Cons1Day = 0,
            Sub1Month = 1,
            Sub3Month = 3,
            Sub1Year = 12,
        }
        
        /// <summary>
        /// Promo is removed by CheckIntroPriceTag when the item has no eligible intro price.
        /// </summary>
        public enum Tag
        {
            None = 0,
            BestOffer = 1,
            Promo = 2,
        }

        private static ShopManager s_instance;
        private List<ShopItem> _regularItems = new List<ShopItem>();
        private List<ShopItem> _winbackItems = new List<ShopItem>();

        public List<ShopItem> Items
        {
            // Reads the flag on every access, so a change to WinbackOffer switches lists without
            // rebuilding anything.
            get { return AppCoreDatas.Instance.WinbackOffer ? _winbackItems : _regularItems; }
        }
        public List<ShopItem> RegularItems { get { return _regularItems; } }
        public List<ShopItem> WinbackItems { get { return _winbackItems; } }
        
        public static ShopManager Instance { get { return s_instance; } }

        public override void Init()
        {
            // Only the first instance registers and builds the item lists; a later instance
            // returns with both of its lists empty.
            if (null != s_instance)
            {
                return;
            }

            s_instance = this;
            _CreateItems();
        }

        public override void OnDelete()
        {
            // The app's objects are gone; the next start makes its own.
            if (s_instance == this)
                s_instance = null;
        }

        private void _CreateItems()
        {
            // Prices are in euros, and order sets the display position: after sorting, the yearly
            // pass (order 0) comes first and the one-day pass (order 3) last.
            _regularItems.Add(new ShopItem("com.valdemex.justdancenow.t4.24.h",       WSManager.IAPType.Consumable,    1,     Type.Cons1Day,  Tag.None,      0,  3));
            _regularItems.Add(new ShopItem("com.valdemex.justdancenow.t4.30.d.sub",   WSManager.IAPType.OneMonthSub,   1,     Type.Sub1Month, Tag.None,      0,  2));
            _regularItems.Add(new ShopItem("com.valdemex.justdancenow.t10.3.m.sub",   WSManager.IAPType.ThreeMonthsSub,3,     Type.Sub3Month, Tag.None,      0,  1));
            _regularItems.Add(new ShopItem("com.valdemex.justdancenow.t25.1.y.sub",   WSManager.IAPType.OneYearSub,    12,    Type.Sub1Year,  Tag.BestOffer, 0,  0));
            _regularItems.Sort((item1, item2) => item1.order.CompareTo(item2.order));

            // Win-back items mirror the regular ones with their own product ids, Promo tags and
            // percentages; only the one-day product id is shared with the regular list.
            _winbackItems.Add(new ShopItem("com.valdemex.justdancenow.t4.24.h"             , WSManager.IAPType.Consumable,     1.1,   Type.Cons1Day,  Tag.None,  0 , 3));
            _winbackItems.Add(new ShopItem("com.valdemex.justdancenow.wbo.t4.30.d.sub",      WSManager.IAPType.OneMonthSub,    1.1,   Type.Sub1Month, Tag.Promo, 25, 2));
            _winbackItems.Add(new ShopItem("com.valdemex.justdancenow.wbo.rep.t10.3.m.sub",  WSManager.IAPType.ThreeMonthsSub, 3.3,   Type.Sub3Month, Tag.Promo, 30, 1));
            _winbackItems.Add(new ShopItem("com.valdemex.justdancenow.wbo.rep.t25.1.y.sub",  WSManager.IAPType.OneYearSub,     12.12, Type.Sub1Year,  Tag.Promo, 20, 0));
            _winbackItems.Sort((item1, item2) => item1.order.CompareTo(item2.order));
        }

        public void ComputeVIPPassPriceInfos()
        {
            _ComputeVIPPassPriceInfos(_regularItems);
            _ComputeVIPPassPriceInfos(_winbackItems);
        }

        private void _ComputeVIPPassPriceInfos(List<ShopItem> items)
        {
            // Empty lists are skipped because the template price below needs at least one item.
            if (items.Count == 0)
            {
                return;
            }

            // These values are kept when no currency is found in the template: an empty currency,
            // placed after the number with no space, so prices show as bare numbers.
            string currency = string.Empty;
            bool currPre = false;
            bool currSpace = false;
            bool comma = false;
            
            _SetMonthPrices(items, ref currency, ref currPre, ref currSpace, ref comma);
            // Runs after _SetMonthPrices so the intro prices reuse the same currency style.
            _ComputeFormatedIntroPrice(items, currency, currPre, currSpace, comma);
        }

        private void _SetMonthPrices(List<ShopItem> items, ref string currency, ref bool currPre, ref bool currSpace, ref bool comma)
        {
            comma = false;

            ShopItem first = null;
            for (int i = 0; i < items.Count; ++i)
            {
                ShopItem item = items[i];
                // Consumables are skipped in both loops because they have no monthly price.
                if (item.iapType == WSManager.IAPType.Consumable)
                {
                    continue;
                }

                // first ends up as the last subscription scanned, or as the first whose formatted
                // price holds a comma, since the loop breaks there; with the sorted regular list
                // and no comma, it is the one-month item.
                first = item;
                
                string formatedPrice = item.formatedPrice;
                if (!string.IsNullOrEmpty(formatedPrice) && !comma)
                {
                    if (formatedPrice.IndexOf(',') != -1)
                    {
                        UnityEngine.Debug.Log("ShopManager: ComputeMonthPrice> we found a price with a COMMA separator");
                        comma = true;
                        break;
                    }
                }
            }

            // Trim lets a leading currency sit at index 0, which is how
            // _ComputeCurrencyPositionData detects a prefix.
            string template = first.formatedPrice.Trim();
            UnityEngine.Debug.Log("ShopManager: ComputeMonthPrice> template is \"" + template + "\"");
            
            _ComputeCurrencyPositionData(template, ref currency, ref currPre, ref currSpace);

            for (int i = 0; i < items.Count; ++i)
            {
                ShopItem item = items[i];
                if (item.iapType == WSManager.IAPType.Consumable)
                {
                    continue;
                }

                // The number comes from item.price, not the formatted string; only the style is
                // taken from the template.
                _ComputeMonthPrice(item, item.price, currency, currPre, currSpace, comma, false);
            }
        }

        private static void _ComputeMonthPrice(ShopItem item, double price, string currency, bool currPre, bool currSpace, bool comma, bool introPrice = false)
        {
            // Example: intro price 3.3 on Sub3Month gives 1.1, formatted "1,10 €" when comma is
            // set and the currency follows with a space.
            double monthPrice = price / (int) item.type;

            if (introPrice)
            {
                item.introPriceFormatedMonthlyPrice = _ComputeFormatedPrice(monthPrice, currency, currPre, currSpace, comma);
                UnityEngine.Debug.Log("ShopManager: ComputeMonthPrice> monthly INTRO price for " + item.productId + " is " + item.introPriceFormatedMonthlyPrice);
            }
            else
            {
                item.formatedMonthlyPrice = _ComputeFormatedPrice(monthPrice, currency, currPre, currSpace, comma);
                UnityEngine.Debug.Log("ShopManager: ComputeMonthPrice> monthly price for " + item.productId + " is " + item.formatedMonthlyPrice);
            }
        }

        /// <summary>
        /// Only items with intro data get an intro monthly price; the others keep
        /// introPriceFormatedMonthlyPrice unset.
        /// </summary>
        private static void _ComputeFormatedIntroPrice(List<ShopItem> items, string currency, bool currPre, bool currSpace, bool comma)
        {
            LocalizationManager localizationManager = LocalizationManager.Instance;
            
            for (int i = 0; i < items.Count; ++i)
            {
                ShopItem item = items[i];
                if (null == item.introPriceDatas)
                {
                    continue;
                }

                StoreProductDiscount data = item.introPriceDatas;
                UnityEngine.Debug.Log("ShopManager: intro price> formattedPrice " + data.formattedPrice);
                UnityEngine.Debug.Log("ShopManager: intro price> currency_iso " + data.currency_iso);
                UnityEngine.Debug.Log("ShopManager: intro price> price " + data.price);
                UnityEngine.Debug.Log("ShopManager: intro price> paymentMode " + data.paymentMode);
                UnityEngine.Debug.Log("ShopManager: intro price> subscriptionPeriod " + data.subscriptionPeriod);
                UnityEngine.Debug.Log("ShopManager: intro price> numberOfperiods " + data.numberOfperiods);
                UnityEngine.Debug.Log("ShopManager: intro price> numberOfUnits " + data.numberOfUnits);

                _ComputeMonthPrice(item, data.price, currency, currPre, currSpace, comma, true);
            }
        }

        /// <summary>
        /// Must follow ComputeVIPPassPriceInfos: the eligible branch copies
        /// introPriceFormatedMonthlyPrice, which stays null until that pass has filled it.
        /// </summary>
        public void CheckIntroPriceTag()
        {
            UnityEngine.Debug.Log("ShopManager: CheckIntroPriceTag");
            
            // Each list has its own eligibility flag from IAPManager.
            CheckIntroPriceTag(_regularItems, IAPManager.Instance.IsIntroPriceEligible);
            CheckIntroPriceTag(_winbackItems, IAPManager.Instance.WinbackOfferIntroPriceEligible);
        }

        public void CheckIntroPriceTag(List<ShopItem> items, bool elligible)
        {
            for (int i = 0; i < items.Count; ++i)
            {
                ShopItem item = items[i];
                Tag oldTag = item.tag;

                // The intro values overwrite price and the formatted strings in place; the regular
                // values are not kept on the item.
                if (item.introPriceDatas != null && elligible)
                {
                    item.price = item.introPriceDatas.price;
                    item.formatedPrice = item.introPriceDatas.formattedPrice;
                    item.formatedMonthlyPrice = item.introPriceFormatedMonthlyPrice;
                
                    UnityEngine.Debug.Log("ShopManager: intro price> VALIDATED for " + item.productId);
                }
                else if (oldTag == Tag.Promo)
                {
                    item.tag = Tag.None;
                            
                    UnityEngine.Debug.Log("ShopManager: intro price> no intro price OR not elligible so we remove the tag " + oldTag + " on " + item.productId);
                }
            }
        }

        private static string _ComputeFormatedPrice(double price, string currency,
                                                    bool currencyIsPre, bool withSpace, bool comma)
        {
            // Always two decimals, then '.' is swapped for ',' when the template used a comma;
            // e.g. 1.1 with "€" as suffix, space and comma gives "1,10 €".
            string result = price.ToString("0.00");
            if (comma)
            {
                result = result.Replace('.', ',');
            }
            
            if (currencyIsPre)
            {
                return currency + (withSpace ? " " : string.Empty) + result;
            }
            else
            {
                return result + (withSpace ? " " : string.Empty) + currency;
            }
        }
        
        private static bool _ComputeCurrencyPositionData(string template, ref string currency, ref bool pre, ref bool space)
        {
            // currency is reset first, so on a false return it is empty, while pre and space keep
            // whatever the caller passed in.
            currency = string.Empty;
            if (!_ComputeCurrency(template, ref currency))
            {
                return false;
            }

            int currIndex = template.IndexOf(currency);
            if (currIndex == -1)
            {
                return false;
            }
            
            // A currency at index 0 is a prefix, and the character right after it is checked for a
            // space; otherwise the character just before it is checked. "12,99 €" gives index 6,
            // pre false and check index 5, a space.
            pre = currIndex == 0;
            int spaceIndexCheck = pre ? currency.Length : currIndex - 1;
            // IsSeparator also accepts the non-breaking space, not only the plain space.
            space = Char.IsSeparator(template[spaceIndexCheck]);

            UnityEngine.Debug.Log("ShopManager: VIPPassSaving> currency formatting> currPre:" + pre + " spaceIndexCheck:" + spaceIndexCheck + " space:" + space);
            
            return true;
        }
        
        private static bool _ComputeCurrency(string template, ref string currency)
        {
            // Skips digits, whitespace, '.' and ','; the first other character starts the
            // currency.
            int c = template.Length;
            int i = 0;
            for (; i < c; ++i)
            {
                char n = template[i];
                if (!char.IsDigit(n) && !char.IsWhiteSpace(n) && n != '.' && n != ',')
                {
                    break;
                }
            }

            if (i == c)
            {
                UnityEngine.Debug.Log("ShopManager: VIPPassSaving> we didn't find any currency in the template");
                return false;
            }

            // The currency runs from i up to the next digit, whitespace, '.' or ',', so
            // multi-character symbols stay whole; "$4.99" gives i 0, j 1 and "$".
            int j = i + 1;
            for (; j < c; ++j)
            {
                char n = template[j];
                if (char.IsDigit(n) || char.IsWhiteSpace(n) || n == '.' || n == ',')
                {
                    break;
                }
            }
            currency = template.Substring(i, j - i);
            
            UnityEngine.Debug.Log("ShopManager: VIPPassSaving> currency: " + currency);
            return true;
        }

        /// <summary>Coin price of a song: the one price the server gives for all songs.</summary>
        public double GetSongCost(string songId)
        {
            return SongData.Instance.Price;
        }

        /// <summary>A coin-paid song as a shop item (not a store product), priced by GetSongCost.</summary>
        public ShopItem GetShopItemFromSongID(string songId)
        {
            // Cons1Day makes the constructor skip the monthly price, so the item carries only the
            // euro formatedPrice built from GetSongCost.
            return new ShopItem(songId, WSManager.IAPType.UNKNOWN, GetSongCost(songId), Type.Cons1Day, Tag.None, 0, 0) { id = songId };
        }

        public Promise<IAPManager.BuyState> BuyShopItem(ShopItem shopItem)
        {
            // The download priority list and ping-time checks are paused for the purchase and
            // restored in Finally, which runs once the chain settles, whether or not it failed.
            DownloadManager.Instance.StopDLPrioList = true;
            ConnectionManager.Instance.DisablePingTimeCheck = true;

            // The store's initialisation is checked before BuyProduct is called with the item's
            // productId.
            return MasterNetManager.Instance.CheckIAPInit().Then(
                dummy => IAPManager.Instance.BuyProduct(shopItem.productId)
                         ).Then(
                             (IAPManager.BuyState bs) =>
                             {
                                 if (bs.success)
                                 {
                                     // Only a successful purchase is saved, with true for a
                                     // one-day pass and false for a subscription.
                                     DatasManager.Instance.playerSaveJson.SaveBoughtOneDayPass(shopItem.type == Type.Cons1Day);
                                 }
                             }
                             ).Finally(
                                 () =>
                                 {
                                     ConnectionManager.Instance.DisablePingTimeCheck = false;
                                     DownloadManager.Instance.StopDLPrioList = false;
                                 }
                             );
        }
    }
}
