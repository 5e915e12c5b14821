using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;

namespace WelsaRix
{
    /// <summary>
    /// Pairs an unpaired player with the screen's room: the room number typed on the keypad, or
    /// the one in the scanned QR code, is checked with the game server (checkRoomController). Once
    /// the room is joined the view closes and CallbackOnBoarded runs; a wrong room is told.
    /// </summary>
    public class OnBoardingView : ControllerView
    {
        [SerializeField] private KeyPad _keyPad;
        [SerializeField] private QRCodeStep _qrCodeStep;

        public UnityAction CallbackOnBoarded { get; set; }

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.OnBoardingView;
            _type = ViewType.Popup;

            // Set before QRCodeStep's Start, which binds it to the decoder.
            _qrCodeStep.callbackQRCodeValidated = _OnQRCodeValidated;
            _keyPad.OnValidate = () => _CheckRoom(_keyPad.Code);
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            _RegisterEvent(EventSignal.RoomJoined, _OnRoomJoined);
            _RegisterEvent(EventSignal.RoomWrong, _OnRoomWrong);
        }

        protected override bool _OnBack(bool fromKey)
        {
            UIManager.Instance.HideView(this);
            return true;
        }

        /// <summary>The room is the number the QR text ends with (the text itself, or a link ending in it).</summary>
        void _OnQRCodeValidated(string text)
        {
            _CheckRoom(Regex.Match(text ?? string.Empty, @"(\d+)\D*$").Groups[1].Value);
        }

        void _CheckRoom(string code)
        {
            long room;
            if (!long.TryParse(code, out room))
            {
                Debug.Log("OnBoardingView: no room number in '" + code + "'");
                _qrCodeStep.qrController.Reset();
                return;
            }
            UIManager.Instance.ShowView(ControllerViewID.LoadingView);
            ConnectionManager.Instance.SendCheckRoomController(room);
        }

        void _OnRoomJoined(object obj)
        {
            UIManager.Instance.HideView(this);
            if (CallbackOnBoarded != null)
            {
                CallbackOnBoarded();
            }
        }

        void _OnRoomWrong(object obj)
        {
            UIManager uim = UIManager.Instance;
            uim.HideView(ControllerViewID.LoadingView);
            uim.ShowView(ControllerViewID.WrongRoomPopup);
            // The decoder reports one code until reset: ready for the next scan.
            _qrCodeStep.qrController.Reset();
        }
    }
}
