/*
 * Connects a QR decoder to a callback: Start subscribes the callback to finished scans, and
 * disabling or Reset stops and resets the decoder.
 */
using UnityEngine;
using UnityEngine.Events;

namespace WelsaRix
{
    public class QRCodeStep : MonoBehaviour
    {
        public QRCodeDecodeController qrController;

        [HideInInspector]
        public UnityAction<string> callbackQRCodeValidated;

        private void Start()
        {
            if (qrController != null)
            {
                // The current delegate in callbackQRCodeValidated is captured here, so it must be
                // assigned before Start; later reassignments are not seen.
                qrController.onQRScanFinished += callbackQRCodeValidated.Invoke;
            }
        }

        void OnDisable()
        {
            Reset();
        }

        public void Reset()
        {
            // Without a decoder, Reset and OnDisable do nothing.
            if (qrController == null) return;
            qrController.StopWork();
            qrController.Reset();            
        }
    }
}
