/*
 * Runs interstitial ads through the MoPub plugin and reports them to analytics. The constructor
 * loads the ad unit and subscribes six plugin handlers, and Init publishes the first instance as
 * Instance. RequestInterstitialAd checks eligibility, stores the answer in _displayAd and asks for
 * an ad. ShowAdvertisement relies on that stored answer, so it shows nothing unless a request came
 * first. The finish callback is kept until the ad is dismissed or fails, and is then cleared and
 * run.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace WelsaRix
{
	public class AdManager : Manager
	{
		#region UNITY CALL
		#endregion

		#region PROPERTY
		bool _isAdLoaded = false;
		public bool IsAdLoaded { get { return _isAdLoaded;} }
        #endregion

        #region MEMBER
        /// <summary>
        /// Eligibility decided by the last RequestInterstitialAd; it is false until then, so
        /// ShowAdvertisement only runs the callback.
        /// </summary>
        private bool _displayAd = false;
		/// <summary>
		/// Measures the time from show to dismissal; dismissal sets it to null, and the next show
		/// creates a fresh one.
		/// </summary>
		CounterTimer _adCounterTimer;
        UnityAction _callbackAdFinished;

		#endregion

		#region METHODS
		/// <summary>
		/// Holds only the phone unit; every load, request and show uses this first entry.
		/// </summary>
		private string[] _interstitialAdUnits = { PHONE_AD_UNIT_ID };

		const string PHONE_AD_UNIT_ID = "YOUR_PHONE_AD_UNIT_ID";
		const string TABLET_AD_UNIT_ID = "YOUR_TABLET_AD_UNIT_ID";

		public AdManager ()
		{
			MoPub.loadInterstitialPluginsForAdUnits (_interstitialAdUnits);

			_adCounterTimer = new CounterTimer();
			// register event
			RegisterAdEvent ();
		}


		#endregion

		#region COROUTINES
		#endregion

		#region EVENT

		#endregion

		#region OVERRIDES
		static AdManager s_instance;

        public static AdManager Instance
		{
			get
			{
				return s_instance;
			}
		}

		/// <summary>
		/// Only the first Init call sets Instance; later calls leave it unchanged.
		/// </summary>
		public override void Init()
		{
			if (s_instance != null)
				return;

			s_instance = this;
		}
        #endregion

        #region PRIVATE METHODS
        public void RequestInterstitialAd()
        {
            // Eligibility is fixed at request time, so a later change in VIP or payment state only
            // counts at the next request.
            _displayAd = _CanDisplayAd();

            if (!_displayAd)
                return;

            _isAdLoaded = false;
            MoPub.requestInterstitialAd(_interstitialAdUnits[0], string.Empty);
            Debug.Log("AdManager: Request");
        }

        private void _ShowInterstitialAd(DNAManager.AdsPlacementFrom adsPlacement)
        {
            MoPub.showInterstitialAd(_interstitialAdUnits[0]);
            Debug.Log("AdManager: Show");

			if(_adCounterTimer == null)
				_adCounterTimer = new CounterTimer();
			
            _adCounterTimer.StartTimer();
			
			AppCoreDatas.Instance.AdCounter++;
			DNAManager.Instance.SendGameAdStart(string.Empty, "provider", "Display_Video", _isAdLoaded, adsPlacement);
        }

        /// <summary>
        /// Will display an advertisement in the game if the player is eligible
        /// </summary>
        /// <param name="callback">a Callback function invoked after the advertisement is finished or failed to be displayed</param>
        public void ShowAdvertisement(DNAManager.AdsPlacementFrom adsPlacement, UnityAction callbackAdFinished)
        {
            if (!_displayAd)
            {
                if (callbackAdFinished != null)
                    callbackAdFinished();
                return;
            }

            _callbackAdFinished = callbackAdFinished;
            _ShowInterstitialAd(adsPlacement);
        }

        private bool _CanDisplayAd()
        {
            AppCoreDatas staticData = AppCoreDatas.Instance;
			// All four must hold: not in a VIP room, game not paid for, played maps at least
			// NbAdFreePlay, and IsFTUESongCompleteDone true. With NbAdFreePlay 3 and 2 maps
			// played, no ad is shown.
			return !staticData.IsRoomVIP && !staticData.PayedForGame && UIManager.Instance.GetNbPlayedMap() >= staticData.NbAdFreePlay && UIManager.Instance.IsFTUESongCompleteDone();
        }



		/// <summary>
		/// Called from the constructor; each extra call adds the handlers once more, and they would
		/// then run twice per event.
		/// </summary>
		public void RegisterAdEvent()
		{
			MoPubManager.onInterstitialLoadedEvent += onInterstitialLoadedEvent;
			MoPubManager.onInterstitialFailedEvent += onInterstitialFailedEvent;
			MoPubManager.onInterstitialShownEvent += onInterstitialShownEvent;
			MoPubManager.onInterstitialClickedEvent += onInterstitialClickedEvent;
			MoPubManager.onInterstitialDismissedEvent += onInterstitialDismissedEvent;
			MoPubManager.onInterstitialExpiredEvent += onInterstitialExpiredEvent;
		}

		public void RemoveAdEvent()
		{
			MoPubManager.onInterstitialLoadedEvent -= onInterstitialLoadedEvent;
			MoPubManager.onInterstitialFailedEvent -= onInterstitialFailedEvent;
			MoPubManager.onInterstitialShownEvent -= onInterstitialShownEvent;
			MoPubManager.onInterstitialClickedEvent -= onInterstitialClickedEvent;
			MoPubManager.onInterstitialDismissedEvent -= onInterstitialDismissedEvent;
			MoPubManager.onInterstitialExpiredEvent -= onInterstitialExpiredEvent;
		}

        public void RemoveCallback()
        {
            _callbackAdFinished = null;
        }

        private void onInterstitialLoadedEvent(string adUnitId)
        {
            _isAdLoaded = true;
			Debug.Log ("onInterstitialLoadedEvent: " + adUnitId);
		}

		private void onInterstitialFailedEvent(string errorMsg)
		{
            _isAdLoaded = false;
			Debug.Log ("onInterstitialFailedEvent: " + errorMsg);
            // A failed ad also runs the callback, so the caller continues as if the ad had
            // finished. It is cleared first, so a later failure cannot run it again.
            UnityAction callbackAdFinished = _callbackAdFinished;
            RemoveCallback();
            if (callbackAdFinished != null)
                callbackAdFinished();
		}

		private void onInterstitialShownEvent(string adUnitId)
		{
            Debug.Log ("onInterstitialShownEvent: " + adUnitId);
									
			// Each shown ad is reported through ConnectionManager with the current song id.
			ConnectionManager.Instance.SendAdViewed (GameManager.Instance.CurrentSongID);
		}

		private void onInterstitialClickedEvent(string adUnitId)
		{
            Debug.Log ("onInterstitialClickedEvent: " + adUnitId);
		}

		private void onInterstitialDismissedEvent(string adUnitId)
		{
			Debug.Log ("onInterstitialDismissedEvent: " + adUnitId);

			// The duration comes from the timer started in _ShowInterstitialAd and is sent with
			// the finish event.
			int duration = _adCounterTimer.GetTimer();
			DNAManager.Instance.SendGameAdFinished("provider", "Display_Video", duration, 0);
			_adCounterTimer = null;
           
            // Same clear-then-run order as the failure handler, so a later event cannot run this
            // callback again.
            UnityAction callbackAdFinished = _callbackAdFinished;
            RemoveCallback();
            if (callbackAdFinished != null)
                callbackAdFinished();
        }

		private void onInterstitialExpiredEvent(string adUnitId)
		{
			Debug.Log ("onInterstitialExpiredEvent: " + adUnitId);
		}
	
		#endregion
	}
	
}
