// Stand-in for the QR camera decoder plug-in: no camera. A test or the host gives it the text a
// scan decodes (Scan), and it reports it as the decoder does while it works. See the README.
using System;
using UnityEngine;

public class QRCodeDecodeController : MonoBehaviour
{
    public event Action<string> onQRScanFinished;

    private bool _working;
    private bool _decoded;

    // The camera starts with its object.
    void OnEnable()
    {
        _working = true;
    }

    public void StopWork()
    {
        _working = false;
    }

    /// <summary>Ready to decode a code again.</summary>
    public void Reset()
    {
        _decoded = false;
    }

    /// <summary>A code in front of the camera: reported once, while the decoder works, until Reset.</summary>
    public void Scan(string text)
    {
        if (!_working || _decoded)
        {
            return;
        }
        _decoded = true;
        if (onQRScanFinished != null)
        {
            onQRScanFinished(text);
        }
    }
}
