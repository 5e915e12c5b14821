/*
 * Runs the shop popup, which switches between a subscription-status panel for VIP players and a
 * list of purchasable cards for everyone else. On each pre-show it registers for PlayerVIPUpdated
 * and rebuilds one ShopItem card per ShopManager item. It also updates tracking counters and, for
 * non-VIP players, plays a horizontal scroll hint. A pending promotedIAPProductID opens the policy
 * popup of the matching card once. When three or more popups or screens are displayed, the show
 * and hide animations slide in step with IncentiveShopPopup instead of using the base animations.
 * Pre-hide reverses the pre-show work and fires a one-shot close callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using WebSocketSharp;

namespace WelsaRix
{
    public class ShopView : ControllerView
    {
        [Header ("Shop states, VIP or not")]
        [SerializeField] private GameObject _containerNotVIP;
        [SerializeField] private GameObject _containerVIP;

        [Header ("VIP")]
        [SerializeField] private Button _manageSubButton;
        [SerializeField] private Button _closeButton;
        [SerializeField] private Text _subscriptionDateTxt;

        [Header ("NOT VIP")]
        [Header ("Shop item")]
        [SerializeField] private GameObject _parentShopItem;
        [SerializeField] private ShopItem _prefabShopItem;

        [Header ("Scrolling element opening page")]
        [SerializeField] private ScrollRect _scrollRectHorizontal;
        /// <summary>
        /// Realtime delay before the scroll hint starts.
        /// </summary>
        [SerializeField] private float _waitingTimeAnimation;
        /// <summary>
        /// Length of the whole hint; it is split into two equal halves, scrolling out and back.
        /// </summary>
        [SerializeField] private float _totalScrollTime;
        [SerializeField] private LeanTweenType _leanTweenType;

        [Header ("Back button / Leave")]
        [SerializeField] private Button _backButton;
        [SerializeField] private Button _noThanksButton;

        [Header ("iOS specific")]
        [SerializeField] private Text _legalTextiOS;
        [SerializeField] private Button _termsOfUse;
        [SerializeField] private Button _privacyPolicy;
        [SerializeField] private RectTransform _lineiOS;
        [SerializeField] private RectTransform _lineAndroid;

        [SerializeField] private Button _shopInfoButton;

        /// <summary>
        /// Cards created in _OnPreShow; the promoted-IAP lookup and the click-area toggling iterate
        /// this list.
        /// </summary>
        private List<ShopItem> _shopItemList = new List<ShopItem>();

        /// <summary>
        /// One-shot callback stored by _ShowShopView and invoked then cleared in _OnPreHide.
        /// </summary>
        private UnityAction _onCustomClose;
        private ScalableTimer _timeSpentShop;

        private CanvasGroup _canvasGroup;
        /// <summary>
        /// When set by the "no thanks" button, _OnAnimateOut uses the base animation instead of the
        /// custom slide-out.
        /// </summary>
        private bool _normalAnimateOut = false;
        private RectTransform _rectTransform;
        /// <summary>
        /// Captured once at initialization and restored on every pre-show, so slide animations that
        /// move the rect leave no offset.
        /// </summary>
        private Vector2 _anchoredPositionInit;

        // Manage the IAP promoted deeplink managing. if filled, will show a specific popup from the needed IAP
        public string promotedIAPProductID = string.Empty;

        private FPSManager.FPSValue _FPSValue = FPSManager.FPSValue.MAX_FPS;

        protected override void _OnInitialize ()
        {
            _id = ControllerViewID.ShopView;
            _type = ViewType.Popup;

            // Marks the entry animation as one that cannot be interrupted.
            _AddCustomBehavior (CustomBehavior.AnimInCantBeInterrup);

            // Initializing iOs view
            _legalTextiOS.transform.parent.gameObject.SetActive (false);
            // All iOS legal elements start hidden and the Android separator line is shown.
            _legalTextiOS.gameObject.SetActive (false);
            _termsOfUse.gameObject.SetActive (false);
            _privacyPolicy.gameObject.SetActive (false);
            _lineiOS.gameObject.SetActive (false);
            _lineAndroid.gameObject.SetActive (true);

            UIManager uim = UIManager.Instance;

            _backButton.onClick.AddListener (() => {
                uim.HideView (ControllerViewID.ShopView);
                DNAManager.Instance.SendPopupAction (ControllerViewID.ShopView, DNAManager.PopupActionType.ClosePopup, string.Empty);
            });

            // disable shop button after modif
            _shopInfoButton.gameObject.SetActive(false);

            // Closes this view and the incentive popup together and logs a close action for each.
            _noThanksButton.onClick.AddListener (() => {
                _normalAnimateOut = true;
                uim.HideView (ControllerViewID.ShopView);
                uim.HideView (ControllerViewID.IncentiveShopPopup);
                DNAManager.Instance.SendPopupAction (ControllerViewID.ShopView, DNAManager.PopupActionType.ClosePopup, string.Empty);
                DNAManager.Instance.SendPopupAction (ControllerViewID.IncentiveShopPopup, DNAManager.PopupActionType.ClosePopup, string.Empty);
            });

            _closeButton.onClick.AddListener (() => {
                uim.HideView (ControllerViewID.ShopView);
                DNAManager.Instance.SendPopupAction (ControllerViewID.ShopView, DNAManager.PopupActionType.ClosePopup, string.Empty);

            });

            _manageSubButton.onClick.AddListener (() => 
                {
                    // Opens the store's subscription management page in the external browser.
                    Application.OpenURL ("https://play.google.com/store/account/subscriptions");
                });

            _canvasGroup = GetComponent<CanvasGroup> ();
            _rectTransform = GetComponent<RectTransform> ();
            _anchoredPositionInit = _rectTransform.anchoredPosition;

            // Starts invisible; the custom slide-in sets alpha back to 1, and the custom slide-out
            // returns it to 0.
            _canvasGroup.alpha = 0;
        }

        public override void ShowFromDeeplink (NameValueCollection2 collectionToOpen, UnityAction onUnDisplayView)
        {
            // Need to check where player is to know to open CoverFlow first or directly Shop
            if (UIManager.Instance.CurrentPage != ControllerViewID.CoverFlowView) {
                // Now we can safly instanciate CoverFlowView
                CoverFlowView cfv = UIManager.Instance.GetController<CoverFlowView> (ControllerViewID.CoverFlowView);
                cfv.OnPreShowCustomTask = delegate {

                    _ShowShopView (onUnDisplayView);
                };
                UIManager.Instance.ShowView (cfv);

            } else {
                _ShowShopView (onUnDisplayView);
            }
        }

        protected override PopupCustomBack _GetCustomBackgroundType ()
        {
            return PopupCustomBack.None;
        }


        /// <summary>
        /// Private method to use when need to show shopView from coverflow or inside a game for example : 
        /// </summary>
        private void _ShowShopView (UnityAction onUnDisplayView)
        {
            // Stored here and run once when this view next pre-hides.
            _onCustomClose = onUnDisplayView;
            UIManager.Instance.ShowShopView (true);
            DNAManager.Instance.shopViewSource = DNAManager.ShopViewSource.DynamicPopup;
        }

        /// <summary>
        /// Always returns true after hiding the view. If the shop was opened from dancer-card
        /// editing, the dancer card popup and then the edit popup are shown again.
        /// </summary>
        protected override bool _OnBack (bool fromKey)
        {
            UIManager uim = UIManager.Instance;
            uim.HideView (this);

            if (DNAManager.Instance.shopViewSource == DNAManager.ShopViewSource.EditDancerCard) {
                UIManager.Instance.ShowView (ControllerViewID.DancerCardPopup);
                UIManager.Instance.ShowView (ControllerViewID.EditDancerCardPopup);
            }
            return true;
        }

        protected override void _OnPreShow (ControllerView contrViewToHide)
        {
            // Registered here and unregistered in _OnPreHide. The immediate call syncs the VIP and
            // non-VIP panels now rather than waiting for the event.
            EventManager.Instance.RegisterEvent (this, EventSignal.PlayerVIPUpdated, new EventManager.EventFunc (_UpdateShopVIP));
            _UpdateShopVIP (null);

            HeaderView header = UIManager.Instance.GetController<HeaderView> (ControllerViewID.HeaderView);
            header.ManageButtonsDisplay ();

            FPSManager.Instance.SetFPSForCurrentView (_FPSValue);

            // The timer is created lazily once and restarted on every show.
            if (_timeSpentShop == null) {
                _timeSpentShop = new ScalableTimer ();
            }
            _timeSpentShop.StartTimer ();

            DatasManager.TrackingInfo ti = DNAManager.Instance.trackingInfo;
            // The lifetime store-visit counter is incremented and saved on each show.
            ti.totStoreVisitsLTD = ti.totStoreVisitsLTD + 1;
            DatasManager.Instance.SaveTrackingInfo (ti);

            // Get shopItem from managers and instanciate them, in place of those of a show while shown
            _shopItemList.ForEach (shown => Destroy (shown.gameObject));
            _shopItemList.Clear ();
            // One card per ShopManager item, in list order. Any tag other than None, BestOffer or
            // Promo alike, gets the best-offer animator trigger and gradient.
            for (int i = 0; i < ShopManager.Instance.Items.Count; i++) {
                ShopManager.ShopItem shopItem = ShopManager.Instance.Items [i];

                ShopItem item = Instantiate (_prefabShopItem);
                item.SetData (shopItem);
                item.transform.SetParent (_parentShopItem.transform, false);

                bool isBestOffer = shopItem.tag != ShopManager.Tag.None;
                string trigger = isBestOffer ? "BestOffer" : "Normal";

                item.GetComponent<Animator> ().SetTrigger (trigger);
                item.verticalGradiantText.SetGradiantType (isBestOffer ? GradiantColorType.Shop_Card_Best_Deal : GradiantColorType.Shop_Card_Normal_Deal);

                _shopItemList.Add (item);
                item.gameObject.SetActive (true);
            }

            if (!AppCoreDatas.Instance.IsPlayerVIP) {
                // The scroll hint is only played when the non-VIP card list is the visible panel.
                StartCoroutine (_LaunchScrollingAnimation ());
            }
            DNAManager.Instance.SendPopupAction (ControllerViewID.ShopView, DNAManager.PopupActionType.OpenPopup, string.Empty);

            // Reset it's anchoredPosition before the first animIn and after its animOut
            _rectTransform.anchoredPosition = _anchoredPositionInit;

            // Every card whose product id matches gets the policy popup. The id is then cleared so
            // the popup fires for a single show only.
            if (promotedIAPProductID != string.Empty) {
                for (int i = 0; i < _shopItemList.Count; i++) {
                    ShopItem shopItem = _shopItemList [i];
                    if (shopItem.GetProductId () == promotedIAPProductID) {
                        shopItem.ShowSubscPolicyForPromoIAP ();
                    }
                }
                promotedIAPProductID = string.Empty;
            }
        }

        /// <summary>
        /// Skips the hint when ScrollEnoughtView reports the content cannot scroll. Otherwise the
        /// card click areas are disabled for the whole tween: content x moves from 0 to
        /// -sizeDelta.x and back. For example, _totalScrollTime 2 and width 800 give 1 second out
        /// to -800 and 1 second back to 0.
        /// </summary>
        IEnumerator _LaunchScrollingAnimation ()
        {
            yield return new WaitForSecondsRealtime (_waitingTimeAnimation);

            if (!_scrollRectHorizontal.GetComponent<ScrollEnoughtView> ().CanScroll ()) {
                yield break;
            }

            // Desactive all click areas on the different shop items
            _ClickAreaShopItem (false);


            RectTransform scrollRectTransform = _scrollRectHorizontal.content.GetComponent<RectTransform> ();
            LeanTween.value (gameObject, (float val) => {
                scrollRectTransform.anchoredPosition = new Vector2 (val, scrollRectTransform.anchoredPosition.y);
            }, 0.0f, -scrollRectTransform.sizeDelta.x, _totalScrollTime / 2).setEase (_leanTweenType).setOnComplete (() => {
                LeanTween.value (gameObject, (float val) => {
                    scrollRectTransform.anchoredPosition = new Vector2 (val, scrollRectTransform.anchoredPosition.y);
                }, -scrollRectTransform.sizeDelta.x, 0.0f, _totalScrollTime / 2).setEase (_leanTweenType).setOnComplete (() => {
                    
                    // At the end of the animation we activate again every click areas on the different shop items
                    _ClickAreaShopItem (true);
                });
            });
        }

        protected override IEnumerator _OnAnimateIn (UnityAction onComplete)
        {
            // With three or more popups or screens displayed, the shop slides in together with
            // IncentiveShopPopup instead of using the base animation.
            if (UIManager.Instance.CountPopupAndScreenDisplayed >= 3) {

                _canvasGroup.alpha = 1;
                UIManager.Instance.GetController<IncentiveShopPopup> (ControllerViewID.IncentiveShopPopup).PlayAnimationSlide (false);
                yield return StartCoroutine (PlayCustomAnimation ("CustomSlideIn", onComplete));
            } else {
                yield return base._OnAnimateIn (onComplete);
            }
        }

        protected override IEnumerator _OnAnimateOut (UnityAction onComplete)
        {
            // The custom slide-out runs only when three or more views are displayed, the "no
            // thanks" flag is not set and the player is not VIP; every other case falls back to
            // the base animation.
            if (UIManager.Instance.CountPopupAndScreenDisplayed >= 3 && !_normalAnimateOut) {
                if (AppCoreDatas.Instance.IsPlayerVIP) {
                    _normalAnimateOut = false;
                    yield return base._OnAnimateOut (onComplete);
                } else {
                    UIManager.Instance.GetController<IncentiveShopPopup> (ControllerViewID.IncentiveShopPopup).PlayAnimationSlide (true);
                    yield return StartCoroutine (PlayCustomAnimation ("CustomSlideOut", onComplete));
                    _canvasGroup.alpha = 0;
                }

            } else {
                // Resets the flag so the next hide uses the custom slide-out again when it
                // applies.
                _normalAnimateOut = false;
                yield return base._OnAnimateOut (onComplete);
            }
        }

        protected override IEnumerator _OnLoading (UnityAction onComplete)
        {
            return base._OnLoading (onComplete);
        }

        protected override void _ReleaseResources ()
        {
            // Destroy all resources of avatars dowbloaded
            ResourceManager.Instance.DestroyAllResourcesNoRef (ResourceManager.avatarGroupId);
        }

        protected override void _OnPreHide (ControllerView contrViewToShow)
        {
            EventManager.Instance.UnregisterEvent (this, EventSignal.PlayerVIPUpdated);
            // The list is cleared before its cards are destroyed; the loop below destroys them
            // through the parent's children instead.
            _shopItemList.Clear ();

            // Invoked before being nulled, so a deeplink close callback runs at most once per
            // show.
            if (_onCustomClose != null) {
                _onCustomClose.Invoke ();
                _onCustomClose = null;
            }

            // Destroy shopItems
            for (int i = 0; i < _parentShopItem.transform.childCount; i++) {
                Destroy (_parentShopItem.transform.GetChild (i).gameObject);
            }

            // A VIP player no longer needs the incentive popup, so it is hidden along with the
            // shop.
            if (AppCoreDatas.Instance.IsPlayerVIP) {
                UIManager.Instance.HideView (ControllerViewID.IncentiveShopPopup);
            }
            HeaderView header = UIManager.Instance.GetController<HeaderView> (ControllerViewID.HeaderView);
            header.ManageButtonsDisplay ();
            DNAManager.Instance.SendStoreExit ();
        }

        private void _ClickAreaShopItem (bool activate)
        {
            for (int i = 0; i < _shopItemList.Count; i++) {
                _shopItemList [i].GetComponent<Utils.ClickArea> ().enabled = activate;
            }
        }

        /// <summary>
        /// Fills the VIP panel text with the expiration date as a formatting variable. A cancelling
        /// subscription and a one-day pass share one localized message; an active renewing
        /// subscription uses the other.
        /// </summary>
        private void _FillSubscriptiontextDate ()
        {
            List<object> variables = new List<object> ();
            variables.Add (AppCoreDatas.Instance.ExpirationDate);

            string text = string.Empty;
            bool subMaySoonCancel = AppCoreDatas.Instance.SubscriptionWillCancel;
            bool boughtOneDayPass = DatasManager.Instance.playerSaveJson.boughtOneDayPass;

            // If player has bought the 1 day press pass then we don't show the "manage subscription" button
            _manageSubButton.gameObject.SetActive (!boughtOneDayPass);

            if ( subMaySoonCancel || boughtOneDayPass ) {
                text = Localization.LocalizationManager.Instance.GetLocalizedString (3611, variables);
            } else {
                text = Localization.LocalizationManager.Instance.GetLocalizedString (3612, variables);
            }

            _subscriptionDateTxt.text = text;
        }

        /// <summary>
        /// Called on pre-show and on every PlayerVIPUpdated event, so a successful purchase swaps
        /// the panels while the shop is open.
        /// </summary>
        private void _UpdateShopVIP (object info)
        {
            _containerNotVIP.gameObject.SetActive (!AppCoreDatas.Instance.IsPlayerVIP);
            _containerVIP.gameObject.SetActive (AppCoreDatas.Instance.IsPlayerVIP);
            if (AppCoreDatas.Instance.IsPlayerVIP) {
                _FillSubscriptiontextDate ();
            }
        }
    }
}
