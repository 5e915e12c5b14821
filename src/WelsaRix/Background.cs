/*
 * Drives an Animator's IsHome flag from the home enter and leave events and, at start, logs
 * whether the device can render the format of a RenderTexture found in the scene. The events are
 * registered first, so the animation still follows them even when the render-texture checks return
 * early.
 */
using UnityEngine;

namespace WelsaRix
{
    public class Background : MonoBehaviour
    {
        private RenderTexture _renderTexture;
        private RenderTextureFormat _renderFmt;
        private bool _formatSupported = false;

        private Animator _animator;

        private void Start()
        {
            _animator = GetComponent<Animator>();

            EventManager.Instance.RegisterEvent(this, EventSignal.HomeEnter, _OnHomeEnter);
            EventManager.Instance.RegisterEvent(this, EventSignal.HomeLeave, _OnHomeLeave);


            // Describes the device for the error messages below.
            string platform = SystemInfo.operatingSystem + ", " + SystemInfo.graphicsDeviceVendor + ", " + SystemInfo.graphicsDeviceName;

            _renderTexture = GameObject.FindObjectOfType<RenderTexture>();
            // If no RenderTexture is found, _renderFmt keeps the enum's default value, and that
            // value is what gets checked.
            if (_renderTexture)
                _renderFmt = _renderTexture.format;

            bool supported = SystemInfo.supportsRenderTextures;
            if (!supported)
            {
                Debug.LogError("RenderTexture not supported by " + platform);
                return;
            }

            string fmts = string.Empty;
            int fmtCount = 0;
            foreach (RenderTextureFormat fmt in System.Enum.GetValues(typeof(RenderTextureFormat)))
            {
                if (SystemInfo.SupportsRenderTextureFormat(fmt))
                {
                    fmtCount++;
                    // Builds a space-separated list for the log: with supported formats A and B,
                    // fmts ends up as " A B." once the period is added.
                    fmts += " " + fmt.ToString();

                    if (fmt == _renderFmt)
                        _formatSupported = true;
                }
            }
            fmts += ".";

            if (!_formatSupported)
            {
                Debug.LogError("Current RenderTextureFormat(" + _renderFmt.ToString() + ") not supported by " + platform);
                Debug.LogError("This device supports: " + fmts);
            }
        }

        void _OnHomeEnter(object arg)
        {
            _OnHomeSignal(true);
        }

        void _OnHomeLeave(object arg)
        {
            _OnHomeSignal(false);
        }

        void _OnHomeSignal(bool entering)
        {
            _animator.SetBool("IsHome", entering);
        }

    }

}
