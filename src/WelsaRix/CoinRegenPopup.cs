/*
 * Shows how many coins were regenerated while the player was away, taking the count from
 * AppCoreDatas before each show. UIManager shows the popup, and the OK button hides it through
 * UIManager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    /// <summary>Tells the coins regenerated while the player was away (Welcome); OK closes it.</summary>
    public class CoinRegenPopup : ControllerView
    {
        public enum PPType
        {
            Welcome
        }

        [SerializeField] private Text _coinsText;
        [SerializeField] private Button _okButton;

        public PPType PopupType { get; set; }

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.CoinRegenPopup;
            _type = ViewType.Popup;
            _okButton.onClick.AddListener(() => UIManager.Instance.HideView(this));
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            // PopupType is read here on every show, so set it before the popup is shown.
            if (PopupType == PPType.Welcome)
            {
                _coinsText.text = AppCoreDatas.Instance.regenCoinGained.ToString();
            }
        }
    }
}
