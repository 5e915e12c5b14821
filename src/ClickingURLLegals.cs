/*
 * Connects up to three legal buttons (EULA, terms of use, privacy policy). Each button opens its
 * base link with the current language appended. The link opens in the in-app web view popup.
 * Buttons left unassigned in the inspector are skipped.
 */
using UnityEngine;
using UnityEngine.UI;
using WelsaRix;
using Localization;

public class ClickingURLLegals : MonoBehaviour
{
    //.-UI
    [Header("EULA, Terms of Use & Privacy policy")]
    [SerializeField]
    Button _EULAButton;
    [SerializeField]
    Button _termsOfUseButton;
    [SerializeField]
    Button _privacyPolicyButton;


    //.-CONST
    private string _EULALink = "https://legal.example/eula/";
    private string _termsOfUseLink = "https://legal.example/termsofuse/";
    private string _privacyPolicyLink = "https://legal.example/privacypolicy/";

    #region Unity
    void Start()
    {
        // Null checks let this component sit on screens that lack one or more of the buttons.
        if (_EULAButton != null)
        {
            _EULAButton.onClick.AddListener(() =>
            {
                _OpenLink(_EULALink);
            });
        }

        if (_termsOfUseButton != null)
        {
            _termsOfUseButton.onClick.AddListener(() =>
            {
                _OpenLink(_termsOfUseLink);
            });
        }

        if (_privacyPolicyButton != null)
        {
            _privacyPolicyButton.onClick.AddListener(() =>
            {
                _OpenLink(_privacyPolicyLink);
            });
        }
    }
    #endregion

    #region Attribute Func
    void _OpenLink(string urlLink)
    {
        // The language string is appended with no separator; each base link ends in a slash, so
        // the result is the base path followed by the language.
        urlLink += LocalizationManager.Instance.ComputeCultureInfoLang();
        Debug.Log("Opened link : " + urlLink);
        // The URL is set on the web view controller before ShowView, so the view opens on the new
        // link.
        GenericWebViewPopUp webview = UIManager.Instance.GetController<GenericWebViewPopUp>(ControllerViewID.GenericWebView);
        webview.SetupUrl(urlLink);
        UIManager.Instance.ShowView(ControllerViewID.GenericWebView);
    }
    #endregion
}
