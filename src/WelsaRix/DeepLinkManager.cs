namespace WelsaRix
{
    #region Headers
    #region NetWork
    using System;
    using System.Collections.Generic;
    using WebSocketSharp;
    using WebSocketSharp.Net;
    #endregion
    #region Unity
    using UnityEngine;
    using UnityEngine.Events;
    #endregion
    #endregion
    /// <summary>
    /// Manage act of displaying deepLink UI pop ups.
    /// </summary>
    public class DeepLinkManager : Manager
    {
        #region class_variables
        private static DeepLinkManager s_instance;
        #endregion
        #region Properties
        /// <summary>
        /// Expose singleton current instance.
        /// </summary>
        public static DeepLinkManager Instance
        {
            get
            {
                return s_instance;
            }
        }
        #endregion
        #region interface_methods
        /// <summary>
        /// Initialie singleton instance.
        /// </summary>
        public override void Init()
        {
            // The first instance to call Init stays the singleton; later calls leave it unchanged.
            if (s_instance != null)
            {
                return;
            }

            s_instance = this;
        }
        #endregion
        #region New_methods
        /// <summary>
        /// Handles the deep link.
        /// </summary>
        /// <param name="urltoParse">Urltoparse.</param>
        /// <param name="conditionToIdle">Condition to idle.</param>
        /// <param name="onComplete">On complete.</param>
        public void HandleDeepLink(string urltoParse, Func<bool> conditionToIdle, UnityAction<ControllerViewID> onComplete)
        {
            Debug.Log("DeepLinkManager: Handle deeplink URL " + urltoParse);

            // The link is parsed as given: ParseQueryString unescapes each key and value once, so
            // an escaped '&', '=', '+' or '%' stays inside its value.
            Debug.Log("DeepLinkManager: Unescaped URL " + WWW.UnEscapeURL(urltoParse));
            Uri uri = null;
            NameValueCollection2 viewParameters = null;

            Utils.StringProcessor.URLType urlType = Utils.StringProcessor.URIType(urltoParse, out uri);
            // For an invalid link, no screen is queued and onComplete is never called.
            if (urlType == Utils.StringProcessor.URLType.InvalidURL)
            {
                Debug.Log("DeepLinkManager: no valide url");
                return;
            }

            viewParameters = HttpUtility.ParseQueryString(uri.Query);
            // This runs right after parsing, so the screens get a query that already holds the
            // player id. viewParameters is changed in place, and the same instance reaches the
            // display step.
            uri = _ReplaceParamsBaseURI(uri, viewParameters);

            Debug.Log("DeepLinkManager: uri " + uri);

            // With no idle condition, nothing is shown and onComplete is never called.
            if (conditionToIdle == null)
            {
                Debug.Log("DeepLinkManager: No valid idle condition");
                return;
            }

            // Nothing is shown until conditionToIdle returns true. The uri and parameters captured
            // here are the ones used at that time.
            UIManager.Instance.WaitUntil(conditionToIdle, () => { _DisplayDeepLinkScreen(uri, urlType, viewParameters, onComplete); });
        }
        /// <summary>
        /// Replaces the parameters in base URI.
        /// This function provides the ability to replace data values used to parse
        /// deeplink URI.
        ///
        /// URL can be on format : https://my-url.com/deeplink/path?myparam=myvalue&myparam2=myvalue2
        ///
        /// This function is able to check into myparam or (myparam or myparam2) values
        ///    -we want to replace in the URL a query value by a local value
        /// </summary>
        /// <returns>The parameters in base URI.</returns>
        /// <param name="uriBeforeParse">A string representing  a URI.</param>
        ///  <param name="viewParameters">A list of key-value parameters</param>
        private Uri _ReplaceParamsBaseURI(Uri uriBeforeParse, NameValueCollection2 viewParameters)
        {
            if (viewParameters == null)
            {
                return uriBeforeParse;
            }

            Dictionary<string, FindAndReplaceDeepLink> dparamToParse = new Dictionary<string, FindAndReplaceDeepLink>();
            FindAndReplaceDeepLink findAndReplace = new FindAndReplaceDeepLink();
            findAndReplace.valueToInput = AppCoreDatas.Instance.PlayerID; //we replace the value "player" taken from URL with player ID.
            findAndReplace.valueToFind = "player";
            dparamToParse.Add("id", findAndReplace);

            foreach (KeyValuePair<string, FindAndReplaceDeepLink> kv in dparamToParse)
            {
                string paramValue = viewParameters.Get(kv.Key);
                if (string.IsNullOrEmpty(paramValue) == false && paramValue.Equals(kv.Value.valueToFind))
                {
                    // Only an exact, case-sensitive "player" value is swapped; "Player" or any
                    // other value is left as it is.
                    viewParameters.Set(kv.Key, kv.Value.valueToInput.ToString());
                }
            }

            dparamToParse = null;

            UriBuilder builder = new UriBuilder(uriBeforeParse);
            // The query is rebuilt from the collection, so the returned URI carries the replaced
            // values.
            builder.Query = viewParameters.ToString();
            return builder.Uri;
        }
        /// <summary>
        /// Dispatch method that display the view from a deeplink.
        /// </summary>
        private void _DisplayDeepLinkScreen(Uri uri, Utils.StringProcessor.URLType urlType, NameValueCollection2 viewParameters, UnityAction<ControllerViewID> onComplete)
        {
            UnityAction onHideViewDisplayed = _FindCallbackHideView(viewParameters);

            ControllerViewID displayedViewID = ControllerViewID.None;
            if (urlType == Utils.StringProcessor.URLType.WelsaRix)
            {
                Debug.Log("DeepLinkManager: WelsaRix URL");
                displayedViewID = _FindDeepLinkView(uri, viewParameters, onHideViewDisplayed);
                // This receives None when no view matches the link.
                onComplete(displayedViewID);
                return;
            }
            else if (urlType == Utils.StringProcessor.URLType.ClassicURL)
            {
                Debug.Log("DeepLinkManager: External URL");
                string protocol = _FindProtocol(viewParameters);
                if (string.IsNullOrEmpty(protocol))
                {
                    Debug.Log("DeepLinkManager: No secure protocol passed in parameters");
                    return;
                }

                string newuri = protocol + uri.Host + uri.PathAndQuery;
                Application.OpenURL(newuri);
                displayedViewID = ControllerViewID.GenericWebView;
            }

            else
            {
                Debug.Log("DeepLinkManager: Weblink URL");

                GenericWebViewPopUp webpopup = UIManager.Instance.GetController<GenericWebViewPopUp>(ControllerViewID.GenericWebView);
                webpopup.SetupUrl(uri.OriginalString);
                // The web pop-up gets no view parameters, only the hide callback.
                webpopup.ShowFromDeeplink(null, onHideViewDisplayed);
                UIManager.Instance.ShowView(webpopup);
                displayedViewID = ControllerViewID.GenericWebView;
            }

            onComplete(displayedViewID);
            return;
        }
        /// <summary>
        /// Finds the callback hide view.
        /// Callback display the new dynPopup if there is one in queue as UI calls
        /// still locked by DeepLink calls on manager.
        /// This method search if a callback is requested.
        /// </summary>
        /// <returns>The callback hide view.</returns>
        /// <param name="viewParameters">View parameters.</param>
        private UnityAction _FindCallbackHideView(NameValueCollection2 viewParameters)
        {
            string displayNext = string.Empty;

            if (viewParameters != null)
            {
                displayNext = viewParameters.Get("displayNextPopup");
            }

            // Only the literal, case-sensitive "true" chains the dynamic pop-up check after the
            // shown view hides.
            if (!string.IsNullOrEmpty(displayNext) && displayNext.Equals("true"))
            {
                return new UnityAction(DynamicPopUpManager.Instance.CheckDynPopupToDisplay);
            }

            return null;
        }
        /// <summary>
        /// Finds the deep link view to display corresponding to the given parameters and then displays it.
        /// </summary>
        /// <returns>The deep link view.</returns>
        /// <param name="uri">URI.</param>
        /// <param name="viewParameters">View parameters.</param>
        private ControllerViewID _FindDeepLinkView(Uri uri, NameValueCollection2 viewParameters, UnityAction onHideViewDisplayed)
        {
            ControllerViewID viewId = UIManager.Instance.FindControllerViewFromUri(uri);
            if (viewId == ControllerViewID.None)
            {
                Debug.Log("DeepLinkManager: NO deep link VIEW");
                return ControllerViewID.None;
            }

            // The sound plays only when a matching view was found and shown.
            UIManager.Instance.GetController(viewId).ShowFromDeeplink(viewParameters, onHideViewDisplayed);
            AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
            Debug.Log("DeepLinkManager: deep link VIEW " + viewId);
            return viewId;
        }
        private string _FindProtocol(NameValueCollection2 viewParameters)
        {
            string protocol = string.Empty;
            if (viewParameters != null)
            {
                string secureConnection = viewParameters.Get("secureConnection");
                // Only "http" or "https" is accepted, in any case. Any other value, or no value,
                // leaves the protocol empty.
                if (!string.IsNullOrEmpty(secureConnection)
                    && (string.Equals(secureConnection, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(secureConnection, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)))
                {
                    protocol = secureConnection + "://";
                }
            }

            return protocol;
        }
        #endregion

        #region internal_class
        class FindAndReplaceDeepLink
        {
            public object valueToInput;
            public string valueToFind;
        }
        #endregion
    }
}
