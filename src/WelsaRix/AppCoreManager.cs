using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using uPromise;
using Localization;

namespace WelsaRix
{
	/// <summary>
	/// The start of the app, on the scene's root object: creates the managers and initialises them
	/// in the order their uses need, runs them once a frame, tells them of pause, quit and
	/// destruction, and keeps the promises that must settle within a time-out.
	/// </summary>
	public class AppCoreManager : MonoBehaviour
	{
		private static AppCoreManager s_instance;
		private List<Manager> _managers;
		private readonly Dictionary<Deferred, KeyValuePair<string, float>> _timeouts = new Dictionary<Deferred, KeyValuePair<string, float>>();

		public static AppCoreManager Instance
		{
			get { return s_instance; }
		}

		private void Awake()
		{
			s_instance = this;
			// EventManager before any part registers; JDCZlibWrapper before any frame is sent;
			// DatasManager before the parts that read saved data; UIManager last, as it shows the
			// first view, which uses the others.
			_managers = new List<Manager>
			{
				new EventManager(),
				new JDCZlibWrapper(),
				new LocalizationManager(),
				new AudioManagerScript(),
				new FPSManager(),
				new DatasManager(),
				new LastDancePlayerData(),
				new DownloadContentManager(),
				new DownloadManager(),
				new ResourceManager(),
				new AvatarPlayerData(),
				new SongData(),
				new ConnectionManager(),
				new WSManager(),
				new DNAManager(),
				new GameManager(),
				new MasterNetManager(),
				new RegenManager(),
				new JDCScoringManager(),
				new IAPManager(),
				new ShopManager(),
				new AdManager(),
				new TrackingManager(),
				new FirstPartyManager(),
				new DeepLinkManager(),
				new NotificationManager(),
				new DynamicPopUpManager(),
				new UIManager(),
			};
			foreach (Manager manager in _managers)
			{
				manager.Init();
				Debug.Log("AppCoreManager: " + manager.GetType().Name + " initialised");
			}
		}

		private void Update()
		{
			foreach (Manager manager in _managers)
				manager.Run();

			foreach (var pair in _timeouts.Where(p => p.Value.Value <= Time.realtimeSinceStartup).ToList())
			{
				_timeouts.Remove(pair.Key);
				Debug.Log("AppCoreManager: promise " + pair.Value.Key + " timed out");
				pair.Key.Reject();
			}
		}

		private void OnApplicationPause(bool pause)
		{
			foreach (Manager manager in _managers)
				manager.OnAppPause(pause);
		}

		private void OnApplicationQuit()
		{
			foreach (Manager manager in _managers)
				manager.OnAppQuit();
		}

		private void OnDestroy()
		{
			foreach (Manager manager in _managers)
				manager.OnDelete();
			if (s_instance == this)
				s_instance = null;
		}

		/// <summary>A promise rejected when it is not settled within timeout seconds.</summary>
		public Deferred CreatePromise(float timeout, string id)
		{
			return _Track(new Deferred(), timeout, id);
		}

		public Deferred<T> CreatePromise<T>(float timeout, string id)
		{
			return (Deferred<T>)_Track(new Deferred<T>(), timeout, id);
		}

		/// <summary>A promise resolved at once with a new T whose success flag is the one given.</summary>
		public Deferred<T> CreatePromise<T>(bool success) where T : new()
		{
			T value = new T();
			var flag = typeof(T).GetField("success");
			if (flag != null)
				flag.SetValue(value, success);
			var defer = new Deferred<T>();
			defer.Resolve(value);
			return defer;
		}

		public void ResolvePromise<T>(Deferred defer, T value, string id, UnityAction beforeResolve = null)
		{
			if (!_Settle(defer, id))
				return;
			if (beforeResolve != null)
				beforeResolve();
			((Deferred<T>)defer).Resolve(value);
		}

		public void ResolvePromise(Deferred defer, string id, UnityAction beforeResolve = null)
		{
			if (!_Settle(defer, id))
				return;
			if (beforeResolve != null)
				beforeResolve();
			defer.Resolve();
		}

		public void RejectPromise(Deferred defer)
		{
			RemovePromiseTimeout(defer);
			defer.Reject();
		}

		public void RemovePromiseTimeout(Deferred defer)
		{
			_timeouts.Remove(defer);
		}

		private Deferred _Track(Deferred defer, float timeout, string id)
		{
			_timeouts[defer] = new KeyValuePair<string, float>(id, Time.realtimeSinceStartup + timeout);
			return defer;
		}

		/// <summary>False, and nothing is run, when the promise has already settled.</summary>
		private bool _Settle(Deferred defer, string id)
		{
			RemovePromiseTimeout(defer);
			if (defer.Promise.State == PromiseState.Pending)
				return true;
			Debug.Log("AppCoreManager: promise " + id + " already settled");
			return false;
		}
	}
}
