/*
 * GDPR consent popup with two buttons. The second button opens the privacy settings view for
 * detailed choices. Accepting either closes at once, if the privacy settings popup already sent
 * settings, or first sends defaults with both consents on and closes after the server accepts.
 * Closing hides the popup, then records GDPR as the rule, calls ManageGdpr and resolves the
 * deferred from SetPromise.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using uPromise;
using WelsaRix;
using Localization;

public class GDPRPopup : ProtectRulePopup
{
    [Header("Buttons")]
    [SerializeField]
    Button _iAcceptButton;
    [SerializeField]
    Button _iWantToKnowMoreAboutPlayer;

    #region Unity

    protected override void _OnInitialize()
    {
        _id = ControllerViewID.GDPRPopup;
        _type = ViewType.Popup;

        _iAcceptButton.onClick.AddListener(() =>
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1f);
            _ManageAcceptButton();
        });

        _iWantToKnowMoreAboutPlayer.onClick.AddListener(() =>
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1f);
            UIManager.Instance.ShowGDPRPrivacySettings();
        });
             
    }

    protected override PopupCustomBack _GetCustomBackgroundType()
    {
        return PopupCustomBack.Generic;
    }
    #endregion

    #region Attribute_Func

    private void _ManageAcceptButton()
    {
        // Runs the rule change and the resolve in the hide callback, so they happen only after the
        // popup is gone.
        Action close = () =>
        {
            //Hide view and ok process
            UIManager.Instance.HideView(this, null, () =>
            {
                AppCoreDatas.Instance.DataProtectionRule = AppCoreDatas.DataProtectionRules.GDPR;

                AppCoreDatas.Instance.ManageGdpr();
                _defered.Resolve();
            });
        };

        //We send the gdpr info to the server
        PrivacySettingsPopup privacySettingsPopup = UIManager.Instance.GetController<PrivacySettingsPopup>(ControllerViewID.PrivacySettingsPopup);

        // When the player already sent choices from the privacy settings popup, they are kept
        // rather than replaced by defaults.
        if (privacySettingsPopup.SentSettingOnce)
        {
            close();
        }
        else
        {
            GDPRSettings newSettings = new GDPRSettings
            {
                persoDiscount = true,
                processData = true
            };

            // If the send fails, the error popup shows and close never runs, so this popup stays
            // open for another try.
            AppCoreDatas.Instance.gdprSettings = newSettings;

            PrivacySettingsPopup.ManageSendingGdprSettings(newSettings, () =>
            {
                close();
            });
        }
    }

    #endregion
}
