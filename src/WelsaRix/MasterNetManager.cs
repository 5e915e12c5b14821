using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using uPromise;
using Localization;
using FuncID = WelsaRix.ConnectionManager.FuncID;

namespace WelsaRix
{
	/// <summary>
	/// Drives the game server link: connects ConnectionManager, says hello once connected and then
	/// loads the catalogue, reconnects when the link drops, and watches the requests that wait for
	/// an answer (a request not answered in time prompts an error and a reconnection).
	/// </summary>
	public class MasterNetManager : Manager
	{
		/// <summary>The parts of the boot that are done; a reboot clears the ones to do again.</summary>
		[Flags]
		public enum States
		{
			ConnectedGameServer = 1,
			SongsCatsJsonDownloaded = 2
		}

		/// <summary>"host:port" or "host": the game server to use instead of the one the code names.</summary>
		public const string GameServerSetting = "WELSARIX_GAME_SERVER";

		private const float _reconnectDelay = 3f;
		private const float _connectTimeOut = 20f;
		private const float _requestTimeOut = 15f;
		private const float _purchaseTimeOut = 60f;

		private static MasterNetManager s_instance;

		private string _host;
		private int _port;
		private States _states;
		private bool _connecting;
		private float _connectTime;
		private float _reconnectTime = -1f;
		private bool _roomJoined;
		/// <summary>A room whose join was cut short (link lost or no answer), joined again after the next sync.</summary>
		private long _roomToJoin;
		private bool _errorPrompted;
		private bool _iapInitDone;
		private readonly Dictionary<FuncID, float> _timers = new Dictionary<FuncID, float>();

		public static MasterNetManager Instance
		{
			get { return s_instance; }
		}

		public bool _RoomJoined
		{
			get { return _roomJoined; }
			set { _roomJoined = value; }
		}

		public override void Init()
		{
			s_instance = this;
			EventManager events = EventManager.Instance;
			events.RegisterEvent(this, EventSignal.Connected, _OnConnected);
			events.RegisterEvent(this, EventSignal.Disconnected, _OnDisconnected);
			events.RegisterEvent(this, EventSignal.RoomWrong, _OnRoomWrong);
			events.RegisterEvent(this, EventSignal.PlayerKicked, _OnPlayerKicked);
		}

		public override void Run()
		{
			float now = Time.realtimeSinceStartup;
			foreach (var timer in _timers.Where(t => t.Value <= now).ToList())
			{
				_timers.Remove(timer.Key);
				Debug.Log("MasterNetManager: no answer to " + timer.Key + " in time");
				if (timer.Key == FuncID.joinRoom)
					_roomToJoin = AppCoreDatas.Instance.PendingRoomNumber;
				PromptErrorPopupAndTryAgain();
			}

			if (_host == null)
				return;
			if (_connecting && now - _connectTime > _connectTimeOut)
			{
				Debug.Log("MasterNetManager: connection to " + _host + ":" + _port + " not made in time");
				_connecting = false;
			}
			if (_reconnectTime >= 0f && now >= _reconnectTime)
			{
				_Connect();
			}
			else if (_reconnectTime < 0f && !_connecting && !ConnectionManager.Instance.Connected)
			{
				_LinkLost();
			}
		}

		public override void OnDelete()
		{
			EventManager.Instance.UnregisterEvent(this);
			_host = null;
			if (s_instance == this)
				s_instance = null;
		}

		#region Connection

		/// <summary>
		/// Connects to the game server; the setting WELSARIX_GAME_SERVER replaces the host (and port)
		/// given. Once the link is up and the catalogue loaded, HomeView is told at once.
		/// </summary>
		public void ConnectToJDNS(string host, int port)
		{
			string setting = Environment.GetEnvironmentVariable(GameServerSetting);
			if (!string.IsNullOrEmpty(setting))
			{
				int colon = setting.LastIndexOf(':');
				int settingPort;
				if (colon > 0 && int.TryParse(setting.Substring(colon + 1), out settingPort))
				{
					host = setting.Substring(0, colon);
					port = settingPort;
				}
				else
				{
					host = setting;
				}
			}
			_host = host;
			_port = port;

			if ((_states & (States.ConnectedGameServer | States.SongsCatsJsonDownloaded)) == (States.ConnectedGameServer | States.SongsCatsJsonDownloaded))
			{
				_ShowConnected();
			}
			else if (!_connecting && !ConnectionManager.Instance.Connected)
			{
				_Connect();
			}
		}

		private void _Connect()
		{
			_reconnectTime = -1f;
			_connecting = true;
			_connectTime = Time.realtimeSinceStartup;
			Debug.Log("MasterNetManager: connect to " + _host + ":" + _port);
			ConnectionManager cm = ConnectionManager.Instance;
			// A socket connects once: any earlier one is closed first.
			cm.Disconnect();
			cm.host = _host;
			cm.port = _port;
			cm.Connect();
		}

		private void _OnConnected(object data)
		{
			_connecting = false;
			if (((ConnectedInfo)data).result == false)
			{
				_LinkLost();
				return;
			}

			ConnectionManager cm = ConnectionManager.Instance;
			// The ping watchdog counts from the connection.
			cm.SetPingTime();
			cm.SendHelloObject(AppCoreDatas.Instance.PlayerID, FirstPartyManager.Instance.GetGameCenterUserID)
			.Then((string api) =>
			{
				_states |= States.ConnectedGameServer;
				EventManager.Instance.SendEvent(EventSignal.DataDownloadingStart);
				return SongData.Instance.InitSongData(api);
			})
			.Then(() =>
			{
				_states |= States.SongsCatsJsonDownloaded;
				_ShowConnected();
				// The store's offers and prices, for the shop.
				CheckIAPInit();
			})
			.Fail(() =>
			{
				Debug.Log("MasterNetManager: hello or catalogue failed");
				PromptErrorPopupAndTryAgain();
			});
		}

		/// <summary>The Disconnected event: also sent to ask for a new connection (a new sign-in).</summary>
		private void _OnDisconnected(object data)
		{
			ConnectionManager.Instance.Disconnect();
			if (_host != null)
				_LinkLost();
		}

		/// <summary>The link is down: the requests in flight are dropped and a reconnection planned.</summary>
		private void _LinkLost()
		{
			_connecting = false;
			_states &= ~States.ConnectedGameServer;
			if (_timers.ContainsKey(FuncID.joinRoom))
				_roomToJoin = AppCoreDatas.Instance.PendingRoomNumber;
			_timers.Clear();
			_reconnectTime = Time.realtimeSinceStartup + _reconnectDelay;
			Debug.Log("MasterNetManager: link lost, reconnect in " + _reconnectDelay + " s");
			UIManager.Instance.GetController<HomeView>(ControllerViewID.HomeView).SetAsUnconnected();
		}

		private void _ShowConnected()
		{
			UIManager uim = UIManager.Instance;
			if (uim.CurrentPage == ControllerViewID.HomeView)
				uim.GetController<HomeView>(ControllerViewID.HomeView).OnPreShowConnected();
		}

		/// <summary>Clears the states given (the parts to do again) and goes back to the home screen if asked.</summary>
		public void ManageReboot(States states, bool backToHome)
		{
			Debug.Log("MasterNetManager: reboot " + states);
			_states &= ~states;
			if ((states & States.ConnectedGameServer) != 0)
			{
				ConnectionManager.Instance.Disconnect();
				_LinkLost();
			}
			if (backToHome)
				UIManager.Instance.ShowView(ControllerViewID.HomeView);
		}

		/// <summary>An error popup whose button connects again.</summary>
		public static void PromptErrorPopupAndTryAgain()
		{
			MasterNetManager master = Instance;
			if (master._errorPrompted)
				return;
			master._errorPrompted = true;

			UIManager uim = UIManager.Instance;
			LocalizationManager loc = LocalizationManager.Instance;
			MetaPopup popup = uim.GetController<MetaPopup>(ControllerViewID.MetaPopup);
			popup.SetNetworkErrorPopup(loc.GetLocalizedString(3432), () =>
			{
				master._errorPrompted = false;
				uim.HideView(popup);
				master.ManageReboot(States.ConnectedGameServer, false);
			}, string.Empty, loc.GetLocalizedString(2657));
			uim.ShowView(popup);
		}
		#endregion

		#region Requests waiting for an answer

		public void RegisterTimer(FuncID id)
		{
			bool purchase = id == FuncID.googleValidatePurchase || id == FuncID.appleValidatePurchase;
			_timers[id] = Time.realtimeSinceStartup + (purchase ? _purchaseTimeOut : _requestTimeOut);
		}

		public void StopTimer(FuncID id)
		{
			_timers.Remove(id);
		}
		#endregion

		#region Rooms

		public void ManageAutoPairing()
		{
			ConnectionManager.Instance.ManageAutoPairing();
		}

		/// <summary>After the clock sync, out of a room: a join cut short is asked again.</summary>
		public void _JoinRoom()
		{
			if (_roomToJoin == 0)
				return;
			long room = _roomToJoin;
			_roomToJoin = 0;
			Debug.Log("MasterNetManager: join room " + room + " again");
			ConnectionManager.Instance.SendCheckRoomController(room);
		}

		/// <summary>A join is over: the loading view goes, or else the home screen shows.</summary>
		public void _HideLoadingViewOrShowHomeView()
		{
			StopTimer(FuncID.joinRoom);
			UIManager uim = UIManager.Instance;
			if (uim.GetController(ControllerViewID.LoadingView).IsShowed)
				uim.HideView(ControllerViewID.LoadingView);
			else if (uim.CurrentPage != ControllerViewID.HomeView)
				uim.ShowView(ControllerViewID.HomeView);
		}

		/// <summary>The join is refused: answered, so its timer stops (the pairing view tells the player).</summary>
		private void _OnRoomWrong(object data)
		{
			StopTimer(FuncID.joinRoom);
		}
		#endregion

		/// <summary>Resolves once the store is initialised (at once when it already is).</summary>
		public Promise<bool> CheckIAPInit()
		{
			var defer = new Deferred<bool>();
			if (_iapInitDone)
			{
				defer.Resolve(true);
			}
			else
			{
				IAPManager.Instance.InitPurchasing()
				.Then(() =>
				{
					_iapInitDone = true;
					defer.Resolve(true);
				})
				.Fail(() => defer.Reject());
			}
			return defer.Promise;
		}

		/// <summary>Kicked out of the room, or the room closed: back to the unpaired screens, and the player is told.</summary>
		private void _OnPlayerKicked(object data)
		{
			UIManager uim = UIManager.Instance;
			uim.ResetPlayerLeaveRoom();
			MetaPopup popup = uim.GetController<MetaPopup>(ControllerViewID.MetaPopup);
			popup.SetOneButtonPopup(LocalizationManager.Instance.GetLocalizedString(((PlayerKicked)data).roomClosed ? 9209 : 9208));
			uim.ShowView(popup);
		}

		#region Maintenance
		// The next maintenance window, as the game server announces it in hello (null: none).
		private Maintenance _maintenance;
		private bool _maintenanceTimerOn;

		/// <summary>Keeps the maintenance window announced; the cover flow checks it when next shown.</summary>
		public void SetMaintenance(Maintenance maintenance)
		{
			_maintenance = maintenance != null && maintenance.end > 0 ? maintenance : null;
			UIManager.Instance.GetController<CoverFlowView>(ControllerViewID.CoverFlowView).CheckMaintenance = _maintenance != null;
		}

		/// <summary>A time of the game server (milliseconds since 1970, UTC).</summary>
		private static DateTime _ServerDate(double milliseconds)
		{
			return AppCoreDatas.ConvertUnixTimeStamp(milliseconds / 1000);
		}

		/// <summary>Gives the maintenance known (null: none) and whether it is going on now.</summary>
		public void ManageMaintenance(UnityAction<object, bool> onResult)
		{
			DateTime now = DateTime.UtcNow;
			if (_maintenance == null || now >= _ServerDate(_maintenance.end))
				onResult(null, false);
			else
				onResult(_maintenance, now >= _ServerDate(_maintenance.start));
		}

		/// <summary>Starts (or stops) the countdown to the next maintenance.</summary>
		public void RefreshMaintenanceNotifTimer(bool stop)
		{
			_maintenanceTimerOn = !stop && _maintenance != null;
			if (_maintenanceTimerOn)
				Debug.Log("MasterNetManager: maintenance from " + _ServerDate(_maintenance.start).ToLocalTime() + " to " + _ServerDate(_maintenance.end).ToLocalTime() + ", counting down");
		}

		/// <summary>
		/// True while a countdown to a maintenance runs, with the time left (hh:mm:ss). When it
		/// reaches the start, the countdown stops and the home screen shows the maintenance.
		/// </summary>
		public bool IsRefreshingMaintNotifTimer(ref string timeLeft)
		{
			if (!_maintenanceTimerOn)
				return false;
			TimeSpan left = _ServerDate(_maintenance.start) - DateTime.UtcNow;
			if (left > TimeSpan.Zero)
			{
				timeLeft = left.ToString(@"hh\:mm\:ss");
				return true;
			}
			_maintenanceTimerOn = false;
			Debug.Log("MasterNetManager: the maintenance begins");
			UIManager uim = UIManager.Instance;
			HomeView homeView = uim.GetController<HomeView>(ControllerViewID.HomeView);
			homeView.DisplayCheckMaintenance = true;
			uim.ShowView(homeView);
			return false;
		}

		/// <summary>Shows the popup of the maintenance going on, if any.</summary>
		public void ManageCurrentMaintenancePopup()
		{
			ManageMaintenance((maintenance, thereIsMaint) =>
			{
				if (!thereIsMaint)
					return;
				UIManager uim = UIManager.Instance;
				// While it goes on, each showing of the cover flow checks it again.
				uim.GetController<CoverFlowView>(ControllerViewID.CoverFlowView).CheckMaintenance = true;
				MetaPopup popup = uim.GetController<MetaPopup>(ControllerViewID.MetaPopup);
				var end = new List<object> { _ServerDate(_maintenance.end).ToLocalTime().ToShortTimeString() };
				popup.SetOneButtonPopup(LocalizationManager.Instance.GetLocalizedString(9210, end));
				uim.ShowView(popup);
			});
		}
		#endregion
	}
}
