/*
 * Popup promoting an introductory price, with close and shop buttons. Each show stores the current
 * time, in seconds from the Unix epoch, in the player save and saves it.
 * CanShowIntroductoryPricePP compares that stamp with the current time and allows another show
 * only after more than _minsUntilNextShow minutes. The shop button records the popup as the shop
 * source, then opens the shop once this popup is hidden.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    public class IntroductoryPricePopup : ControllerView
    {
        [Header("Buttons")]
        [SerializeField]
        Button _closeBtn;
        [SerializeField]
        Button _shopButton;
        [SerializeField]
        RawImage _image;
        [SerializeField]
        Localization.LocalizedText _title;
        [SerializeField]
        Localization.LocalizedText _text;

        //--
        // PUBLIC
        //--

        public const int minsUntilNextShowDefault = 10080;   // 1 week

        /// <summary>
        /// Starts at the one-week default; nothing here changes it.
        /// </summary>
        private int _minsUntilNextShow = minsUntilNextShowDefault;

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.IntroductoryPricePopup;
            _type = ViewType.Popup;

            _closeBtn.onClick.AddListener(() =>
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.SnapBack, 1f);
                UIManager.Instance.HideView(this);
            });
            _shopButton.onClick.AddListener(() =>
            {
                // Set before hiding so the shop view opened in the callback sees this source.
                DNAManager.Instance.shopViewSource = DNAManager.ShopViewSource.IntroductoryPricePopup;
                UIManager.Instance.HideView(this, null, () =>
                {
                    UIManager.Instance.ShowShopView(false);
                });
            });
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall, 1f);
            AudioManagerScript.Instance.Play(SoundIDEnum.Vibrate, 1f);

            // Despite the field name, the stored value is seconds, which is what
            // CanShowIntroductoryPricePP reads.
            DatasManager.Instance.playerSaveJson.timeSpanDaysSeenPopupIntroPricePP = SecondsFromBaseTime();
            DatasManager.Instance.SavePlayerInfo();
        }

        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall, 1f);
        }

        protected override bool _OnBack(bool fromKey)
        {
            return false;
        }

        /// <summary>
        /// Tells whether enough time has passed to show the Introductory Price Popup again.
        /// </summary>
        public bool CanShowIntroductoryPricePP()
        {
            double lastTimePPShowed = DatasManager.Instance.playerSaveJson.timeSpanDaysSeenPopupIntroPricePP;
            if (lastTimePPShowed == -1) // -1 means it has never been shown
                return true;

            // Example: last shown at 1,000,000 s and now 1,605,000 s gives 605,000 s, about 10,083
            // minutes, above 10,080, so true. Exactly 604,800 s is 10,080 minutes and returns
            // false because the test is strict.
            double deltaTime = SecondsFromBaseTime() - lastTimePPShowed;

            double elapsedMinutes = TimeSpan.FromSeconds(deltaTime).TotalMinutes;

            return elapsedMinutes > _minsUntilNextShow;
        }

        private double SecondsFromBaseTime()
        {
            DateTime dtUnixBaseYear = new DateTime(1970, 1, 1, 0, 0, 0, 0);

            // The reference time comes from AppCoreDatas.Instance.Date, not the device clock.
            return (AppCoreDatas.Instance.Date - dtUnixBaseYear).TotalSeconds;
        }
    }
}
