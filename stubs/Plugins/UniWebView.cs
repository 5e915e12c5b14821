// Stand-in for the UniWebView 2 plug-in (a native web view over the app), written from the app's
// calls: nothing is drawn. Load fetches the page over HTTP when its host is this machine (loopback)
// and raises OnLoadComplete with the outcome on a later frame; any other host fails to load, so
// nothing reaches the network. A "uniwebview://" address is a message from the page
// (OnReceivedMessage). ClickLink and PressKey are what a tap on a link of the shown page and a key
// pressed over it give on a device. See the README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using UnityEngine;

public enum UniWebViewTransitionEdge
{
	None,
	Top,
	Left,
	Bottom,
	Right
}

public class UniWebViewEdgeInsets
{
	public int top;
	public int left;
	public int bottom;
	public int right;

	public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight)
	{
		top = aTop;
		left = aLeft;
		bottom = aBottom;
		right = aRight;
	}
}

public class UniWebView : MonoBehaviour
{
	public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
	public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
	public delegate void ReceivedKeyCodeDelegate(UniWebView webView, int keyCode);

	public event LoadCompleteDelegate OnLoadComplete;
	public event ReceivedMessageDelegate OnReceivedMessage;
	public event ReceivedKeyCodeDelegate OnReceivedKeyCode;

	const string MessageScheme = "uniwebview://";
	public const int BackKeyCode = 4;

	public string url;
	public UniWebViewEdgeInsets insets = new UniWebViewEdgeInsets(0, 0, 0, 0);
	public bool backButtonEnable = true;
	public bool openLinksInExternalBrowser;

	class Loading
	{
		public string url;
		public string error;
		public volatile bool done;
	}

	readonly List<string> _history = new List<string>();
	Loading _loading;

	/// <summary>The page shown, set once it has loaded.</summary>
	public string currentUrl { get; private set; }

	public static void SetWebContentsDebuggingEnabled(bool enabled)
	{
		Debug.Log("UniWebView: web contents debugging " + (enabled ? "on" : "off"));
	}

	public void AddPermissionRequestTrustSite(string site)
	{
		Debug.Log("UniWebView: permission requests trusted from " + site);
	}

	public void Load()
	{
		_history.Clear();
		_Open(url);
	}

	public void Show(bool fade, UniWebViewTransitionEdge direction, float duration, Action finishAction)
	{
		Debug.Log("UniWebView: shown");
		if (finishAction != null)
			finishAction();
	}

	public void Hide()
	{
		Debug.Log("UniWebView: hidden");
	}

	public void EvaluatingJavaScript(string javaScript)
	{
		Debug.Log("UniWebView: " + (currentUrl ?? "no page") + " runs " + javaScript);
	}

	/// <summary>A tap on a link of the shown page: a message to the app, the browser, or the next page.</summary>
	public void ClickLink(string href)
	{
		if (!href.StartsWith(MessageScheme, StringComparison.OrdinalIgnoreCase) && openLinksInExternalBrowser)
		{
			Application.OpenURL(href);
			return;
		}
		if (currentUrl != null)
			_history.Add(currentUrl);
		_Open(href);
	}

	/// <summary>A key pressed while the web view shows: the back key goes to the page before, if any.</summary>
	public void PressKey(int keyCode)
	{
		if (OnReceivedKeyCode != null)
			OnReceivedKeyCode(this, keyCode);
		if (keyCode == BackKeyCode && backButtonEnable && _history.Count > 0)
		{
			string previous = _history[_history.Count - 1];
			_history.RemoveAt(_history.Count - 1);
			_Open(previous);
		}
	}

	void _Open(string address)
	{
		if (address != null && address.StartsWith(MessageScheme, StringComparison.OrdinalIgnoreCase))
		{
			if (OnReceivedMessage != null)
				OnReceivedMessage(this, new UniWebViewMessage(address));
			return;
		}

		var loading = new Loading { url = address };
		_loading = loading;
		Uri uri;
		if (!Uri.TryCreate(address, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
		{
			loading.error = "not a web address: " + address;
			loading.done = true;
		}
		else if (!uri.IsLoopback)
		{
			loading.error = "cannot reach " + uri.Host + " from this machine";
			loading.done = true;
		}
		else
		{
			new Thread(() => _Fetch(loading)) { IsBackground = true }.Start();
		}
	}

	static void _Fetch(Loading loading)
	{
		try
		{
			var request = (HttpWebRequest)WebRequest.Create(loading.url);
			request.Proxy = null;
			request.Timeout = 10000;
			using (var response = (HttpWebResponse)request.GetResponse())
			using (var reader = new StreamReader(response.GetResponseStream()))
				reader.ReadToEnd();
		}
		catch (Exception e)
		{
			loading.error = e.Message;
		}
		loading.done = true;
	}

	void Update()
	{
		Loading loading = _loading;
		if (loading == null || !loading.done)
			return;
		_loading = null;

		bool success = loading.error == null;
		if (success)
			currentUrl = loading.url;
		Debug.Log("UniWebView: " + loading.url + (success ? " loaded" : " failed to load: " + loading.error));
		if (OnLoadComplete != null)
			OnLoadComplete(this, success, loading.error);
	}
}
