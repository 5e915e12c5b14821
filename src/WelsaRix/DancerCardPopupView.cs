using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    /// <summary>
    /// The player's dancer card, opened from the header's dancer card button; its edit button
    /// opens EditDancerCardPopup over it.
    /// </summary>
    public class DancerCardPopupView : DancerCardProfil
    {
        [SerializeField] Button _editButton;

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.DancerCardPopup;
            _type = ViewType.Popup;
            _editButton.onClick.AddListener(() => UIManager.Instance.ShowView(ControllerViewID.EditDancerCardPopup));
        }

        protected override bool _OnBack(bool fromKey)
        {
            UIManager.Instance.HideView(this);
            return true;
        }
    }
}
