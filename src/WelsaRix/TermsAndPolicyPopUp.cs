/*
 * Popup that holds the player until the accept toggle is on and accept is pressed; the accept
 * button starts non-interactable and the toggle drives it. Accepting shows the welcome view, hides
 * this popup and sends the EULA event. The privacy and EULA buttons open the generic web view
 * popup on a base link followed by a language string from LocalizationManager. Showing and
 * refocusing both set the minimum frame rate value.
 */
using Localization;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
  public class TermsAndPolicyPopUp : ControllerView
  {
    [SerializeField] private Button _iAcceptButton;
    [SerializeField] private Toggle _acceptToggle;
    [SerializeField] private Button _privacyPolicyBtn;
    [SerializeField] private Button _eulaBtn;
    [SerializeField] private GameObject _webViewObjectParent;
    [SerializeField] private GameObject _webViewObject;
    public GameObject _closeViewbutton;
    /// <summary>
    /// The culture language string is appended to these base links with no separator.
    /// </summary>
    private string _privacyPolicyLink = "https://legal.company.example/privacypolicy/";
    private string _eulaLink = "https://legal.company.example/eula/";
    FPSManager.FPSValue _FPSValue = FPSManager.FPSValue.MIN_FPS;


    protected override void _OnInitialize()
    {
      _id = WelsaRix.ControllerViewID.PolicyAndTermsView;
      _type = WelsaRix.ControllerView.ViewType.Popup;
      _iAcceptButton.interactable = false;
      _AddListeners();
    }

    void _AddListeners()
    {

      // The click sound plays from a plain listener, while the action itself is registered through
      // AddDelayedButtonClickAction.
      _privacyPolicyBtn.onClick.AddListener(() => { AudioManagerScript.Instance.Play(SoundIDEnum.Snap); });
      UIManager.Instance.AddDelayedButtonClickAction(_privacyPolicyBtn, () => _OpenLink(_privacyPolicyLink + LocalizationManager.Instance.ComputeCultureInfoLang()));

      _eulaBtn.onClick.AddListener(() => { AudioManagerScript.Instance.Play(SoundIDEnum.Snap); });
      UIManager.Instance.AddDelayedButtonClickAction(_eulaBtn, () => _OpenLink(_eulaLink + LocalizationManager.Instance.ComputeCultureInfoLang()));

      _iAcceptButton.onClick.AddListener(() => { AudioManagerScript.Instance.Play(SoundIDEnum.Snap); });
      UIManager.Instance.AddDelayedButtonClickAction(_iAcceptButton, () =>
      {
        // The toggle is checked again at click time, even though the button is only interactable
        // while the toggle is on.
        if (_acceptToggle.isOn == true)
        {
          UIManager.Instance.ShowView(WelsaRix.ControllerViewID.WelcomeView);
          UIManager.Instance.HideView(this);
          DNAManager.Instance.SendGameEula();
        }
      });

      Button closeButtonCom = _closeViewbutton.GetComponent<Button>();
      closeButtonCom.onClick.AddListener(() =>
      {
        AudioManagerScript.Instance.Play(SoundIDEnum.SnapBack);
        _closeViewbutton.SetActive(false);
      });

      _acceptToggle.onValueChanged.AddListener((isOn) =>
      {
        AudioManagerScript.Instance.Play(isOn ? SoundIDEnum.AcceptCondUI : SoundIDEnum.RejectCondUI);
        // The toggle's animator is driven here: on fires the highlighted trigger, off the normal
        // trigger.
        string triggerName = isOn ? _acceptToggle.animationTriggers.highlightedTrigger : _acceptToggle.animationTriggers.normalTrigger;
        _acceptToggle.animator.SetTrigger(triggerName);
        _iAcceptButton.interactable = isOn;
      });

      // The close button starts hidden, and its own click hides it again.
      _closeViewbutton.SetActive(false);

    }

    protected override void _OnPreShow(WelsaRix.ControllerView contrViewToShow)
    {
      FPSManager.Instance.SetFPSForCurrentView(_FPSValue);
    }

    protected override WelsaRix.ControllerView.PopupCustomBack _GetCustomBackgroundType()
    {
      return WelsaRix.ControllerView.PopupCustomBack.Generic;
    }

    protected override void _OnReFocus(ControllerView popupHide)
    {
      // Reapplies the low frame rate when this popup regains focus, for example after the web view
      // popup closes.
      FPSManager.Instance.SetFPSForCurrentView(_FPSValue);
    }

    private void _OpenLink(string urlLink)
    {

      Debug.Log("Privacy Policy ur link " + urlLink);
      GenericWebViewPopUp generic = UIManager.Instance.GetController<GenericWebViewPopUp>(ControllerViewID.GenericWebView);
      generic.SetupUrl(urlLink);
      UIManager.Instance.ShowView(ControllerViewID.GenericWebView);
    }

  }


}
