/*
 * Popup view registered under the error popup id; it exposes its message Text so callers can set
 * the error text.
 */
using UnityEngine;

using Localization;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelsaRix
{
    public class ErrorPopup : ControllerView
    {
        [Header("View")]

        [SerializeField]
        Text _errorTextMsg;
        public Text ErrorTextMsg
        {
            get { return _errorTextMsg; }
        }

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.ErrorPopup;
            _type = ViewType.Popup;
        }
    }
}
