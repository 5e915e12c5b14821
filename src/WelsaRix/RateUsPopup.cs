/*
 * Rate-us popup with yes, no and quit buttons; the open and every choice are reported to
 * DNAManager. Yes opens the store page. No opens a prefilled support email with the game version,
 * OS and player ID. Both then turn the popup off in the player save once hidden. Quit and the back
 * key only report a close and hide.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace WelsaRix
{
    public class RateUsPopup : ControllerView
    {
        [SerializeField]
        public Button _noButton;
        [SerializeField]
        public Button _yesButton;
        [SerializeField]
        public Button _quitButton;

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.RateUsPopup;
            _type = ViewType.Popup;

            _noButton.onClick.AddListener(_CallbackRateUsPopupNo);
            _yesButton.onClick.AddListener(_CallbackRateUsPopupYes);
            _quitButton.onClick.AddListener(() =>
            {
                DNAManager.Instance.SendPopupAction(_id, DNAManager.PopupActionType.ClosePopup);

                UIManager.Instance.HideView(this);
            });
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            DNAManager.Instance.SendPopupAction(_id, DNAManager.PopupActionType.OpenPopup);
        }

        protected override bool _OnBack(bool fromKey)
        {
            DNAManager.Instance.SendPopupAction(_id, DNAManager.PopupActionType.ClosePopup);
            UIManager.Instance.HideView(this);
            // Back is handled here by reporting a close and hiding.
            return true;
        }

        private void _CallbackRateUsPopupNo()
        {
            DNAManager.Instance.SendPopupAction(_id, DNAManager.PopupActionType.No);

            UIManager.Instance.HideView(this, null, () =>
            {
                string speChar = " (ANDROID)";
                // URL-encoded carriage return, used as the line break in the mailto body.
                string br = "%0D";
                string appVersion = br + "Game version : " + Application.version;
                string phoneVersion = br + "Phone version : " + SystemInfo.operatingSystem + speChar;
                string dancerCardId = br + "Dancer card ID : " + AppCoreDatas.Instance.PlayerID;

                // The body starts with three blank lines for the player's text, then a separator
                // line, then the version, OS and player ID lines.
                string parameters = "?subject=abc&body=" + br + br + br + "-------------" + appVersion + phoneVersion + dancerCardId;

                // The support address is chosen by the current language code.
                string link = "mailto:support_" + Localization.LocalizationManager.Instance.ComputeLanguageCode() + "@mail.example" + parameters;
                // Done after concatenation, so spaces in the version and OS strings are encoded
                // too; no other characters are encoded.
                link = link.Replace(" ", "%20");
                Debug.Log("RateUsPopup: mail link " + link);

                Application.OpenURL(link);

                _NeverDisplayAgainRateUSPP();
            });
        }

        private void _CallbackRateUsPopupYes()
        {
            DNAManager.Instance.SendPopupAction(_id, DNAManager.PopupActionType.Yes);

            UIManager.Instance.HideView(this, null, () =>
            {
                Application.OpenURL("market://details?id=com.example.dance");

                _NeverDisplayAgainRateUSPP();
            });
        }

        private void _NeverDisplayAgainRateUSPP()
        {
            // With no save data loaded nothing is changed or saved.
            DatasManager.PlayerSaveJSON save = DatasManager.Instance.playerSaveJson;
            if (save == null)
                return;

            // Both yes and no end here, marking the popup as never to be shown again.
            save.sessionCountRateUsPP = -1;
            DatasManager.Instance.SavePlayerInfo();
        }
    }
}
