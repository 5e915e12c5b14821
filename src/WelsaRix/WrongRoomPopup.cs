/*
 * Popup view registered under the WrongRoomPopup id; its only behavior is an OK button that hides
 * it.
 */
using UnityEngine;
using UnityEngine.UI;
using Localization;

namespace WelsaRix
{
    public class WrongRoomPopup : ControllerView
    {
        [Header("View")]
        public Button okButton;

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.WrongRoomPopup;
            _type = ViewType.Popup;

            okButton.onClick.AddListener(() =>
            {
                UIManager.Instance.HideView(this);
            });
        }
    }
}
