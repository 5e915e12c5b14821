/*
 * Shows a web page full screen inside a UniWebView, and handles connection failures with an error
 * popup and a delayed retry. Awake claims the static instance and starts the first load, and Start
 * locks autorotation to landscape and wires the retry button. Each load checks network
 * reachability and builds the URL with a language parameter. It then replaces any previous web
 * view with a fresh copy of the prefab and waits for OnLoadComplete, which hides the loading and
 * tablet views and shows the popup on failure. When the app pauses or resumes, the page is told
 * through a JavaScript call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Localization;

namespace WelsaRix
{
#pragma warning disable 0649

    public class SecondScreen : MonoBehaviour
    {
        [SerializeField]
        private GameObject _loadingText;
        [SerializeField]
        private GameObject _TabletView;
        [SerializeField]
        private GameObject _errorPopup;

        [Header("The header text")]
        [SerializeField]
        private LocalizedText _headerText;
        [Header("The main text")]
        [SerializeField]
        private LocalizedText _bodyText;
        [Header("Retry button")]
        [SerializeField]
        private GameObject _retryButton;


        private static SecondScreen s_instance;

        [SerializeField]
        private GameObject webViewObj;
        UniWebView _webView;

        /// <summary>The setting that points the page address at another server (this machine's).</summary>
        public const string UrlSetting = "WELSARIX_SECOND_SCREEN_URL";

        /// <summary>
        /// Read once per instance; when the setting is absent, the built-in default is used.
        /// SetDebugURLAndLoadWebview can replace it at runtime.
        /// </summary>
        string _secondScreenURL = Environment.GetEnvironmentVariable(UrlSetting) ?? "http://release-web-versionNumber.dance-web.example/?minimalUI";

        public static SecondScreen Instance
        {
            get { return s_instance; }
        }

        private void Start()
        {
            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;
            Screen.autorotateToLandscapeLeft = true;
            Screen.autorotateToLandscapeRight = true;

            // Setting LandscapeLeft first turns the screen to landscape right away; switching to
            // AutoRotation afterwards lets it follow the device, limited to the two landscape
            // sides enabled above.
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            Screen.orientation = ScreenOrientation.AutoRotation;

            // Start runs after Awake, so the first load is already underway when the retry button
            // gets its listener.
            _retryButton.GetComponent<Button>().onClick.AddListener(() => { _Retry(); });

        }

        void Awake()
        {
            // Only the first instance to wake becomes Instance and starts a load; a later one
            // returns here and does neither.
            if (s_instance != null)
            {
                return;
            }
            s_instance = this;

            _errorPopup.gameObject.SetActive(false);

            _ShowWebview();
        }


        /// <summary>
        /// Takes effect at once: the new address is stored, so later retries reuse it, and a load
        /// starts if a network is reachable.
        /// </summary>
        public void SetDebugURLAndLoadWebview(string url)
        {
            _secondScreenURL = url;
            _ShowWebview();
        }

        void _ShowWebview()
        {
            // internetReachability only tells whether a network route exists, not whether the page
            // answers; a failed load is reported later through _OnComplete.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Debug.LogError("SecondScreen: No internet connection !");
                _errorPopup.gameObject.SetActive(true);
            }
            else
            {
                Debug.Log("SecondScreen: internet connection OK");
                _errorPopup.gameObject.SetActive(false);
                _LoadWebview();
            }
        }

        void _CheckConnectionAndShowWebview()
        {
            StartCoroutine(_CheckInternetConnection((bool isConnected) =>
            {
                if (!isConnected)
                {
                    Debug.LogError("SecondScreen: Check internet connection!");
                    _errorPopup.gameObject.SetActive(true);

                }
                else
                {
                    Debug.Log("SecondScreen: internet connection OK");
                    _errorPopup.gameObject.SetActive(false);

                    _LoadWebview();
                }
            }));
        }

        IEnumerator _CheckInternetConnection(Action<bool> action)
        {
            WWW www = new WWW("https://www.google.com");
            yield return www;
            if (www.error != null)
            {
                action(false);
            }
            else
            {
                action(true);
            }
        }

        void _LoadWebview()
        {
            // Built from the stored URL on each load, so a retry does not add the lang parameter
            // twice. The "&" assumes the URL already has a query string, as the default one does.
            string secondScreenURL = ConnectionManager.ReplaceAppVersionInGameServerURL(_secondScreenURL);
            secondScreenURL = secondScreenURL + "&lang=" + LocalizationManager.Instance.ComputeLanguageCode();

            _loadingText.SetActive(true);

            // The web view of an earlier try goes first, so retries do not pile up web views.
            if (_webView != null)
            {
                Destroy(_webView.gameObject);
            }

            //create web from prefab
            GameObject go = GameObject.Instantiate(webViewObj);
            // Parented under this object, so the web view is destroyed along with the screen.
            go.transform.parent = gameObject.transform;

            UniWebView.SetWebContentsDebuggingEnabled(true);

            _webView = go.GetComponent<UniWebView>();
            _webView.url        = secondScreenURL;
            _webView.AddPermissionRequestTrustSite(secondScreenURL);

            
                //open links in external browsers 
                _webView.openLinksInExternalBrowser = true;

                //No insets, the webview uses the whole window
                _webView.insets = new UniWebViewEdgeInsets(0, 0, 0, 0);

                //Add delegate for when complete load is done 
                _webView.OnLoadComplete += _OnComplete;

            _webView.Load();
        }


        void _OnComplete(UniWebView webView, bool success, string err)
        {
            // Runs on success and failure alike, so the loading text never stays up; on failure
            // only the error popup remains shown.
            _TabletView.SetActive(false);
            _loadingText.SetActive(false);

            if (!success)
            {
                _errorPopup.gameObject.SetActive(true);

                Debug.LogError("SecondScreen: Can't load second screen on the web view");
            }

        }

        void _WaitBeforeAction(float time, Action action)
        {
            StartCoroutine(_WaitBeforeActionCo(time, action));
        }

        IEnumerator _WaitBeforeActionCo(float time, Action action)
        {
            yield return new WaitForSeconds(time);

            action();
        }

        void _Retry()
        {
            Debug.Log("SecondScreen: Retry");

            _TabletView.SetActive(false);
            _errorPopup.gameObject.SetActive(false);

            // The popup stays hidden for three seconds before the reachability check reruns, which
            // then either shows it again or loads a fresh web view.
            _WaitBeforeAction(3.0f, () =>
            {
                _ShowWebview();
            });

        }



        void OnApplicationPause(bool PauseStatus)
        {
            Debug.Log("SecondScreen: isGamePausedForTablet :" + PauseStatus);


            // No web view exists if the first check found no network, so there is no page to
            // notify.
            if (_webView == null)
            {
                return;
            }


            // The page's isGamePausedForTablet function receives true on pause and false on
            // resume.
            if (PauseStatus)
            {
                _webView.EvaluatingJavaScript("isGamePausedForTablet(true)");
            }
            else
            {
                _webView.EvaluatingJavaScript("isGamePausedForTablet(false)");
            }
        }

    }
}
