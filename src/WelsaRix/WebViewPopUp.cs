/*
 * Builds a settings-style popup each time it is shown. It fills the ID and version labels, may add
 * a sign-in toggle row, then instantiates one link button per entry in
 * AppCoreDatas.Instance.webViewLinks, plus a privacy settings button under GDPR. Every
 * instantiated row is recorded in _objectList so _OnPreHide can destroy it, and the next show
 * starts from an empty parent. Link buttons go through _OpenLink, which checks connectivity before
 * handing the URL to the generic web view popup. The sign-in row flips the current sign-in state,
 * shows a loading view and closes the popup once the callback reports a connection.
 */
using Localization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    public class WebViewPopUp : ControllerView
    {
        #region Variables

        /// <summary>
        /// Close webViewPopup
        /// </summary>
        [Header("WebView UI")]
        [SerializeField] private Button _closeWebViewPopUp = null;

        /// <summary>
        /// WebViewPopup button template
        /// </summary>

        [Header("Button")]
        [SerializeField] private Button _webViewButtonObj = null;

        /// <summary>
        /// Link button prefab parent
        /// </summary>
        [SerializeField] private GameObject _webViewButtonParent = null;


        // Version Field
        [Header("DCID info")]
        [SerializeField] private Text _DCID = null;
        [SerializeField] private Text _version = null;
        [SerializeField] private Text _trackingID = null;

        /// <summary>
        /// UI prefab which disable and enable Google Play
        /// </summary>
        [Header("Toggle prefab")]
        [SerializeField] private Button _togglePrefabObj;

        /// <summary>
        /// Toggle button of Google fit/HealthKit
        /// </summary>
        private Toggle _healthKitToggle;

        /// <summary>
        /// Animator to change the toggle button placeholder
        /// </summary>
        private Animator _healthKitToggleAnimator;

        /// <summary>
        /// Toggle button to enable/disable Google Play
        /// </summary>
        private Toggle _googlePlayToggle;

        /// <summary>
        /// Animator to change the toggle button placeholder
        /// </summary>
        private Animator _googlePlayToggleAnimator;

        private Text _gpgText;
        /// <summary>
        /// List of gameobjects to destroy
        /// </summary>
        private List<Object> _objectList = new List<Object>();

        /// <summary>
        /// Restore Shop from Apple purchase History
        /// </summary>
        [Header("Restore purchase iOS")]
        [SerializeField] private Button _restorePurchaseButton;

        /// <summary>
        /// Used to activate in debug mode the loc debug
        /// </summary>
        [Header("Used to activate in debug mode the loc debug")]
        [SerializeField] Toggle _toggleActivateDebug = null;

        [SerializeField] private Canvas _mainCanvas = null;
        private int _topGradient = 0;
        private int _leftGradient = 0;

        private bool _isHealthKitactivated;


        #endregion

        #region Overrides

        /// <summary>
        /// The close listener is registered here and not in _OnPreShow, so it is not re-added on
        /// every show. The debug toggle's object is deactivated here, while its listener is still
        /// wired and unwired per show.
        /// </summary>
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.WebViewPopup;
            _type = ViewType.Popup;
            _closeWebViewPopUp.onClick.AddListener(() => _CloseWebPopup());
            _toggleActivateDebug.gameObject.SetActive(false);
        }


        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            _DCID.text = "DCID : " + AppCoreDatas.Instance.PlayerID;
            _version.text = "v" + Application.version;
            _trackingID.text = "USID : " + DNAManager.Instance.ProfileId;

            _restorePurchaseButton.gameObject.SetActive(false);

            // The debug listener is added on each show and removed in _OnPreHide, so one listener
            // exists per visible session. Setting isOn after adding it can invoke that listener,
            // which only writes the same value back.
            if (Application.isPlaying)
            {
                _toggleActivateDebug.onValueChanged.AddListener(delegate (bool checkmark) {
                    LocalizationManager.Instance.isDebugMode = checkmark;
                });
                _toggleActivateDebug.isOn = LocalizationManager.Instance.isDebugMode;
            }

            // The sign-in row is built only when IsPlayerBelow13COPPA is false. Otherwise
            // _googlePlayToggle and its animator are not assigned on this show.
            if (AppCoreDatas.Instance.IsPlayerBelow13COPPA == false)
            {
                // Add Google Play ToggleButton.
                Button gPgButton = Instantiate(_togglePrefabObj);
                BasicFunc.SetParent(gPgButton.gameObject, _webViewButtonParent);
                // The toggle is looked up by the child name TogggleButton, and that child must
                // carry both a Toggle and an Animator for the next two lines.
                GameObject toggleObj = GameObjectExtensions.FindGameObject(gPgButton.gameObject, "TogggleButton");

                _googlePlayToggle = toggleObj.GetComponent<Toggle>();
                _googlePlayToggleAnimator = toggleObj.GetComponent<Animator>();
                // Both the Toggle and the animator's isOn parameter start from the current sign-in
                // state, so the row reflects it before any click.
                bool connected = FirstPartyManager.Instance.HasSignIn;
                _googlePlayToggle.isOn = connected;
                _googlePlayToggleAnimator.SetBool("isOn", connected);
                // Tracked so _OnPreHide destroys it. Without this, each show would add another row
                // under the parent.
                _objectList.Add(gPgButton.gameObject);
                LocalizedText gpgText = gPgButton.GetComponentInChildren<LocalizedText>();
                gpgText.SetLocId(LocType.G_txt_Choose_GPG_Options);
                // The click reads the live sign-in state, not the Toggle, so the requested value
                // is always its inverse. For example, signed in (true) requests false and plays no
                // sound; only turning on plays Snap.
                gPgButton.onClick.AddListener(() => {
                    bool newValue = !FirstPartyManager.Instance.HasSignIn;
                    if (newValue)
                    {
                        AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1f);
                    }

                    _OnGooglePlayValueChanged(newValue);
                });
            }

            _LoadLinkButtons(AppCoreDatas.Instance.webViewLinks);
        }

        /// <summary>
        /// Destroys every row created in _OnPreShow and clears the list, so the next show rebuilds
        /// from empty. The listeners on the debug toggle and the restore button are cleared as
        /// well.
        /// </summary>
        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            for (int i = 0; i < _objectList.Count; i++)
            {
                Destroy(_objectList[i]);
            }
            _objectList.Clear();
            _toggleActivateDebug.onValueChanged.RemoveAllListeners();
            _restorePurchaseButton.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Closes through the same path as the close button and returns true.
        /// </summary>
        protected override bool _OnBack(bool fromKey)
        {
            _CloseWebPopup();
            return true;
        }


        protected override bool _CustomShowSound()
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall, 1f);
            return true;
        }

        protected override bool _CustomHideSound()
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall, 1f);
            return true;
        }
        #endregion

        #region Private Function
        /// <summary>
        /// Close the popup
        /// </summary>
        private void _CloseWebPopup()
        {
            //open sound
            AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1f);
            // Shared by the close button, the back action and a successful sign-in callback.
            UIManager.Instance.HideView(this);
        }

        /// <summary>
        /// Open the link in the generic web view
        /// </summary>
        /// <param name="urlLink"></param>
        private void _OpenLink(string urlLink)
        {
            // When offline, the URL is dropped and the shared error/try-again prompt appears.
            // Otherwise the generic web view controller is configured first, so SetupUrl runs
            // before ShowView displays it.
            if (ConnectionManager.GetInternetConnectionType() == ConnectionManager.InternetCnnectionType.NotConnected)
            {
                MasterNetManager.PromptErrorPopupAndTryAgain();
            }
            else
            {
                var webViewPopup = UIManager.Instance.GetController<GenericWebViewPopUp>(ControllerViewID.GenericWebView);
                webViewPopup.SetupUrl(urlLink);
                UIManager.Instance.ShowView(ControllerViewID.GenericWebView);
            }
        }

        /// <summary>
        /// Each entry yields one button named urlName + "_Button" and labelled with urlName. For
        /// example, an entry named Terms gives an object named Terms_Button.
        /// </summary>
        private void _LoadLinkButtons(List<WebViewType> listWebView)
        {
            for (int i = 0; i < listWebView.Count; ++i)
            {
                Button webViewButton = Instantiate(_webViewButtonObj);
                BasicFunc.SetParent(webViewButton.gameObject, _webViewButtonParent);
                var webViewData = listWebView[i];
                webViewButton.name = webViewData.urlName + "_Button";
                Text urlText = webViewButton.GetComponentInChildren<Text>();
                urlText.text = webViewData.urlName;
                // Each closure captures this per-iteration local, so every button opens its own
                // entry's link and not the last one's.
                string urlLink = webViewData.urlLink;
                webViewButton.onClick.AddListener(() =>
                {
                    //open sound
                    AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1f);
                    _OpenLink(urlLink);
                });
                _objectList.Add(webViewButton.gameObject);
            }

            //If GDPR
            if (AppCoreDatas.Instance.DataProtectionRule == AppCoreDatas.DataProtectionRules.GDPR)
            {
                //Add a Privacy settings button
                Button webViewButton = Instantiate(_webViewButtonObj);
                BasicFunc.SetParent(webViewButton.gameObject, _webViewButtonParent);

                webViewButton.name = "PrivacySettings_Button";
                Text urlText = webViewButton.GetComponentInChildren<Text>();
                // This label comes from localization and not from the list data.
                urlText.text = LocalizationManager.Instance.GetLocalizedString(LocType.G3_btn_Privacy_Settings);

                webViewButton.onClick.AddListener(() =>
                {
                    //open sound
                    AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1f);

                    UIManager.Instance.ShowGDPRPrivacySettings();
                });
                _objectList.Add(webViewButton.gameObject);
            }

            // Moves the restore button, hidden in _OnPreShow, to the end of its parent's children
            // after all rows are added.
            _restorePurchaseButton.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Animates to the requested state at once and stores IsGPGAllowed, then shows the loading
        /// view until OnGPGToggle calls back. The callback resets the animator to the actual
        /// result, so a failed sign-in snaps back to off. A success hides the loading view and
        /// closes this popup.
        /// </summary>
        void _OnGooglePlayValueChanged(bool isOn)
        {
            OnSetToggleAnimation(isOn);
            AppCoreDatas.Instance.IsGPGAllowed = isOn;
            UIManager.Instance.ShowView(ControllerViewID.LoadingView);
            FirstPartyManager.Instance.OnGPGToggle(isOn, true, (bool connected) => {
                UIManager.Instance.HideView(ControllerViewID.LoadingView);
                _googlePlayToggleAnimator.SetBool("isOn", connected);
                if (connected == true)
                {
                    _CloseWebPopup();
                }
            });
        }

        /// <summary>
        /// Expects _googlePlayToggleAnimator to have been assigned by the sign-in row in
        /// _OnPreShow.
        /// </summary>
        public void OnSetToggleAnimation(bool isOn)
        {
            Debug.Log("WebViewPopUp: Google available" + isOn);
            _googlePlayToggleAnimator.SetBool("isOn", isOn);
        }
        #endregion Private Function
    }
}
