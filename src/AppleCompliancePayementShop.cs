/*
 * Coverflow cell with two buttons that open legal pages in a web view popup. On tap, each button
 * plays a snap sound, and a delayed click action registered through UIManager opens the page. The
 * page address is a base link with the two-letter language code added to the end.
 */
using WelsaRix;
using UnityEngine.UI;

public class AppleCompliancePayementShop : BaseObjectCoverflowScroll
{
    private AppleCompliancePayementData _appleCompliancePayementData;
    /// <summary>
    /// The language code is added when the click action runs, so the page follows the language in
    /// use at tap time.
    /// </summary>
    private string _privacyPolicyLink = "https://legal.studio.example/privacypolicy/";
    private string _termsOfUseLink = "https://legal.studio.example/termsofuse/";
    public Button termsOfUse;
    public Button privacyPolicyBtn;

    public override void SetData(BaseScrollerObject data)
    {
        base.SetData(data);
        _appleCompliancePayementData = (AppleCompliancePayementData)data;
        // A reused cell drops the listeners of its earlier SetData, so one tap opens the link once.
        privacyPolicyBtn.onClick.RemoveAllListeners();
        termsOfUse.onClick.RemoveAllListeners();
        // The sound is a plain onClick listener, separate from the delayed action below that opens
        // the link.
        privacyPolicyBtn.onClick.AddListener(() => { AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1f); });
        UIManager.Instance.AddDelayedButtonClickAction(privacyPolicyBtn, () =>
        {
            _OpenLink(_privacyPolicyLink + Localization.LocalizationManager.Instance.TwoLetterLang());
        }, true);
        termsOfUse.onClick.AddListener(() => { AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1f); });
        UIManager.Instance.AddDelayedButtonClickAction(termsOfUse, () =>
        {
            _OpenLink(_termsOfUseLink + Localization.LocalizationManager.Instance.TwoLetterLang());
        }, true);
    }

    private void _OpenLink(string urlLink)
    {
        // Sets the URL on the shared web view controller before showing that view.
        GenericWebViewPopUp webViewPopup = UIManager.Instance.GetController<GenericWebViewPopUp>(ControllerViewID.GenericWebView);
        webViewPopup.SetupUrl(urlLink);
        UIManager.Instance.ShowView(ControllerViewID.GenericWebView, null);
    }
}
