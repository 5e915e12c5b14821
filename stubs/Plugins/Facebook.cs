// Stand-in for the Facebook SDK's app events (namespace Facebook.Unity), written from the app's
// calls: initialising answers at once, activation and events are written to the log and sent
// nowhere. See the README.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		public static void Init(Action onInitComplete)
		{
			IsInitialized = true;
			Debug.Log("FB: initialised");
			if (onInitComplete != null)
				onInitComplete();
		}

		public static void ActivateApp()
		{
			Debug.Log(IsInitialized ? "FB: app activated" : "FB: ActivateApp before Init");
		}

		public static void LogAppEvent(string logEvent, float valueToSum, Dictionary<string, object> parameters)
		{
			Debug.Log("FB: app event " + logEvent + " " + valueToSum + _Describe(parameters));
		}

		public static void LogPurchase(float logPurchase, string currency, Dictionary<string, object> parameters)
		{
			Debug.Log("FB: purchase " + logPurchase + " " + currency + _Describe(parameters));
		}

		static string _Describe(Dictionary<string, object> parameters)
		{
			if (parameters == null || parameters.Count == 0)
				return string.Empty;
			var pairs = new List<string>();
			foreach (var kv in parameters)
				pairs.Add(kv.Key + "=" + kv.Value);
			return " {" + string.Join(", ", pairs.ToArray()) + "}";
		}
	}
}
