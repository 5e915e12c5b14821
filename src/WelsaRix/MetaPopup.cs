/*
 * A reusable popup view that one of the Set* methods configures before it is shown. Each Set* call
 * goes through _ResetPopup, which hides the pooled buttons, drops their listeners, clears texts
 * and the countdown, and restores the bottom container. It then records a MetaPopupType and sets
 * the body and title. The image area is shown only if a texture was assigned beforehand, and the
 * pooled buttons are filled from GenericButton templates built by UIManager. SetNoButtonPopup,
 * SetOneButtonPopup and SetErrorPopup also pick an Animator skin trigger. A countdown popup starts
 * its timer in _OnIdle, and hiding clears the texture and resets the popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace WelsaRix
{
    public class MetaPopup : ControllerView
    {
        /// <summary>
        /// Only Countdown changes behaviour in the shown code, by letting _OnIdle start the timer.
        /// </summary>
        public enum MetaPopupType
        {
            NONE,
            Error,
            Countdown,
            TwoButtons,
            OneButon,
        }

        public enum MetaPopUpSkin
        {
            NONE,
            Error,
            Reward,
            RewardCoverflowUnlocked
        }

        /// <summary>
        /// Set by each Set* method after _ResetPopup has set it back to NONE.
        /// </summary>
        private MetaPopupType _metaPopupType;

        [Header("The header text")]
        [SerializeField]
        private Localization.LocalizedText _headerText;
        [Header("The main text")]
        [SerializeField]
        private Localization.LocalizedText _bodyText;
        [SerializeField]
        private Transform _containerButton;
        [Header("Container Img")]
        [SerializeField]
        private RawImage _bodyImg;
        [Header("Quit button")]
        [SerializeField]
        private Button _quitButton;
        [Header("Background clicked")]
        [SerializeField]
        private Button _backgroundClick;
        [Header("Specific case, coverflow unlocked")]
        [SerializeField]
        private GameObject _coverflowUnlockedAlone;
        /// <summary>
        /// Pool of three buttons built once in _OnInitialize. _AddButton fills slot i from template
        /// i, so the pool size caps the number of buttons.
        /// </summary>
        [Header("Prefab of the button that'll we'll be instantiate")]
        private List<Button> _buttonList = new List<Button>();
        private Animator _animator;
        [SerializeField]
        private GameObject _bottomContainer;
        /// <summary>
        /// Checked by the background button's listener at click time; every _ResetPopup sets it
        /// back to false.
        /// </summary>
        private bool _closeTouchedScreen;
        /// <summary>
        /// Only SetCountdownPopup assigns it, and _ResetPopup sets it to null, which also ends a
        /// running count.
        /// </summary>
        private CoutdownTimer _coutdownTimerObj;

        /// <summary>
        /// Write-only. Because every Set* call clears the flag, it has to be set after configuring
        /// the popup to let a background tap hide it.
        /// </summary>
        public bool CloseTouchedScreen
        {
            set
            {
                _closeTouchedScreen = value;
            }
        }

        /// <summary>
        /// Call after the Set* method, since _ResetPopup hides the quit button.
        /// </summary>
        public void ShowQuitButton(bool showQuit)
        {
            _quitButton.gameObject.SetActive(showQuit);
        }

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.MetaPopup;
            _type = ControllerView.ViewType.Popup;

            // this is a template so we destroy the default one and we'll instantiate the ones that we'll need
            for (int index = _containerButton.childCount - 1; index >= 0; index--)
            {
                // DestroyImmediate detaches the child at once, so counting down from the last
                // index keeps the remaining indices valid.
                DestroyImmediate(_containerButton.GetChild(index).gameObject);
            }

            // there are at most 3 btn at the moment so 3 instantiate is ok
            for (int index = 0; index < 3; ++index)
            {
                // Each clone of UIManager's genericButton goes under the container, and its
                // position in _buttonList is the slot _AddButton fills.
                Button buttonInstantiate = Instantiate<Button>(UIManager.Instance.genericButton);
                buttonInstantiate.gameObject.SetParent(_containerButton.gameObject);
                _buttonList.Add(buttonInstantiate);
            }

            // The flag is read when the tap happens, not when the listener is added, so later
            // changes to it apply.
            _backgroundClick.onClick.AddListener(() =>
            {
                if (_closeTouchedScreen)
                {
                    _TouchedBackground();
                }
            });

            // Hides directly, so no button callback runs.
            _quitButton.onClick.AddListener(() =>
            {
                UIManager.Instance.HideView(this);
            });

            _animator = GetComponent<Animator>();

            //Most Meta popup has a bottom container element. If this wasn't the case, we can change the code to grab a specific parent child on the animator
            if (_bottomContainer == null)
            {
                _bottomContainer = gameObject.FindGameObject("Shadow").FindGameObject("Plate").FindGameObject("Bottom");
            }
        }

        /// <summary>
        /// Must be assigned before the Set* call, because _HandleBodyImg reads the texture then;
        /// _OnPreHide clears it again.
        /// </summary>
        public Texture SetTextureImage
        {
            set
            {
                _bodyImg.texture = value;
            }
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall);
            AudioManagerScript.Instance.Play(SoundIDEnum.Vibrate);
        }

        /// <summary>
        /// Starts the countdown only for a Countdown popup that was given a timer. The count runs
        /// as its own coroutine, so this method ends at once.
        /// </summary>
        protected override IEnumerator _OnIdle()
        {
            if (_coutdownTimerObj != null && _metaPopupType == MetaPopupType.Countdown)
            {
                StartCoroutine(_LaunchCountdown());
            }
            yield break;
        }

        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            // Clearing the texture makes the next popup's image area hidden unless a new texture
            // is assigned first.
            _bodyImg.texture = null;
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall);
            _ResetPopup();
        }

        /// <summary>
        /// Picks the Animator trigger for the skin: Reward, Error or None. RewardCoverflowUnlocked
        /// also shows _coverflowUnlockedAlone before firing Reward. Each trigger waits, through
        /// UIManager.WaitUntil, until the Animator reports isInitialized.
        /// </summary>
        private void _SetSkin(MetaPopUpSkin skin = MetaPopUpSkin.NONE)
        {
            // Without an Animator no trigger fires, and the coverflow-unlocked object stays
            // hidden.
            if (_animator == null)
            {
                return;
            }

            switch (skin)
            {
                case MetaPopUpSkin.Reward:
                    UIManager.Instance.WaitUntil(() =>
                    {
                        return _animator.isInitialized;
                    }, () =>
                    {
                        _animator.SetTrigger("Reward");
                    });
                    break;
                case MetaPopUpSkin.RewardCoverflowUnlocked:
                    UIManager.Instance.WaitUntil(() =>
                    {
                        return _animator.isInitialized;
                    }, () =>
                    {
                        _coverflowUnlockedAlone.SetActive(true);
                        _animator.SetTrigger("Reward");
                    });
                    break;
                case MetaPopUpSkin.Error:
                    UIManager.Instance.WaitUntil(() =>
                    {
                        return _animator.isInitialized;
                    }, () =>
                    {
                        _animator.SetTrigger("Error");
                    });
                    break;
                case MetaPopUpSkin.NONE:
                default:
                    UIManager.Instance.WaitUntil(() =>
                    {
                        return _animator.isInitialized;
                    }, () =>
                    {
                        _animator.SetTrigger("None");
                    });
                    break;
            }
        }

        /// <summary>
        /// Expects an Animator on the button's first child. It passes the enum name as the
        /// animation key, so ButtonPopupType.Yes gives "Yes".
        /// </summary>
        private void _HandleButtonState(GenericButton.ButtonPopupType metaButtonType, Button buttonToSwap)
        {
            Animator animButton = buttonToSwap.transform.GetChild(0).GetComponent<Animator>();
            if (animButton == null)
            {
                Debug.LogError("No animator on :" + buttonToSwap.name);
                return;
            }
            UIManager.Instance.PlayButtonAnimation(metaButtonType.ToString(), animButton);
        }

        private void _CallbackLimitTimer()
        {
            UIManager.Instance.HideView(this);
        }

        private void _TouchedBackground()
        {
            UIManager.Instance.HideView(this);
        }

        /// <summary>
        /// Shows only text, with no buttons. The bottom container stays hidden until the next
        /// _ResetPopup shows it again.
        /// </summary>
        public void SetNoButtonPopup(string message, string titleText = "", MetaPopUpSkin skin = MetaPopUpSkin.NONE)
        {
            _ResetPopup();

            _metaPopupType = MetaPopupType.NONE;

            _bottomContainer.SetActive(false);

            _SetMessage(message, titleText);

            _HandleBodyImg();

            _SetSkin(skin);
        }

        /// <summary>
        /// A null callback becomes _HideViewError, so Ok hides the popup, and an empty buttonText
        /// falls back to loc id 2657.
        /// </summary>
        public void SetOneButtonPopup(string message, UnityAction callbackOk = null, string titleText = "", MetaPopUpSkin skin = MetaPopUpSkin.NONE, string buttonText = "", 
            GenericButton.ButtonPopupType buttonPopupType = GenericButton.ButtonPopupType.Ok)
        {
            _ResetPopup();

            _metaPopupType = MetaPopupType.OneButon;

            if (callbackOk == null)
            {
                callbackOk = _HideViewError;
            }

            UIManager uiManager = UIManager.Instance;
            Localization.LocalizationManager locManager = Localization.LocalizationManager.Instance;

            List<GenericButton> listButtonTemplate = new List<GenericButton>();
            if (string.IsNullOrEmpty(buttonText))
            {
                buttonText = locManager.GetLocalizedString(2657);
            }
            listButtonTemplate.Add(uiManager.CreateTemplateButton(callbackOk, buttonText, buttonPopupType));

            _SetMessage(message, titleText);

            _HandleBodyImg();

            _AddButton(listButtonTemplate);

            _SetSkin(skin);
        }

        /// <summary>
        /// Uses buttonName as the label as given, with no localized fallback, and sets no skin
        /// trigger.
        /// </summary>
        public void SetNetworkErrorPopup(string message, UnityAction callbackOk = null, string titleText = "", string buttonName = "")
        {
            _ResetPopup();

            _metaPopupType = MetaPopupType.Error;

            if (callbackOk == null)
            {
                callbackOk = _HideViewError;
            }

            UIManager uiManager = UIManager.Instance;

            List<GenericButton> listButtonTemplate = new List<GenericButton>();
            listButtonTemplate.Add(uiManager.CreateTemplateButton(callbackOk, buttonName, GenericButton.ButtonPopupType.Ok));

            _SetMessage(message, titleText);

            _HandleBodyImg();

            _AddButton(listButtonTemplate);
        }

        /// <summary>
        /// The button label is always loc id 2657 and the skin is always Error; a null callback
        /// makes Ok hide the popup.
        /// </summary>
        public void SetErrorPopup(string message, UnityAction callbackOk = null, string titleText = "")
        {
            _ResetPopup();

            _metaPopupType = MetaPopupType.Error;

            if (callbackOk == null)
            {
                callbackOk = _HideViewError;
            }

            UIManager uiManager = UIManager.Instance;
            Localization.LocalizationManager locManager = Localization.LocalizationManager.Instance;

            List<GenericButton> listButtonTemplate = new List<GenericButton>();
            listButtonTemplate.Add(uiManager.CreateTemplateButton(callbackOk, locManager.GetLocalizedString(2657), GenericButton.ButtonPopupType.Ok));

            _SetMessage(message, titleText);

            _HandleBodyImg();

            _AddButton(listButtonTemplate);

            _SetSkin(MetaPopUpSkin.Error);
        }

        /// <summary>
        /// Default Ok action: plays the snap-back sound, then hides this popup.
        /// </summary>
        private void _HideViewError()
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.SnapBack);
            UIManager.Instance.HideView(this);
        }

        /// <summary>
        /// Builds No and Yes templates labelled with loc ids 2688 and 2689 and hands them to
        /// SetCountdownPopup, which does the reset. Both buttons are shown even when a callback is
        /// null; such a button simply gets no click action.
        /// </summary>
        public void SetCoutdownPopup(string message, UnityAction callbackNo = null, UnityAction callbackYes = null,
                                     string titleText = "", CoutdownTimer coutdownTimObjs = null)
        {

            UIManager uiManager = UIManager.Instance;
            Localization.LocalizationManager locManager = Localization.LocalizationManager.Instance;

            GenericButton buttonTemplateNo = uiManager.CreateTemplateButton(callbackNo, locManager.GetLocalizedString(2688), GenericButton.ButtonPopupType.No);
            GenericButton buttonTemplateYes = uiManager.CreateTemplateButton(callbackYes, locManager.GetLocalizedString(2689), GenericButton.ButtonPopupType.Yes);

            SetCountdownPopup(message, buttonTemplateNo, buttonTemplateYes, titleText, coutdownTimObjs);
        }

        /// <summary>
        /// Null templates are skipped, and the rest fill slots in No-then-Yes order. The timer is
        /// only stored here, and the count starts in _OnIdle once the popup is idle.
        /// </summary>
        public void SetCountdownPopup(string message, GenericButton buttonTemplateNo = null, GenericButton buttonTemplateYes = null,
                                     string titleText = "", CoutdownTimer coutdownTimObjs = null)
        {
            _ResetPopup();

            _metaPopupType = MetaPopupType.Countdown;

            List<GenericButton> listButtonTemplate = new List<GenericButton>();
            if (buttonTemplateNo != null)
            {
                listButtonTemplate.Add(buttonTemplateNo);
            }
            if (buttonTemplateYes != null)
            {
                listButtonTemplate.Add(buttonTemplateYes);
            }

            _SetMessage(message, titleText);
            _coutdownTimerObj = coutdownTimObjs;

            _HandleBodyImg();

            _AddButton(listButtonTemplate);
        }

        /// <summary>
        /// Every frame while the popup is showed, the header shows textToUpdate formatted with the
        /// remaining whole seconds, and deltaTime is subtracted. When time runs out, the finish
        /// callback runs, or the popup hides if there is none.
        /// </summary>
        IEnumerator _LaunchCountdown()
        {
            // A Set* call or a hide meanwhile clears the timer (_ResetPopup), which ends the count.
            while (IsShowed && _coutdownTimerObj != null)
            {
                if (_coutdownTimerObj.timeDuration > 0)
                {
                    // Rounds up, so 2.3 s shows 3 and 0.2 s still shows 1; the header never shows
                    // 0.
                    int timeDurationInt = Mathf.CeilToInt(_coutdownTimerObj.timeDuration);
                    _headerText.SetText(string.Format(_coutdownTimerObj.textToUpdate, timeDurationInt));
                    // Decrements the caller's timer object in place, so reusing the same instance
                    // starts from what is left.
                    _coutdownTimerObj.timeDuration -= Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    // When a finish callback is given, the popup is not hidden here; the callback
                    // must hide it if needed.
                    if (_coutdownTimerObj.callbackTimeFinished != null)
                    {
                        _coutdownTimerObj.callbackTimeFinished();
                    }
                    else
                    {
                        UIManager.Instance.HideView(this);
                    }
                    break;
                }
            }

        }

        /// <summary>
        /// A popup with 2 buttons into it
        /// </summary>
        /// <param name="message">The message contain into the popup</param>
        /// <param name="callbackNo">Callback of the No button on the left side</param>
        /// <param name="callbackYes">Callback of the Yes button on the right side</param>
        /// <param name="buttonsMsg">List of the 2 localization ids that'll represent each name for each Button</param>
        /// <param name="titleText">Name of the title display in the popup</param>
        public void SetTwoButtonsPopup(string message, UnityAction callbackNo = null, UnityAction callbackYes = null,
                                       List<int> buttonsMsg = null, string titleText = "")
        {
            // Labels come from buttonsMsg[0] for No and buttonsMsg[1] for Yes, falling back to
            // 2688 and 2689. For example, a list holding only 5 gives No loc id 5 and Yes loc id
            // 2689.
            _ResetPopup();

            _metaPopupType = MetaPopupType.TwoButtons;

            int msgButtonNo = -1;
            int msgButtonYes = -1;

            if (buttonsMsg == null)
            {
                // A null list becomes an empty one, so both Count checks fall back to the default
                // ids.
                buttonsMsg = new List<int>(2);
            }
            if (buttonsMsg.Count >= 1)
            {
                msgButtonNo = buttonsMsg[0];
            }
            else
            {
                msgButtonNo = 2688;
            }
            if (buttonsMsg.Count >= 2)
            {
                msgButtonYes = buttonsMsg[1];
            }
            else
            {
                msgButtonYes = 2689;
            }

            Localization.LocalizationManager locManager = Localization.LocalizationManager.Instance;

            List<GenericButton> listButtonTemplate = new List<GenericButton>();
            UIManager instanceUIManager = UIManager.Instance;
            listButtonTemplate.Add(instanceUIManager.CreateTemplateButton(callbackNo, locManager.GetLocalizedString(msgButtonNo, null), GenericButton.ButtonPopupType.No));
            listButtonTemplate.Add(instanceUIManager.CreateTemplateButton(callbackYes, locManager.GetLocalizedString(msgButtonYes, null), GenericButton.ButtonPopupType.Yes));

            _HandleBodyImg();

            _SetMessage(message, titleText);
            _AddButton(listButtonTemplate);
        }

        /// <summary>
        /// Puts the popup back to a neutral state before each Set* call. The body texture is left
        /// alone and is cleared only in _OnPreHide.
        /// </summary>
        private void _ResetPopup()
        {
            for (int index = 0; index < _buttonList.Count; index++)
            {
                Button currentButton = _buttonList[index];
                currentButton.gameObject.SetActive(false);
                // Clears the slot's onClick listeners before the slot is reused for another popup.
                currentButton.onClick.RemoveAllListeners();
            }

            _SetMessage(string.Empty, string.Empty);
            _metaPopupType = MetaPopupType.NONE;
            _coverflowUnlockedAlone.SetActive(false);
            _closeTouchedScreen = false;
            _coutdownTimerObj = null;
            _bottomContainer.SetActive(true);
            _quitButton.gameObject.SetActive(false);
        }

        private void _HandleBodyImg()
        {
            //If the image isn't used, we hide the area completly
            _bodyImg.transform.parent.gameObject.SetActive(_bodyImg.texture != null);
        }

        /// <summary>
        /// Unlike _SetMessage, this always shows the body, even for an empty message. It also
        /// resets the body to size 50 and centred text.
        /// </summary>
        public void SetMessage(string message)
        {
            if (!_bodyText.gameObject.activeSelf)
            {
                _bodyText.gameObject.SetActive(true);
            }
            _bodyText.SetText(message);
            // Overrides any earlier size, so a different size must be set after this call.
            SetBodyTextFont(50);
            SetBodyTextAlignment(TextAnchor.MiddleCenter, TextAlignment.Center);
        }

        public void SetBodyTextFont(int size)
        {
            _bodyText.setFontSize(size);
        }

        public void SetBodyTextAlignment(TextAnchor type, TextAlignment align)
        {
            _bodyText.SetBodyTextAlignment(type, align);
        }

        /// <summary>
        /// A null or empty message hides the body, and a null or empty title hides the header. The
        /// body font and alignment are reset either way.
        /// </summary>
        void _SetMessage(string message, string title = "")
        {
            _bodyText.gameObject.SetActive(!string.IsNullOrEmpty(message));
            _bodyText.SetText(message);
            SetBodyTextFont(50);
            SetBodyTextAlignment(TextAnchor.MiddleCenter, TextAlignment.Center);
            _headerText.gameObject.SetActive(!string.IsNullOrEmpty(title));
            _headerText.SetText(title);
        }

        void _SetMessage(int locID)
        {
            _bodyText.gameObject.SetActive(true);
            _bodyText.SetLocId(locID);
            SetBodyTextFont(50);
            SetBodyTextAlignment(TextAnchor.MiddleCenter, TextAlignment.Center);
        }

        /// <summary>
        /// Slot i takes template i, so at most three templates can be passed; any slots beyond the
        /// list stay hidden from _ResetPopup.
        /// </summary>
        void _AddButton(List<GenericButton> buttonTemplateList)
        {
            for (int index = 0; index < buttonTemplateList.Count; ++index)
            {
                // Getting the buttons set
                Button button = _buttonList[index];
                GenericButton buttonTemplate = buttonTemplateList[index];
                button.gameObject.SetActive(true);
                // The true argument lets this find the label even while it is inactive.
                button.GetComponentInChildren<Localization.LocalizedText>(true).SetText(buttonTemplate.textLocalized);
                UnityAction actionButton = buttonTemplate.callbackClicked;
                _HandleButtonState(buttonTemplate.buttonPopupType, button);
                // A template without a callback gives a visible button with no click action.
                if (actionButton != null)
                {
                    UIManager.Instance.AddDelayedButtonClickAction(button, actionButton, true);
                }
            }
        }

        void _HideAllButtons()
        {
            for (int index = 0; index < _buttonList.Count; index++)
            {
                _buttonList[index].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// textToUpdate needs a {0} placeholder for the seconds. timeDuration is in seconds and is
        /// counted down in place. callbackTimeFinished is optional; without it the popup hides when
        /// the time is up.
        /// </summary>
        public class CoutdownTimer
        {
            public string textToUpdate;
            public float timeDuration;
            public UnityAction callbackTimeFinished;
        }
    }
}
