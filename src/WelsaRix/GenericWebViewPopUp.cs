/*
 * Shows a web page in a popup by creating a fresh UniWebView from a prefab each time the view is
 * shown, inset so it fits over the container rectangle. The URL comes from SetupUrl, or from the
 * last link the page sent, and a loading view covers the screen until the load finishes. Messages
 * from the page hide the popup and then open a link in the external browser. Hiding always
 * destroys the web view and runs any one-shot close callback stored by ShowFromDeeplink.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Localization;
using WebSocketSharp;

namespace WelsaRix
{
	public class GenericWebViewPopUp : ControllerView
	{
		#region Inspector
		[SerializeField]
		private GameObject							_webViewObjectParent;

		[SerializeField]
		private GameObject							_webViewObject;

		private GameObject							_tempWebviewObject;

		public GameObject							_closeViewbutton;

		#endregion
		#region Private Members
		/// <summary>
		/// Set by ShowFromDeeplink, then run and cleared on the next hide, so it fires once.
		/// </summary>
		private UnityAction							_onCustomClose;

		private RectTransform						_graphicContainerWebview;
		[SerializeField]
		private Canvas								_canvasinst;

		private string								_urlLink = string.Empty;

		private int 								_topInset;
		private int 								_leftInset;
		private int 								_power;
		/// <summary>
		/// True while the page shown is the URL that was loaded; only then does the key code
		/// handler close the popup.
		/// </summary>
		private bool								_atRoot = true;
		#endregion

		#region method
		protected override void _OnInitialize()
		{
			_id = ControllerViewID.GenericWebView;
			_type = ViewType.Popup;

			_graphicContainerWebview = _webViewObjectParent.GetComponent<RectTransform>();

			var btnClose = _closeViewbutton.GetComponent<Button>();
			btnClose.onClick.AddListener(()=>{
				_CloseWebViewPopup();
			});
			_closeViewbutton.SetActive(false);

		
		}

		public override void ShowFromDeeplink(NameValueCollection2 tabToOpen, UnityAction onUnDisplayViews = null)
		{
			_onCustomClose = onUnDisplayViews;
		}

		protected override void _OnPreShow(ControllerView contrViewToShow)
		{
			AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall, 1f);

			Rect pixel = RectTransformUtility.PixelAdjustRect( _graphicContainerWebview, _canvasinst);

			var width = Screen.width;
			var height = Screen.height;

			var scaler = _canvasinst.GetComponent<CanvasScaler>();

			var w = Screen.width / Screen.dpi;;
			var h = Screen.height / Screen.dpi ;

			// The container's size in screen pixels, compared with the full screen to get the
			// space left over for insets.
			var pw = pixel.width * _canvasinst.scaleFactor;
			var ph = pixel.height * _canvasinst.scaleFactor;

			_power = RetinaDisplayAnalyzer.scaleFactor;
			// Example: a scale factor of 2 gives _power 2, and a scale factor of 1 gives 1. A
			// 2000-pixel screen height with a 1300-pixel container and _power 2 gives a top inset
			// of 700 / 1.4 / 2 = 250.
			_power = (int)Mathf.Pow(2,_power-1);

			_topInset = (int) (( height - ph) / 1.4 / _power);
			_leftInset = (int) ((width - pw) / 1.6 / _power);

			_OpenLink();
		}

		protected override void _OnPreHide(ControllerView contrViewToShow)
		{
			AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall, 1f);

			if (_onCustomClose != null)
			{
				_onCustomClose();
				_onCustomClose = null;
			}
			_DestroyWebView();
			_closeViewbutton.SetActive(false);
		}

		private void _OpenLink()
		{
			// Only one web view exists at a time. The previous instance is destroyed before a new
			// one is made, so handlers are attached once to each instance.
			_DestroyWebView();

			_tempWebviewObject = Instantiate(_webViewObject);
			_tempWebviewObject.transform.parent = _webViewObjectParent.transform;

			//refresh component on each call
			var webv = _tempWebviewObject.GetComponent<UniWebView>();
			// The top inset gets an extra 10% of _topInset for each step of _power above 1.
			webv.insets = new UniWebViewEdgeInsets(_topInset+(int)((_topInset * 0.1)*(_power-1)),_leftInset,_topInset,_leftInset);

			webv.OnReceivedMessage += OnReceivedMessage;
			webv.OnReceivedKeyCode += OnReceivedKeyCode;
			webv.backButtonEnable = true;
			webv.OnLoadComplete += _OnLoadCompleted;

			webv.url = _urlLink;
			webv.Load();

			// The loading view stays up until _OnLoadCompleted hides it, on success or on failure.
			LoadingView loadingView = UIManager.Instance.GetController<LoadingView>(ControllerViewID.LoadingView);
			loadingView.SetUp ((int)LocalisationParams.WebviewTitle);
			UIManager.Instance.ShowView(loadingView);

			Debug.Log("GenericWebViewPopUp: url " + _urlLink);
		}

		void OnReceivedMessage(UniWebView webView, UniWebViewMessage message)
		{
			Debug.Log("GenericWebViewPopUp: message> " + message.path);

			UnityAction<string> HandleClickEvent = delegate(string path) {
				Debug.Log("GenericWebViewPopUp: open this url " + path + " in external browser");
				// The URL is opened from HideView's callback rather than directly.
				UIManager.Instance.HideView(this,null,() => {
					Application.OpenURL(path);
				});
			};

			if (message.path == "CSTSLINK")
			{
				_urlLink = AppCoreDatas.Instance.CSTS_Url;
				HandleClickEvent(_urlLink);
			}
			else		
			if (!string.IsNullOrEmpty(message.path))
			{
				_urlLink = "https://" + message.path;
				HandleClickEvent(_urlLink);	
			}
		}

		void OnReceivedKeyCode(UniWebView webView,int keyCode)
		{
			Debug.Log("GenericWebViewPopUp: keycode comming from webview " + keyCode + " frame " + Time.frameCount);

			if((keyCode == 4) && _atRoot)
			{
				Debug.Log("GenericWebViewPopUp: closed");
				_CloseWebViewPopup();
			}
		}

		private void  _OnLoadCompleted(UniWebView webview,bool success,string err)
		{
			if(success)
			{
				UIManager.Instance.HideView(ControllerViewID.LoadingView);
				_closeViewbutton.SetActive(true);
				// A failed load leaves _atRoot unchanged but still clears the loading view and
				// enables the close button.
				_atRoot = webview.currentUrl == _urlLink;

				Debug.Log("GenericWebViewPopUp: _OnLoadCompleted " + webview.currentUrl);
			}
			else
			{
				UIManager.Instance.HideView(ControllerViewID.LoadingView);
				_closeViewbutton.SetActive(true);
			}
			
		}

		public void SetupUrl(string url)
		{
			_urlLink = url;
		}

		private void OnApplicationPause(bool pauseStatus)
		{
			if(_tempWebviewObject != null)
			{
				var webv = _tempWebviewObject.GetComponent<UniWebView>();
				if(pauseStatus)
				{
					webv.Hide();
				}
				else
				{
					// On resume the web view is shown, and on completion _OpenLink rebuilds it,
					// destroying this instance and loading _urlLink again.
					webv.Show(false, UniWebViewTransitionEdge.None, 0.4f , _OpenLink);
				}
			}
		}

		private void _DestroyWebView()
		{
			if(_tempWebviewObject != null)
			{
				Destroy(_tempWebviewObject);
				_tempWebviewObject = null;
			}
		}

		/// <summary>
		/// Only hides the view; the web view itself is torn down in _OnPreHide.
		/// </summary>
		private void _CloseWebViewPopup()
		{
			AudioManagerScript.Instance.Play(SoundIDEnum.SnapBack, 1f);

			UIManager.Instance.HideView(this);
		}
		#endregion
	}

}
