/*
 * Popup with two GDPR toggles: personalized discounts and data processing. Each toggle change
 * plays a check or uncheck sound and is copied into a working GDPRSettings object. Accept sends
 * that object through the static ManageSendingGdprSettings; on success it marks settings as sent
 * and hides. The static sender is also used by GDPRPopup. It stores the settings in AppCoreDatas
 * and shows the loading view. After the loading view hides, it runs the success callback or shows
 * a one-button localized error popup.
 */
using System;
using Localization;
using UnityEngine;
using UnityEngine.UI;
using WelsaRix;


public class PrivacySettingsPopup : ControllerView
{
    [Header("Buttons")]
    [SerializeField]
    Button _closeButton;
    [SerializeField]
    Button _acceptButton;

    [Header("Toggle")]
    [SerializeField]
    Toggle _personalizedDiscount;
    [SerializeField]
    Toggle _personalData;


    /// <summary>
    /// Set only after a successful send from this popup, and never cleared here. GDPRPopup reads it
    /// through SentSettingOnce to avoid overwriting the player's choices with defaults.
    /// </summary>
    bool _sentSettingOnce;
    /// <summary>
    /// The working copy that the toggles edit and accept sends; the same instance is sent every
    /// time.
    /// </summary>
    WelsaRix.GDPRSettings _gdprEditedSettings = new GDPRSettings();

    #region Attribute
    public bool SentSettingOnce { get { return _sentSettingOnce; } }
    #endregion

    #region Unity

    protected override void _OnInitialize()
    {
        _id = WelsaRix.ControllerViewID.PrivacySettingsPopup;
        _type = WelsaRix.ControllerView.ViewType.Popup;

        _personalizedDiscount.onValueChanged.AddListener((bool value) =>
        {
            _PlayCheckboxSound(value);
            _gdprEditedSettings.persoDiscount = value;
        });

        _personalData.onValueChanged.AddListener((bool value) =>
        {
            _PlayCheckboxSound(value);
            _gdprEditedSettings.processData = value;
        });

        UIManager uim = UIManager.Instance;
        _closeButton.onClick.AddListener(() =>
        {
            // Closing does not undo toggle edits, so they stay in the working copy for the next
            // accept.
            uim.HideView(this);
        });

        _acceptButton.onClick.AddListener(() =>
        {
            ManageSendingGdprSettings(_gdprEditedSettings, () =>
            {
                // Only reached on success, so a failed send leaves the flag false.
                _sentSettingOnce = true;
                UIManager.Instance.HideView(this);
            });
        });
    }
    #endregion

    #region "Set & Check gdpr settings values"
    public void SetCheckBoxes(GDPRSettings settings)
    {
        // Setting isOn raises onValueChanged only when the value changes, which also updates the
        // working copy and plays a sound. The explicit assignments cover a toggle that already
        // held the value.
        _personalizedDiscount.isOn = settings.persoDiscount;
        _gdprEditedSettings.persoDiscount = settings.persoDiscount;

        _personalData.isOn = settings.processData;
        _gdprEditedSettings.processData = settings.processData;
    }

    protected override bool _OnBack(bool fromKey)
    {
        return false;
    }
    #endregion

    #region Attribute_Func
    public static void ManageSendingGdprSettings(GDPRSettings gdprSettings, UnityEngine.Events.UnityAction onSuccess)
    {
        UIManager uim = UIManager.Instance;
        uim.ShowView(ControllerViewID.LoadingView);
        // Stored before the request, so AppCoreDatas holds these settings even when the server
        // call fails.
        AppCoreDatas.Instance.gdprSettings = gdprSettings;

        WSManager.Instance.SendGDPRSettings(gdprSettings).Then(() =>
        {
            uim.HideView(ControllerViewID.LoadingView, null, () =>
            {
                // The callback runs only after the loading view has finished hiding.
                onSuccess.Invoke();
            });

        }).Fail(() =>
        {
            uim.HideView(ControllerViewID.LoadingView, null, () =>
            {
                // Same localized error text as the COPPA popup; the error popup only closes
                // itself, and the caller's success callback never runs.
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

    private void _PlayCheckboxSound(bool soundOn)
    {
        AudioManagerScript.Instance.Play((soundOn) ? SoundIDEnum.Check : SoundIDEnum.Uncheck, 1f);
    }
    #endregion
}
