// Stand-in for the TUNE tracking SDK (namespace TuneSDK), written from the app's calls: nothing is
// sent anywhere; the session and each measured event are written to the log. See the README.
using System;
using UnityEngine;

namespace TuneSDK
{
	public class Tune
	{
		static string s_advertiserId;
		static bool s_debugMode;

		/// <summary>
		/// This stub ignores conversionKey and keeps only the advertiser id, whereas the real SDK
		/// uses both.
		/// </summary>
		public static void Init(string advertiserId, string conversionKey)
		{
			s_advertiserId = advertiserId;
			Debug.Log("Tune: init for advertiser " + advertiserId);
		}

		public static void SetDelegate(bool enable)
		{
			Debug.Log("Tune: delegate " + enable);
		}

		public static void OnPowerHooksChanged(bool listen)
		{
			Debug.Log("Tune: power hooks listener " + listen);
		}

		public static void OnFirstPlaylistDownloaded(bool listen)
		{
			Debug.Log("Tune: first playlist listener " + listen);
		}

		public static void SetDebugMode(bool enable)
		{
			s_debugMode = enable;
		}

		public static void MeasureSession()
		{
			if (s_advertiserId == null)
			{
				Debug.LogError("Tune: MeasureSession before Init");
				return;
			}
			Debug.Log("Tune: session measured for advertiser " + s_advertiserId);
		}

		public static void MeasureEvent(TuneEvent tuneEvent)
		{
			if (s_advertiserId == null)
			{
				Debug.LogError("Tune: MeasureEvent before Init");
				return;
			}
			int items = tuneEvent.eventItems == null ? 0 : tuneEvent.eventItems.Length;
			Debug.Log("Tune: event " + tuneEvent.name + " revenue " + tuneEvent.revenue + " " + tuneEvent.currencyCode + ", " + items + " item(s)" + (s_debugMode ? " (debug)" : ""));
		}
	}

	public class TuneItem
	{
		public string name;
		public double unitPrice;
		public int quantity;
		public double revenue;
		public string attribute1, attribute2, attribute3, attribute4, attribute5;

		public TuneItem(string name)
		{
			this.name = name;
		}
	}

	public class TuneEvent
	{
		public string name;
		public double revenue;
		public string currencyCode;
		public string advertiserRefId;
		public string attribute1, attribute2, attribute3, attribute4, attribute5;
		public string contentType, contentId, searchString;
		public DateTime date1, date2;
		public int level, quantity, transactionState;
		public double rating;
		public TuneItem[] eventItems;

		public TuneEvent(string name)
		{
			this.name = name;
		}
	}
}
