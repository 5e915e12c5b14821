/*
 * Renders one purchasable shop card from a ShopManager.ShopItem and runs its purchase flow.
 * SetData hides the card for null data; otherwise it stores the item and fills the price, badge
 * and duration texts. A click, or the OK button of the subscription-policy popup, calls _Purchase.
 * _Purchase records the selection, shows the loading view and calls ShopManager.BuyShopItem. Both
 * its success and failure callbacks reach _FinishedBuy, which shows the result popup only after
 * the loading view has finished hiding.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace WelsaRix
{
    /// <summary>
    /// RequireComponent guarantees that the GetComponent&lt;Button&gt;() call in Awake finds a
    /// Button.
    /// </summary>
    [RequireComponent (typeof (Button))]
	public class ShopItem : MonoBehaviour
    {
        [Header("Prices")]
        [SerializeField] private Text _bestOfferMonth;
        [SerializeField] private Text _durationText;
        [SerializeField] private Text _priceText;
        [SerializeField] private Text _pricePerMonthText;
        [SerializeField] private Text _monthNumberText;

        [Header("Vertical gradiant text")]
        public VerticalGradientText verticalGradiantText;

        /// <summary>
        /// Set only through SetData; GetProductId and _Purchase dereference it, so SetData must
        /// first have been called with non-null data.
        /// </summary>
        private ShopManager.ShopItem _shopItem;
        private Transform _loading;

        private void Awake()
        {
            // The click path buys directly, without the policy popup that
            // ShowSubscPolicyForPromoIAP shows first.
            GetComponent<Button>().onClick.AddListener(delegate {
                AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1);
                _Purchase();
            });
        }

        /// <summary>
        /// A null item hides the card and keeps whatever _shopItem was stored before.
        /// </summary>
        public void SetData(ShopManager.ShopItem data)
        {
            if (data == null)
            {
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);
            _Initialize(data);
        }

        public string GetProductId()
        {
            return _shopItem.productId;
        }

        public void ShowSubscPolicyForPromoIAP()
        {
            _showSubscriptionPolicyPopup();
        }

        private void _Initialize(ShopManager.ShopItem shopItem)
        {
            _shopItem = shopItem;
            _HandleTextFilling();
        }

        private void _HandleTextFilling()
        {
            // Cleared first because the one-day branch never writes it, so the total-price slot
            // stays empty for that type.
            _priceText.text = string.Empty;

            if (_shopItem.type == ShopManager.Type.Cons1Day)
            {
                // The one-day pass has no monthly breakdown, so its single price goes into the
                // per-month text field.
                _pricePerMonthText.text = _shopItem.formatedPrice;
            }
            else
            {
                _priceText.text = _shopItem.formatedPrice;
                // The monthly price is suffixed with a localized string, while _priceText holds
                // the total price.
                _pricePerMonthText.text = _shopItem.formatedMonthlyPrice + Localization.LocalizationManager.Instance.GetLocalizedString(3324);
            }

            switch (_shopItem.tag)
            {
                case ShopManager.Tag.None:
                    _bestOfferMonth.text = string.Empty;
                    break;

                case ShopManager.Tag.BestOffer:
                    _bestOfferMonth.text = Localization.LocalizationManager.Instance.GetLocalizedString(3617).ToUpper();
                    break;

                case ShopManager.Tag.Promo:
                    // For example, a promoPercent of 20 gives "-20%".
                    _bestOfferMonth.text = "-" + _shopItem.promoPercent + "%";
                    break;
            }

            _bestOfferMonth.gameObject.SetActive(!string.IsNullOrEmpty(_bestOfferMonth.text));

            string intFromString = string.Empty, formatedSize = string.Empty;
            switch (_shopItem.type)
            {
                case ShopManager.Type.Cons1Day:
                    // Each type picks its own localized duration label; _SetSizeString also
                    // extracts the number that goes into _monthNumberText.
                    formatedSize = _SetSizeString(Localization.LocalizationManager.Instance.GetLocalizedString(3207), out intFromString);
                    break;

                case ShopManager.Type.Sub1Month:
                    formatedSize = _SetSizeString(Localization.LocalizationManager.Instance.GetLocalizedString(3520), out intFromString);
                    break;

                case ShopManager.Type.Sub3Month:
                    formatedSize = _SetSizeString(Localization.LocalizationManager.Instance.GetLocalizedString(3521), out intFromString);
                    break;
                    
                case ShopManager.Type.Sub1Year:
                    formatedSize = _SetSizeString(Localization.LocalizationManager.Instance.GetLocalizedString(3624), out intFromString);
                    break;
            }

            _monthNumberText.text = intFromString;
            _durationText.text = formatedSize;
        }

        private string _FindIntFromString(string stringToSearch)
        {
            // Returns the first run of digits, or an empty string when there is none.
            return Regex.Match(stringToSearch, @"\d+").Value;
        }
        /// <summary>
        /// Makes the first number in the label large and puts the rest on a new line. For a label
        /// "3 months", intFromString is "3" and the result is "&lt;size=300&gt;3&lt;/size&gt;\n
        /// months". Without digits the label is returned unchanged and intFromString is empty.
        /// Replace swaps every occurrence of that digit run, not only the first match.
        /// </summary>
        private string _SetSizeString(string amountVIP, out string intFromString)
        {
            intFromString = this._FindIntFromString(amountVIP);
            if (string.IsNullOrEmpty(intFromString))
            {
                return amountVIP;
            }
            string replacement = "<size=300>" + intFromString + "</size>\n";
            return amountVIP.Replace(intFromString, replacement);
        }

        private void _showSubscriptionPolicyPopup ()
        {
            MetaPopup mp = UIManager.Instance.GetController<MetaPopup> (ControllerViewID.MetaPopup);
            // These two entries are passed as formatting variables into the localized policy text.
            List<object> varList = new List<object>();
            varList.Add("https://legal.example/privacypolicy/");
            varList.Add("https://legal.example/termsofuse/");

            // OK closes the popup and then runs the normal purchase flow.
            UnityAction yesAction = delegate
            {
                Debug.Log("Clicked on Ok button Proceeding to purchase Shop Item");
                UIManager.Instance.HideView (ControllerViewID.MetaPopup);

                _Purchase ();
            };
            string text = Localization.LocalizationManager.Instance.GetLocalizedString(3660, varList);
            mp.SetOneButtonPopup(text, yesAction,string.Empty, MetaPopup.MetaPopUpSkin.NONE, string.Empty, GenericButton.ButtonPopupType.Ok);
            mp.SetBodyTextFont (38); // Setting a smaller font size
            mp.SetBodyTextAlignment (TextAnchor.MiddleLeft, TextAlignment.Left);
            mp.ShowQuitButton(true);
            UIManager.Instance.ShowView(mp);
        }

        private void _Purchase()
        {
            // Counts selections and appends each product id to a " | "-separated history.
            DNAManager.Instance.nbItemSelected = DNAManager.Instance.nbItemSelected + 1;
            DNAManager.Instance.itemSelected = DNAManager.Instance.itemSelected + " | " + _shopItem.productId;

            UIManager.Instance.ShowView (ControllerViewID.LoadingView);

            // Fail passes a null purchase, so _FinishedBuy must not touch purchase on the failure
            // path.
            ShopManager.Instance.BuyShopItem(_shopItem)
                .Then((o) =>
                {
                    _FinishedBuy(o.success, o.purchase, false);
                })
                .Fail(() =>
                {
                    _FinishedBuy(false, null, false);
                });
        }

        /// <summary>
        /// The only caller, _Purchase, passes false for isIntroPrice in both callbacks.
        /// </summary>
        private void _FinishedBuy(bool success, OnePF.Purchase purchase, bool isIntroPrice)
        {
            MetaPopup metapPopup = UIManager.Instance.GetController<MetaPopup>(ControllerViewID.MetaPopup);
            if (success)
            {
                // purchase is dereferenced only here, on the success branch.
                _SendTrackingPayementInfo (purchase.OrderId, isIntroPrice);

                AudioManagerScript.Instance.Play(SoundIDEnum.Shop_Purchase_Complete, 1);

                string body = Localization.LocalizationManager.Instance.GetLocalizedString(3139);

                metapPopup.SetOneButtonPopup(body , 
                    null, 
                    string.Empty, 
                    MetaPopup.MetaPopUpSkin.Reward, 
                    string.Empty, GenericButton.ButtonPopupType.Ok);
                
                // From here consider player is VIP
                AppCoreDatas.Instance.IsPlayerVIP = true;
            }
            else
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.Shop_Purchase_Error, 1);
                string reason = string.Empty;
                reason = Localization.LocalizationManager.Instance.GetLocalizedString(3140);
                // Shows a localized generic reason; the failure cause is not passed on.
                metapPopup.SetErrorPopup(reason, null);
            }
            // The popup is shown inside the hide-completion callback, so it appears only after the
            // loading view has gone.
            UIManager.Instance.HideView(ControllerViewID.LoadingView, null, delegate
            {
                UIManager.Instance.ShowView(metapPopup);
                ShopView SV = UIManager.Instance.GetController<ShopView>(ControllerViewID.ShopView);
            });
             
        }

        private void _SendTrackingPayementInfo (string firstPartyID, bool isIntroPrice)
        {
            DNAManager.Instance.SendPlayerIAP (_shopItem, string.Empty, firstPartyID, isIntroPrice);
        }
    }
}
