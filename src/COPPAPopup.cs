/*
 * Shows an age slider and sends the chosen age to the server. The accept button stays disabled
 * until the slider is above zero. Accepting plays a click sound, shows the loading view and calls
 * SendCOPPAAge. On success, the loading view is hidden, then COPPA is recorded as the rule and the
 * age is stored, ManageCoppa runs, the deferred from SetPromise is resolved and the popup hides.
 * On failure, a one-button localized error popup appears and this popup stays open. SetPromise
 * must have been called before a send succeeds.
 */
using UnityEngine;
using UnityEngine.UI;
using WelsaRix;
using uPromise;
using Localization;

public class COPPAPopup : ProtectRulePopup
{
    [Header("Slider age handling")]
    [SerializeField]
    Slider _ageSlider;
    [SerializeField]
    Text _ageValue;
    [SerializeField]
    RectTransform _handleRect;
    [SerializeField]
    Animator _arrowCont;

    [Header("Button")]
    [SerializeField]
    Button _IAcceptBtn;


    #region Unity

    protected override void _OnInitialize()
    {
        _id = ControllerViewID.COPPAPopup;
        _type = ViewType.Popup;

        _IAcceptBtn.interactable = false;
        _ageSlider.handleRect = _handleRect;
        // A local captured by both listeners: the slider listener writes it and the accept click
        // reads it. It starts at 0, matching the disabled button.
        int _age= 0;

        _ageSlider.onValueChanged.AddListener((float age) =>
        {
            _ageValue.text = age.ToString();
            
            // The cast truncates toward zero, so a slider value of 12.6 would be stored as 12
            // while the label shows 12.6.
            _age = (int)age;

            // At 0 the button is disabled and the arrow hint is shown; any positive value reverses
            // both.
            bool ok = age > 0;
            _IAcceptBtn.interactable = (ok);
            _arrowCont.gameObject.SetActive(!ok);
        });

        _IAcceptBtn.onClick.AddListener(() =>
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1f);
            _ManageSendingCoppaAge(_age);
        });
   }

    protected override PopupCustomBack _GetCustomBackgroundType()
    {
        return PopupCustomBack.Generic;
    }

    private void _ManageSendingCoppaAge(int age)
    {
        UIManager uim = UIManager.Instance;
        uim.ShowView(ControllerViewID.LoadingView);
        WSManager.Instance.SendCOPPAAge(age).Then(() =>
        {
            // The rule, age and deferred are only touched once the loading view has finished
            // hiding.
            uim.HideView(ControllerViewID.LoadingView, null, () =>
            {
                AppCoreDatas.Instance.DataProtectionRule = AppCoreDatas.DataProtectionRules.COPPA;

                AppCoreDatas.Instance.PlayerAge = age;

                AppCoreDatas.Instance.ManageCoppa();

                // Runs after the rule and age are stored, so whoever waits on the deferred already
                // sees them.
                _defered.Resolve();

                uim.HideView(this);
            });

        }).Fail(() =>
        {
            // Nothing is stored on failure, and the accept button stays enabled for another try.
            uim.HideView(ControllerViewID.LoadingView, null, () =>
            {
                string text = LocalizationManager.Instance.GetLocalizedString(3432);

                MetaPopup meta = uim.GetController<MetaPopup>(ControllerViewID.MetaPopup);
                meta.SetOneButtonPopup(text, () =>
                {
                    uim.HideView(meta);
                });

                uim.ShowView(meta);
            });
        });
    }

    #endregion
}
