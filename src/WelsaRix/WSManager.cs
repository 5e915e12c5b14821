using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using UnityEngine;
using UnityEngine.Events;
using uPromise;
using Newtonsoft.Json;

namespace WelsaRix
{
	/// <summary>
	/// The game server's web side as the views and the shop see it: most requests are
	/// ConnectionManager's, handed on; the geolocation request and the store's purchase types are
	/// its own.
	/// </summary>
	public class WSManager : Manager
	{
		public enum IAPType
		{
			UNKNOWN,
			Durable,
			Consumable,
			OneWeekSub,
			OneMonthSub,
			ThreeMonthsSub,
			OneYearSub
		}

		/// <summary>The store's item type for each IAPType, by its value.</summary>
		public static string[] s_primTradeForTypeString = { "", "inapp", "inapp", "subs", "subs", "subs", "subs" };

		/// <summary>The products the player bought before.</summary>
		public class UserPurchases
		{
			public List<string> packs = new List<string>();
		}

		/// <summary>The URL of the geolocation service that gives the player's country.</summary>
		public const string GeoUrlSetting = "WELSARIX_GEO_URL";
		private const string _defaultGeoUrl = "http://127.0.0.1:5002/geo";

		private static WSManager s_instance;

		/// <summary>The screen of the last room joined.</summary>
		public string lastScreen;

		// Answers of requests made off the main thread, settled on it in Run.
		private readonly object _answersLock = new object();
		private readonly Queue<Action> _answers = new Queue<Action>();

		public static WSManager Instance
		{
			get { return s_instance; }
		}

		public override void Init()
		{
			s_instance = this;
		}

		public override void Run()
		{
			while (true)
			{
				Action answer;
				lock (_answersLock)
				{
					if (_answers.Count == 0)
						return;
					answer = _answers.Dequeue();
				}
				answer();
			}
		}

		#region Handed on to ConnectionManager

		/// <summary>The song price, as text.</summary>
		public Promise<string> SendGetSongPrice()
		{
			var defer = new Deferred<string>();
			ConnectionManager.Instance.SendGetSongPrice()
			.Then(price => defer.Resolve(price.ToString()))
			.Fail(() => defer.Reject());
			return defer.Promise;
		}

		public Promise<RootSongCategories> SendGetCategories()
		{
			return ConnectionManager.Instance.SendGetCategories();
		}

		public void SendAddFavoriteObject(string songId)
		{
			ConnectionManager.Instance.SendAddFavoriteObject(songId);
		}

		public void SendRemoveFavoriteObject(string songId)
		{
			ConnectionManager.Instance.SendRemoveFavoriteObject(songId);
		}

		public Promise SendGDPRSettings(GDPRSettings settings)
		{
			return ConnectionManager.Instance.SendGDPRSettings(settings);
		}

		public Promise SendCOPPAAge(int age)
		{
			return ConnectionManager.Instance.SendCOPPAAge(age);
		}

		public Promise<IAPManager.PurchaseState> SendValidatePurchaseGoogle(string receipt, string productId, string packageName,
																			string token, string signature, string status,
																			string localPrice, string localCurrency, string euroPrice)
		{
			return ConnectionManager.Instance.SendValidatePurchaseGoogle(receipt, productId, packageName, token, signature, status, localPrice, localCurrency, euroPrice);
		}

		public void SendUpdateDancercardObject(DNAManager.PlayerDCAction action)
		{
			ConnectionManager.Instance.SendUpdateDancercardObject(action);
		}

		public void SendUpdateCoinRegenStatus()
		{
			ConnectionManager.Instance.SendUpdateCoinRegenStatus();
		}

		public UnityAction<Dancercard> RecoGpgProcess
		{
			set { ConnectionManager.Instance.RecoGpgProcess = value; }
		}
		#endregion

		/// <summary>Tells the screen's dance recognition, through the game server, which phone dances.</summary>
		public void _SendPassToDRS()
		{
			var device = new Dictionary<string, object>
			{
				{ "model", SystemInfo.deviceModel },
				{ "os", SystemInfo.operatingSystem },
				{ "appVersion", Application.version }
			};
			var message = new Dictionary<string, object>
			{
				{ "func", "PassToDRS" },
				{ "passToDRS", new List<object> { device } }
			};
			ConnectionManager.Instance.SendPassToDRS(JsonConvert.SerializeObject(message));
		}

		/// <summary>
		/// Asks the geolocation service (setting WELSARIX_GEO_URL) for the player's country; resolves
		/// with it, rejects when the service cannot be reached or names none.
		/// </summary>
		public Promise<string> GetGeolocalisationIP()
		{
			var defer = new Deferred<string>();
			string url = Environment.GetEnvironmentVariable(GeoUrlSetting);
			if (string.IsNullOrEmpty(url))
				url = _defaultGeoUrl;

			System.Threading.ThreadPool.QueueUserWorkItem(state =>
			{
				string country = null;
				try
				{
					var request = (HttpWebRequest)WebRequest.Create(url);
					request.Timeout = 10000;
					using (var response = request.GetResponse())
					using (var reader = new StreamReader(response.GetResponseStream()))
					{
						country = JsonUtility.FromJson<Country>(reader.ReadToEnd()).country;
					}
				}
				catch (Exception e)
				{
					Debug.Log("WSManager: geolocation at " + url + " failed: " + e.Message);
				}
				lock (_answersLock)
				{
					_answers.Enqueue(() =>
					{
						if (string.IsNullOrEmpty(country))
							defer.Reject();
						else
							defer.Resolve(country);
					});
				}
			});
			return defer.Promise;
		}
	}
}
