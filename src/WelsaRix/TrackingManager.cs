/*
 * Sets up measurement with the Tune SDK and activates the Facebook SDK when constructed; Init
 * publishes the first instance as Instance. The Tune calls run in order: Init with the advertiser
 * id and conversion key, the delegate and hook switches, then a session measurement. The other
 * public methods pass values straight to Tune or to Facebook event and purchase logging.
 * TunePurchases sends one purchase event built from fixed values.
 */
using UnityEngine;
using System.Collections.Generic;
using TuneSDK;
using Facebook.Unity;

namespace WelsaRix
{
	public class TrackingManager : Manager {

		#region UNITY CALL
		#endregion

		#region PROPERTY
		#endregion

		#region MEMBER
		const string TUNE_APP_ID = "YOUR_TUNE_APP_ID";
		const string CONVERSION_KEY = "YOUR_CONVERSION_KEY";
		const string FACEBOOK_APP_ID = "YOUR_FACEBOOK_APP_ID";
		const string ADVERTISER_APP_ID = "YOUR_ADVERTISER_APP_ID";
		#endregion
	
		#region METHODS
		/// <summary>
		/// TuneInIt runs first so the following Tune calls act on an initialized SDK, and Facebook
		/// setup runs last.
		/// </summary>
		public TrackingManager()
		{
			TuneInIt();
			TuneSDK.Tune.SetDelegate(true);
			TuneSDK.Tune.OnPowerHooksChanged(true);
			TuneSDK.Tune.OnFirstPlaylistDownloaded (true);
			TuneMeasureSession();
			InitializedFB();
		}

		#endregion
	
		#region COROUTINES
		#endregion
	
		#region EVENT
		
		#endregion
	
		#region OVERRIDES
		static TrackingManager s_instance;
		public static TrackingManager Instance
		{
			get
			{
				return s_instance;
			}
		}

		/// <summary>
		/// Only the first Init call sets Instance.
		/// </summary>
		public override void Init()
		{
			if (s_instance != null)
				return;
			
			s_instance = this;
		}

		#endregion

		#region TUNNE
		public void TuneInIt() {
			Tune.Init(ADVERTISER_APP_ID, CONVERSION_KEY);
			Debug.Log ("TrackingManager IN-IT");
		}
		
		public void SetDebugMode(bool value) {
			Tune.SetDebugMode(value);
		}
		
		public void TuneMeasureSession(){
			Tune.MeasureSession();
			Debug.Log("TrackingManager MeasureSession");
		}
		
		/// <summary>
		/// The event revenue of 10.00 is sent as given; it is not computed from the two item
		/// revenues of 3 and 1.50.
		/// </summary>
		public void TunePurchases(){
			var item1 = new TuneItem("VIP_PASS")
			{
				unitPrice = 5.00,
				quantity = 5,
				revenue = 3,
				attribute2 = "attrValue12",
				attribute3 = "attrValue13",
				attribute4 = "attrValue14",
				attribute5 = "attrValue15",
			};
			TuneItem item2 = new TuneItem("COINS"){
				unitPrice = 1,
				quantity = 3,
				revenue = 1.50,
				attribute1 = "attrValue21",
				attribute3 = "attrValue23",
			};
			var items = new TuneItem[] { item1, item2 };
			// date2 adds the ticks of DateTime(2,1,1), which is 365 days after the minimum date,
			// so date2 lies 365 days after the current UTC time.
			var purchaseEvent = new TuneEvent("purchase")
			{
				revenue = 10.00, //Purchase revenue not including tax
				currencyCode = "AUD",
				advertiserRefId = "ref222",
				
				// Identifying attributes
				attribute1 = "test_attribute1",
				attribute2 = "test_attribute2",
				attribute3 = "test_attribute3",
				attribute4 = "test_attribute4",
				attribute5 = "test_attribute5",
				
				// Descriptive attributes
				contentType = "test_contentType",
				contentId = "test_contentId",
				date1 = System.DateTime.UtcNow,
				date2 = System.DateTime.UtcNow + new System.TimeSpan(new System.DateTime(2, 1, 1).Ticks),
				level = 3,
				quantity = 2,
				rating = 4.50,
				searchString = "test_searchString",
				eventItems = items,
				transactionState = 1,
			};
			Tune.MeasureEvent(purchaseEvent);
		}
		
		
		public static string getSampleiTunesIAPReceipt() {
			// This is for simulator testing only
			return "dGhpcyBpcyBhIHNhbXBsZSBpb3MgYXBwIHN0b3JlIHJlY2VpcHQ=";
		}

#endregion

		#region FACEBOOK

		/// <summary>
		/// If the SDK is already initialized, the app is activated at once; otherwise activation
		/// waits for the Init callback.
		/// </summary>
		public void InitializedFB () {
			if (FB.IsInitialized) {
				FB.ActivateApp();
			} else {
				FB.Init(() => {
					FB.ActivateApp();
				});
			}
		}

		// callback del InitFacbook
		void _InitCallBack () {
			if (FB.IsInitialized) {
				FB.ActivateApp();
			} else {
				Debug.Log("TrackingManager : Failed to initialize the Facebook SDK");
			}
		}

		// callback del InitFacbook
		void _OnHideUnity (bool isGameShown) {
			// A time scale of 0 stops time-scaled updates while the game is hidden, and 1 restores
			// normal speed when it is shown again.
			if (!isGameShown) {
				//Pause the game - we will need to hide
				Time.timeScale = 0;
			} else {
				//Resume the game - we're getting focus again
				Time.timeScale = 1;
			}
		}

		public void AppEvent (string logEvent, float value, Dictionary<string, object> parameters) {
			FB.LogAppEvent(logEvent,value,parameters);
		}

		public void PurchasedEvent (float purchase, string currency, Dictionary<string, object> parameters) {
			FB.LogPurchase(purchase,currency, parameters);
			
		}
	}
	#endregion
}
