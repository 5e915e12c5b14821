// Stand-in for the MoPub ads SDK (interstitials), written from the app's calls: no ad network is
// reached; every request and every show answers "no ad" through the manager's failed event, raised
// on the next frame as the SDK's native callback would be. See the README.
using System;
using UnityEngine;

public class MoPub
{
	const string NoAd = "no ad";

	public static void loadInterstitialPluginsForAdUnits(string[] adUnitIds)
	{
		Debug.Log("MoPub: interstitial ad units " + string.Join(", ", adUnitIds));
	}

	public static void requestInterstitialAd(string adUnitId, string keywords)
	{
		Debug.Log("MoPub: request interstitial " + adUnitId + ": " + NoAd);
		MoPubManager.InterstitialFailed(NoAd);
	}

	public static void showInterstitialAd(string adUnitId)
	{
		Debug.Log("MoPub: show interstitial " + adUnitId + ": " + NoAd);
		MoPubManager.InterstitialFailed(NoAd);
	}
}

/// <summary>The SDK's callbacks, raised as events on the frame after the call, as the native side would.</summary>
public class MoPubManager
{
	public static event Action<string> onInterstitialLoadedEvent;
	public static event Action<string> onInterstitialFailedEvent;
	public static event Action<string> onInterstitialShownEvent;
	public static event Action<string> onInterstitialClickedEvent;
	public static event Action<string> onInterstitialDismissedEvent;
	public static event Action<string> onInterstitialExpiredEvent;

	internal static void InterstitialFailed(string error)
	{
		EngineLoop.Post(() =>
		{
			if (onInterstitialFailedEvent != null)
				onInterstitialFailedEvent(error);
		});
	}
}
