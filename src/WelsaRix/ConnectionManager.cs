/*
 * Keeps one TCP connection to a game server and turns it into JSON request and reply traffic for
 * the rest of the app. A background thread reads bytes, rebuilds framed messages through the
 * stream reader and queues them under a lock. Run, called each frame, drains that queue on the
 * main thread and routes each message by its "func" value to a handler registered in Init. Send
 * methods build JSON and write it straight to the socket; calls that expect an answer also push a
 * deferred under the request's id, so the matching handler can resolve or reject it. Ping times
 * drive a watchdog that reconnects or reboots after a long silence, and room, pairing, purchase
 * and consent replies update shared app data and raise events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UnityEngine;
using uPromise;
using UnityEngine.Events;
using System.Net.Sockets;
using Localization;
using Newtonsoft.Json;
using System.Text;

namespace WelsaRix
{
	/// <summary>
	/// Init must run first: it sets the singleton, prepares the stream reader and fills the
	/// response map. Connect then opens the socket, and Run must be called regularly on the main
	/// thread for any reply to be handled.
	/// </summary>
	public class ConnectionManager : Manager
	{
		#region PublicAttributs

		/// <summary>
		/// Read by Connect, both for the DNS address-family lookup and for BeginConnect, so a
		/// change takes effect on the next Connect.
		/// </summary>
		public string host;
		public int   port;

		#endregion

		/// <summary>
		/// Used by ReplaceAppVersionInGameServerURL in place of the app version when that version
		/// reads "0.0.0".
		/// </summary>
		private const string _gameServerDebugVersion = "211" ;
		/// <summary>
		/// Token searched for in a server URL and replaced by ReplaceAppVersionInGameServerURL.
		/// </summary>
		public const string versionFindAndReplace = "versionNumber";

		#region Network

		/// <summary>
		/// The size of the receiving buffer.
		/// </summary>
		public const int BUFFER_SIZE = 1000;

		/// <summary>
		/// The buffer used to receive data from the alloted socket connection.
		/// </summary>
		public byte[] buffer = new byte[BUFFER_SIZE];
		/// <summary>
		/// Holds bytes across reads until whole messages can be parsed. It starts at one byte,
		/// grows by doubling in _MergeToCurrentBuffer and never shrinks. Only the receive-thread
		/// methods touch it.
		/// </summary>
		private byte[] _currentBuffer = new byte[1];
		/// <summary>
		/// Count of valid bytes at the front of _currentBuffer; the rest of the array is spare
		/// capacity.
		/// </summary>
		private int _currentBufferSize;

		/// <summary>
		/// Frames outgoing strings and splits incoming bytes into messages; its init call is made
		/// in Init.
		/// </summary>
		private JDCStreamReader _streamReader = new JDCStreamReader();
		/// <summary>
		/// Realtime stamp of the last server ping. Because it starts at 0, the watchdog counts from
		/// app start until the first ping arrives.
		/// </summary>
		private float _lastPingTime = 0;
		/// <summary>
		/// Background reader, started after a successful connect and aborted in Disconnect.
		/// </summary>
		private System.Threading.Thread _receiveThread;
		/// <summary>
		/// Null until Connect and again after Disconnect; Connected and _SendMsg both check for
		/// that.
		/// </summary>
		private TcpClient _tcp;

		#region Utility

		/// <summary>
		/// functions to send / treat the messages.
		/// </summary>
		private object _queueLock = new object();
		/// <summary>
		/// Written from background threads under _queueLock and drained into _executingEvents by
		/// the main thread.
		/// </summary>
		private Queue<MessageData> _queuedEvents = new Queue<MessageData>();
		/// <summary>
		/// Main-thread copy of the batch being dispatched, so handlers run without holding the lock
		/// and any new arrivals wait for the next Run.
		/// </summary>
		private Queue<MessageData> _executingEvents = new Queue<MessageData>();

		#endregion

		#region Messages functionalities

		/// <summary>
		/// Last screen id from the dancer card; _OnSuggestedRoom compares it with the saved one to
		/// decide whether to auto pair.
		/// </summary>
		private string _screenID = string.Empty;
		/// <summary>
		/// Room the server suggested for auto pairing; set there and cleared to 0 on join, kick or
		/// leave.
		/// </summary>
		private long _suggestedRoomID = 0;
		/// <summary>
		/// True while an auto-pair attempt is in flight. The room-controller, join and
		/// player-joined replies then log the outcome as auto pairing and reset it.
		/// </summary>
		private bool _tryAutoPair = false;
		/// <summary>
		/// Set at the end of the first processed hello callback and never reset in this class; it
		/// gates the once-only actions.
		/// </summary>
		private bool _helloDone;
		/// <summary>
		/// One-shot action that replaces the normal GDPR/COPPA handling on the next hello and is
		/// then cleared.
		/// </summary>
		private UnityAction<Dancercard> _recoGpgProcess;
		/// <summary>
		/// Register-for-auto-pairing sends left in the current round; ManageAutoPairing resets it
		/// to 3 and StopCallingForAutoPairing sets it to 0.
		/// </summary>
		private int _callForAutoPairingCount = 3;
		/// <summary>
		/// Delay in seconds before auto pairing is retried when the server suggests no room.
		/// </summary>
		private int _callingForAutoPairingRetryTime = 3;
		/// <summary>
		/// Master switch for auto pairing. Kicks and leaving a room turn it off; it comes back on
		/// when this player joins a room outside a song, an ad or a tutorial.
		/// </summary>
		private bool _allowAutoPairing = true;
		/// <summary>
		/// Popup names mapped to values; each dancer-card reply replaces the whole dictionary.
		/// </summary>
		private Dictionary<string, long> _seenPopupList = new Dictionary<string, long>();

		// Message signal strings
		private const string FUNC_TYPE = "type";
		private const string FUNC_CONTENT = "content";

		private const string PREFS_ROOM_NUMBER = "SuggestedRoomNumber";
		private const string PREFS_SCREEN_ID = "SuggestedScreenID";

		/// <summary>
		/// Lets other code start or cancel the auto-pair outcome tracking kept in _tryAutoPair.
		/// </summary>
		public bool _TryAutoPair
		{
			set { _tryAutoPair = value; }
			get {return _tryAutoPair;}
		}

		/// <summary>
		/// Write-only; the action set here runs once inside the next hello's consent step and is
		/// then dropped.
		/// </summary>
		public UnityAction<Dancercard> RecoGpgProcess
		{
			set { _recoGpgProcess = value; }
		}

		#region FuncID
		/// <summary>
		/// Member names go over the wire as text through ToString(): as the outgoing "func" value
		/// and as keys of the response and promise maps. Renaming or recasing a member therefore
		/// changes the protocol.
		/// </summary>
		public enum FuncID
		{
			protocolVersion,
			func,
			sync,
			ping,
			pong,
			keepalive,

			countdownStarted,

			hello,
			getDancerCard,
			updateDancercard,
			updateDancerCard,
			registerForAutoPairing,

			suggestedRoom,
			checkRoomController,
			roomController,
			joinRoom,
			playerJoined,
			controllerChanged,
			otherPlayerJoined,
			roomClosed,
			playerKicked,
			otherPlayerKicked,
			leaveRoom,
			otherPlayerLeft,
			updatePayedForExpiration,
			navContinue,
			navRest,

			selectCoach,
			coachSelected,
			discardGhosts,
			getPreviewVideo,
			previewVideo,

			favoritesUpdated,
			addSongToFavorites,
			removeSongFromFavorites,

			racetrackColorUpdated,

			selectSong,
			songSelection,
			songSelected,
			deselectSong,
			songDeselected,

			songLaunch,
			songStart,
			tutorialStarted,
			stopSong,
			songAborted,

			songEnd,

			getSongsPrice,
			getCategories,
			virtualPayPerPlayPurchase,
			virtualPurchase,
			appleValidatePurchase,
			googleValidatePurchase,
			purchaseValid,
			purchaseInvalid,
			updateCoinRegenStatus,

			playerScoredPhone,
			playerEndScore,

			authenticate,
			registerDeviceToHouston,
			registeredDeviceToHouston,
			popupDisplayedOnClient,
			getInGameMessages,
			adViewed,

			setGDPRFields,
			setCOPPAFields,
			getGDPRFields,

			setCountry,

			crashServer,

			videoDelay,

			bufferStart,
			bufferEnd,

			notifyData,
			getPromos,

			clientSyncCompleted,
			adStarted,
			tutorialEnded,

			updateDnaData,

			cheatCoinRegen
		};
		#endregion

		/// <summary>
		/// GetInternetConnectionType returns only the first three of these; it never returns None.
		/// </summary>
		public enum InternetCnnectionType
		{
			WiFi,
			MobileDatas,
			NotConnected,
			None
		};

		/// <summary>
		/// Every handler receives the whole raw JSON message, "func" key included, not just a
		/// payload.
		/// </summary>
		private delegate void ResponseFunc(string json);

		/// <summary>
		/// Maps a "func" string to its handler. It is filled once in Init, and a later registration
		/// for the same signal replaces the earlier one.
		/// </summary>
		private Dictionary<string, ResponseFunc> _responseMap = new Dictionary<string, ResponseFunc>();
		/// <summary>
		/// Pending deferreds per request id. With a stack per id, several outstanding requests with
		/// the same id are answered newest first; an id's entry is removed once its stack is empty.
		/// </summary>
		private Dictionary<string, Stack<Deferred>> _responseDefered = new Dictionary<string, Stack<Deferred>>();

		/// <summary>
		/// When true, _ManageDeconnection skips the ping watchdog entirely.
		/// </summary>
		private bool _disablePingTimeCheck;
		public bool DisablePingTimeCheck
		{
			get { return _disablePingTimeCheck; }
			set { _disablePingTimeCheck = value; }
		}
		#endregion

		#endregion

		#region Maintenance
		/// The maximum time in seconds tolerated before the connection is dropped.
		public const float maxBackgroundTime = 120;

		/// <summary>
		/// Singleton pattern.
		/// </summary>
		private static ConnectionManager s_instance;

		#region AppStateCalls
		private const string CSTS_ID = "YOUR_CSTS_ID";
		#endregion

		#region QRCoderAccess
		public long t1, t2, t3, t4, t5;
		private bool _isElligibleCompensation;
		private CompensationInfo _compensationInfo = null;
		public bool IsElligibleCompensation {get {return _isElligibleCompensation;}}
		#endregion

		/// <summary>
		/// Preferred address family passed to _GetHostFamily; Connect asks for IPv6.
		/// </summary>
		private enum ADDRESSFAM { IPv4, IPv6 };

		#endregion

		#region Public Functions

		/// <summary>
		/// Gets the singleton instance of this class.
		/// </summary>
		public static ConnectionManager Instance
		{
			// Null before Init and again after OnDelete of the registered instance.
			get
			{
				return s_instance;
			}
		}

		/// <summary>
		/// Same flag as _allowAutoPairing; setting it to false makes ManageAutoPairing and any
		/// scheduled retry do nothing.
		/// </summary>
		public bool AutoPairing
		{
			get
			{
				return _allowAutoPairing;
			}

			set
			{
				_allowAutoPairing = value;
			}
		}

		public bool HelloDone
		{
			get
			{
				return _helloDone;
			}
		}

		/// <summary>
		/// Gets if the tcp client has been started and successfully connected.
		/// </summary>
		public bool Connected
		{
			get
			{
				// TcpClient.Connected reflects the last socket operation, so it can stay true for
				// a while after the peer has gone.
				return _tcp != null && _tcp.Connected;
			}
		}

		public override void Init()
		{

			// A second instance returns here without preparing its reader or handlers, and the
			// first stays the singleton.
			if (s_instance != null)
			{
				return;
			}

			s_instance = this;
			// The reader must be ready before the receive thread or any send uses it.
			_streamReader.init();
			_RegisterResponses();
		}

		public override void Run()
		{
			// Events are dispatched before the watchdog runs, so a ping handled in this frame has
			// already updated _lastPingTime when silence is checked.
			_ManageEvents();
			_ManageDeconnection();
		}

		/// <summary>
		/// Start our connection.
		/// </summary>
		public void Connect()
		{

			try
			{
				// An existing client is reused, so calling Connect again without Disconnect
				// retries on the same client.
				if (_tcp == null)
				{
					Debug.Log("ConnectionManager: Create tcp client ...");
					// The address family comes from a blocking DNS lookup of host that prefers
					// IPv6. The client has to be created with the family its connect will use.
					_tcp = new TcpClient (_GetHostFamily (host, ADDRESSFAM.IPv6));

					// Turns off Nagle batching so small JSON messages are sent immediately.
					_tcp.NoDelay = true;
				}
				Debug.Log("ConnectionManager: ... and connect");
				// Asynchronous: the result reaches _ConnectCallback on another thread, and this
				// method returns before the connection exists.
				_tcp.BeginConnect(host, port, _ConnectCallback, _tcp);
			}
			catch (Exception e)
			{
				// Errors here are only logged; no Connected or Disconnected event is raised for
				// them.
				Debug.LogError("ConnectionManager: Connect exception : " + e.ToString());
			}
		}

		/// <summary>
		/// Disconnects from the service.
		/// </summary>
		public void Disconnect()
		{
			StopCallingForAutoPairing();
			MasterNetManager.Instance._RoomJoined = false;
			if (_receiveThread != null)
			{
				_receiveThread.Abort();
				_receiveThread = null;
			}

			if (_tcp != null)
			{
				_tcp.Close();
				_tcp = null;
			}

			AppCoreDatas.Instance.roomNumber = 0;

			_Clear();
			Debug.Log("ConnectionManager: Disconnect");
		}

		public override void OnDelete()
		{
			Debug.Log("in connectionmanager OnDelete");
			if (s_instance == this)
				s_instance = null;
			Disconnect();
		}
		#endregion

		#region Network Callback
		/// <summary>
		/// A connection has been completed.
		/// </summary>
		private void _ConnectCallback(IAsyncResult ar)
		{

			// Runs on a thread-pool thread, so it must not touch Unity objects and reports only
			// through the locked queue.
			var connection = (TcpClient)ar.AsyncState;

			try
			{
				// The result is queued as {"result": true or false} before EndConnect, so the main
				// thread gets a Connected event even when the attempt failed.
				var json = new LitJson.JsonData();
				json["result"] = connection.Connected;
				_QueueFunctionalEvent(MessageType.CONNECT_HANDLER, json.ToJson());

				if (connection.Connected)
				{
					Debug.Log("ConnectionManager: Connect Success");
					// EndConnect completes the async call and rethrows any connect error, which
					// the catch below only logs; in that case no reader thread is started.
					connection.EndConnect(ar);
					// Reading begins only after EndConnect has succeeded; there is one reader
					// thread per connection.
					_receiveThread = new System.Threading.Thread(new System.Threading.ThreadStart(_ReceiveDataThread));
					_receiveThread.Start();
				}
				else
				{
					Debug.LogError("ConnectionManager: Connect Error");
					// EndConnect is still called after a failure to finish the async operation;
					// any exception it throws lands in the catch.
					connection.EndConnect(ar);
				}

			}
			catch (Exception e)
			{
				Debug.Log("ConnectionManager: connect callback exception : " + e.ToString());
			}
		}

		/// <summary>
		/// Send a message through the tcp connection.
		/// </summary>
		/// <param name="rawMessageBody">Message content.</param>
		private void _SendMsg(string rawMessageBody)
		{
			try
			{
				// A null client means the connection was never opened or has already been
				// disconnected.
				if (_tcp != null && _tcp.Connected == true)
				{
					byte[] sendMessage = _streamReader.makeReadableMessage(rawMessageBody);
					// Fire-and-forget write with no completion callback. Only exceptions thrown
					// right away reach the catch below. A message too big for a frame is not sent.
					if (sendMessage != null)
						_tcp.GetStream().BeginWrite(sendMessage, 0, sendMessage.Length, null, null);
				}
				else
				{
					Debug.LogError("ConnectionManager: send message error: " + (_tcp == null ? "tcp is null" : "not connected"));
				}
			}
			catch (Exception e)
			{
				Debug.LogError("ConnectionManager: send message exception: " + e);
				Debug.Log("in connectionmanager _SendMsg");
				// A write failure is treated as a lost connection: the socket is torn down and the
				// same Disconnected event as for a server drop is sent.
				Disconnect();
				EventManager.Instance.SendEvent(EventSignal.Disconnected, true);
			}
		}

		/// <summary>
		/// Used to retrieve data which is sent by the server.
		/// </summary>
		private void _ReceiveDataThread()
		{
			try
			{
				while (true)
				{
					// Read blocks until data arrives, the peer closes the connection or Disconnect
					// closes the socket.
					if (_tcp.GetStream().CanRead)
					{
						int bytes = 0;
						try
						{
							// Each read puts at most BUFFER_SIZE bytes into the shared buffer, so
							// a longer message is assembled over several reads in _currentBuffer.
							bytes = _tcp.GetStream().Read(buffer, 0, buffer.Length);
						}
						catch (Exception)
						{
							//try to read from server
							//<- thread only ends with a "SocketException" (blocking call canceled) when wifi connection is lost
							if (_tcp != null && _tcp.Connected == false)
							{
								// A disconnect is reported only when the client still exists and
								// is no longer connected. After Disconnect, _tcp is already null
								// and nothing is queued.
								_QueueFunctionalEvent(MessageType.DISCONNECT_FROM_SERVER, string.Empty);
							}

							// Abort raises ThreadAbortException, which the outer catch also sees
							// before the thread ends.
							System.Threading.Thread.CurrentThread.Abort();
							break;
						}

						// 0 bytes: the server closed the connection.
						if (bytes == 0)
						{
							// The loop exits and the thread ends; the client itself is closed only
							// by Disconnect.
							_QueueFunctionalEvent(MessageType.DISCONNECT_FROM_SERVER, string.Empty);
							break;
						}

						// Parsing always starts at 0 because _SetCurrentBuffer moved any leftover
						// partial message to the front after the previous read.
						int currentPos = 0;
						// Appends the new bytes after any leftover partial message.
						_MergeToCurrentBuffer(buffer, bytes);
						while (currentPos < _currentBufferSize)
						{

							int usedBytes;
							bool readMore;
							// Reads one framed message starting at currentPos and reports how many
							// bytes it used. When readMore is false, the remaining bytes are an
							// incomplete frame that needs more data.
							String message = _streamReader.messageParse(_currentBuffer, currentPos, _currentBufferSize, out usedBytes, out readMore);
							if (!readMore)
								break;

							currentPos += usedBytes;
							// An empty result has still advanced currentPos, so that frame is
							// skipped and parsing carries on after it.
							if (message == string.Empty)
							{
								Debug.LogError("ConnectionManager: message error");
								continue;
							}
							_QueueFunctionalEvent(MessageType.SERVER_MESSAGE, message);
						}

						// Keeps only the unconsumed tail. With 25 bytes buffered and one 20-byte
						// message parsed, currentPos is 20, and the last 5 bytes move to index 0
						// with a size of 5.
						_SetCurrentBuffer(_currentBuffer, currentPos, (_currentBufferSize - currentPos));

					}
					// Waits 16 ms between reads; dispatch to handlers happens only in Run in any
					// case.
					System.Threading.Thread.Sleep(16);
				}

			}
			catch (Exception e)
			{
				Debug.LogError("ConnectionManager: read exception : " + e);
				System.Threading.Thread.CurrentThread.Abort();
			}
		}

		/// <summary>
		/// Grows _currentBuffer to hold the held bytes plus the chunk, then appends. The needed
		/// size is computed from the whole chunk array, and the whole array is copied. The valid
		/// size grows by length only, so anything copied past length lies beyond _currentBufferSize
		/// and is overwritten later.
		/// </summary>
		private void _MergeToCurrentBuffer(byte[] chunk, int length)
		{
			int sizeNeeded = _currentBufferSize + chunk.Length;
			if (_currentBuffer.Length < sizeNeeded)
			{
				// Beyond this size the chunk is logged and discarded, and the buffer stays as it
				// was.
				if (sizeNeeded > 1000000000)  // Overflow Reading ... 
				{
					Debug.LogError("ConnectionManager: buffer size is " + sizeNeeded + ". That's impossible!");
					return;

				}
				// Doubles until large enough. With capacity 1, no bytes held and a 1000-byte
				// chunk, it tries 2, 4, 8 and so on and stops at 1024.
				int bufferSize = _currentBuffer.Length * 2; // Stream optimisation sizing
				while (bufferSize < sizeNeeded)
				{
					bufferSize *= 2;
				}

				var buffer = new byte[bufferSize];
				// Old contents go to the front of the new array, so existing offsets stay valid.
				_currentBuffer.CopyTo(buffer, 0);
				_currentBuffer = buffer;
			}

			chunk.CopyTo(_currentBuffer, _currentBufferSize);
			_currentBufferSize += length;

		}

		/// <summary>
		/// Array.Copy handles an overlapping copy within the same array, as in the receive loop, so
		/// the tail moves to the front correctly.
		/// </summary>
		private void _SetCurrentBuffer(byte[] buffer, int startIndex, int length)
		{
			Array.Copy(buffer, startIndex, _currentBuffer, 0, length);
			_currentBufferSize = length;
		}
		#endregion


		/// <summary>
		/// Drops queued and in-flight events and every pending deferred. Those deferreds are
		/// neither resolved nor rejected here.
		/// </summary>
		private void _Clear()
		{
			_queuedEvents.Clear();
			_executingEvents.Clear();
			_responseDefered.Clear();
		}

		#region Event Management

		/// <summary>
		/// Main-thread dispatch, in arrival order, of everything the background threads queued
		/// since the last call.
		/// </summary>
		private void _ManageEvents()
		{
			// The batch is moved under the lock once, so events queued while handlers run wait for
			// the next Run.
			_MoveQueuedEventsToExecuting();
			while (_executingEvents.Count > 0)
			{
				MessageData e = _executingEvents.Dequeue();
				switch (e.type)
				{
					case MessageType.CONNECT_HANDLER:
					{
						// The connect callback's {"result": ...} JSON becomes the payload of the
						// Connected event.
						var info = UnityEngine.JsonUtility.FromJson<ConnectedInfo>(e.json);
						EventManager.Instance.SendEvent(EventSignal.Connected, info);
						break;
					}

					case MessageType.SERVER_MESSAGE:
						{
							// The handler is chosen by the message's "func" value. A message
							// without one gives an empty signal, which has no handler and is only
							// logged.
							string signal = _GetFuncValue(e.json);
							_HandleResponse(signal, e.json);

							break;
						}

					case MessageType.SEND_TO_SEVER:
					{
						// Queued sends are written from the main thread like direct sends.
						_SendMsg(e.json);
						break;
					}

					case MessageType.DISCONNECT_FROM_SERVER:
						Debug.Log("ConnectionManager: DisConnectFromServer");
						EventManager.Instance.SendEvent(EventSignal.Disconnected, true);
						break;
				}
			}
		}

		/// <summary>
		/// Watchdog on server pings. If the last ping came at 100 s and it is now 250 s, diff is
		/// 150: above maxBackgroundTime but not above 240, so the client disconnects and reports
		/// it. At 350 s diff would be 250, and a full reboot is requested instead.
		/// </summary>
		private void _ManageDeconnection()
		{
			// No check is made while disconnected or while the check is disabled.
			if (_tcp == null || _tcp.Connected == false || DisablePingTimeCheck)
			{
				return;
			}
			float currentTime = Time.realtimeSinceStartup;
			float diff = currentTime - _lastPingTime;

			if (diff > 240f)  //4 minutes
			{
				Debug.Log("ConnectionManager: No ping since " + diff + " secs, we reboot");
				// Resetting the stamp stops the same silence from triggering again on the next
				// frame.
				_lastPingTime = currentTime;
				MasterNetManager.Instance.ManageReboot(MasterNetManager.States.ConnectedGameServer|MasterNetManager.States.SongsCatsJsonDownloaded, true);
			}
			else if (diff > maxBackgroundTime)
			{
				Debug.Log("ConnectionManager: No ping since " + diff + " secs, we reconnect");
				_lastPingTime = currentTime;
				Debug.Log("in connectionmanager _ManageDeconnection");
				Disconnect();
				EventManager.Instance.SendEvent(EventSignal.Disconnected, true);
			}
		}
		#endregion

		public override void OnAppPause(bool pauseStatus)
		{
			// Only the resume matters: on returning from the background, the silence is checked at
			// once instead of waiting for the next Run.
			if (pauseStatus) return;
			_ManageDeconnection();
		}

		#region Messages Utility

		/// <summary>
		/// Scans the raw text instead of parsing JSON. For {"func":"ping"} it finds "func" at index
		/// 1, skips its 6 characters to 7, finds the opening quote at 8 and the closing one at 13,
		/// and returns "ping". It takes the first "func" anywhere in the text, and an escaped quote
		/// inside the value ends it early.
		/// </summary>
		private string _GetFuncValue(string json)
		{
			int funcIndex = json.IndexOf("\"func\"");
			if (funcIndex != -1)
			{
				funcIndex += 6;

				int firstValueCharIndex = json.IndexOf("\"", funcIndex);
				if (firstValueCharIndex != -1)
				{
					firstValueCharIndex++;

					int lastValueCharIndex = json.IndexOf("\"", firstValueCharIndex);
					if (lastValueCharIndex != -1)
					{
						return json.Substring(firstValueCharIndex, lastValueCharIndex - firstValueCharIndex);
					}
				}
			}

			Debug.LogError("ConnectionManager: json error can't find func value");
			return string.Empty;
		}

		/// <summary>
		/// Handlers run synchronously on the main thread. An exception from one propagates out of
		/// Run, and the rest of the batch stays in _executingEvents for the next Run.
		/// </summary>
		private void _HandleResponse(string signal, string json)
		{
			ResponseFunc func;
			if (_responseMap.TryGetValue(signal, out func) == true)
			{
				Debug.Log("<color=magenta>ConnectionManager: response func " + signal.ToUpper() + "</color>");
				func(json);
			}
			else
			{
				Debug.Log("ConnectionManager: No response function for [" + signal + "]");
			}
		}
		#endregion

		/// <summary>
		/// FUNCTIONS QU NE TOUCHE PAS LES OBJETS UNITY OU TT CE QUI AFFECTE LE U.I
		/// </summary>

		#region FunctionnalEvent
		public void _QueueFunctionalEvent(MessageType type, string json)
		{
			// Public and callable from any thread; this lock-guarded queue is how background
			// threads hand data to the main thread.
			MessageData e = new MessageData();
			e.type = type;
			e.json = json;

			lock (_queueLock)
			{
				_queuedEvents.Enqueue(e);
			}
		}

		private void _MoveQueuedEventsToExecuting()
		{
			lock (_queueLock)
			{
				while (_queuedEvents.Count > 0)
				{
					MessageData e = _queuedEvents.Dequeue();
					_executingEvents.Enqueue(e);
				}
			}
		}
		#endregion

		/// <summary>
		/// Maps Unity reachability: carrier data becomes MobileDatas, local network becomes WiFi,
		/// and anything else becomes NotConnected.
		/// </summary>
		public static InternetCnnectionType GetInternetConnectionType()
		{
			switch (Application.internetReachability)
			{
				case NetworkReachability.ReachableViaCarrierDataNetwork: return InternetCnnectionType.MobileDatas;
				case NetworkReachability.ReachableViaLocalAreaNetwork: return InternetCnnectionType.WiFi;
				case NetworkReachability.NotReachable: default: return InternetCnnectionType.NotConnected;
			}
		}

		#region AutoPairing


		/// <summary>
		/// Starts a round of up to 3 register requests. Each null suggested-room reply retries
		/// after _callingForAutoPairingRetryTime seconds until the count runs out.
		/// </summary>
		public void ManageAutoPairing()
		{
			if (_allowAutoPairing == false)
				return;
			_callForAutoPairingCount = 3;
			_CallForAutoPairing();
		}

		public void StopCallingForAutoPairing()
		{
			// Setting the count to 0 makes any retry already scheduled by _OnSuggestedRoom return
			// without sending.
			_callForAutoPairingCount = 0;
		}

		private void _CallForAutoPairing()
		{
			// Stops when auto pairing is off, the round is used up or the app is already paired.
			// Starting from 3, the first send leaves 2, two retries leave 0, and a fourth attempt
			// returns here.
			if (_allowAutoPairing == false || _callForAutoPairingCount == 0 || AppCoreDatas.Instance.IsPaired) return;
			_callForAutoPairingCount--;
			_SendRegisterForAutoPairing();
		}
		#endregion
		/// <summary>
		/// Gets the address family.
		/// </summary>
		/// <returns>The address family.</returns>
		/// <param name="hostName">Host name.</param>
		private AddressFamily _GetHostFamily(string hostName, ADDRESSFAM family)
		{

			// Without OS support for IPv6, the answer is IPv4 and no lookup is made.
			if (family == ADDRESSFAM.IPv6 && !Socket.OSSupportsIPv6)
			{
				return AddressFamily.InterNetwork;
			}

			// An empty host also skips the lookup and gives IPv4.
			if (string.IsNullOrEmpty(hostName))
			{
				return AddressFamily.InterNetwork;
			}
			// Get network host entry
			IPHostEntry hostEntry = System.Net.Dns.GetHostEntry(hostName);

			// find host matching address family
			foreach (var address in hostEntry.AddressList)
			{
				// Returns the requested family as soon as one resolved address has it. If none do,
				// the answer falls back to IPv4; a failing lookup throws to the catch in Connect.
				if (family == ADDRESSFAM.IPv4)
				{
					if (address.AddressFamily == AddressFamily.InterNetwork)
						return AddressFamily.InterNetwork;
				}
				else if (family == ADDRESSFAM.IPv6)
				{
					if (address.AddressFamily == AddressFamily.InterNetworkV6)
						return AddressFamily.InterNetworkV6;
				}
			}
			return AddressFamily.InterNetwork;

		}

		/// <summary>
		/// Replaces the token with the app version minus its dots, so 1.2.3 becomes 123. A version
		/// of 0.0.0 uses _gameServerDebugVersion instead.
		/// </summary>
		public static string ReplaceAppVersionInGameServerURL(string url)
		{
			// This check is case-sensitive while the replacement ignores case. Only a URL holding
			// the exact-case token is rewritten, and then every casing of the token is replaced.
			if(url.Contains(versionFindAndReplace) == false)
			{
				return url;
			}

			var version = Application.version;
			var versionString = version == "0.0.0" ? _gameServerDebugVersion : version.Replace(".", string.Empty);
			return System.Text.RegularExpressions.Regex.Replace(url, versionFindAndReplace, versionString, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Most requests use the default 15-second timeout; purchase validation passes 60.
		/// </summary>
		private Promise<T> _ManagePromiseResponse<T>(FuncID funcId, float timeout = 15f)
		{
			return _ManagePromiseResponse<T>(funcId.ToString(), timeout);
		}

		/// <summary>
		/// Creates a deferred through AppCoreManager with this timeout and id and pushes it on the
		/// id's stack for the reply handler to pop. Replies are dispatched only in Run, so pushing
		/// right after the send, on the main thread, cannot miss the reply.
		/// </summary>
		private Promise<T> _ManagePromiseResponse<T>(string id, float timeout = 15f)
		{

			Stack<Deferred> defers;
			if(_responseDefered.TryGetValue(id, out defers) == false)
			{
				defers = new Stack<Deferred>();
				_responseDefered.Add(id, defers);
			}

			Deferred<T> defer = AppCoreManager.Instance.CreatePromise<T>(timeout, id);
			defers.Push(defer);
			return defer.Promise;
		}

		private void _ResolvePromiseResponse<T>(FuncID funcId, T param, UnityAction beforeResolve = null)
		{
			_ResolvePromiseResponse(funcId.ToString(), param, beforeResolve);
		}

		/// <summary>
		/// If no stack exists for the id, nothing happens, and beforeResolve is not run either.
		/// </summary>
		private void _ResolvePromiseResponse<T>(string id, T param, UnityAction beforeResolve = null)
		{

			Stack<Deferred> defers;
			if(_responseDefered.TryGetValue(id, out defers) == true)
			{

				// Pops the newest request with this id; with two pending calls, the first reply
				// answers the second call.
				Deferred defer = defers.Pop();
				if(defers.Count == 0)
				{
					_responseDefered.Remove(id);
				}

				// A null payload counts as failure for every type except NoData, whose success
				// carries null. A rejection skips beforeResolve, so a hello whose api value is
				// null never runs its callback.
				if(param == null && typeof(T) != typeof(NoData))
				{
					AppCoreManager.Instance.RejectPromise(defer);
				}
				else
				{
					AppCoreManager.Instance.ResolvePromise<T>(defer, param, id, beforeResolve);
				}

			}
		}

		/// <summary>
		/// Same pop-and-cleanup step as a resolve, but it always rejects; it does nothing when no
		/// request is pending.
		/// </summary>
		private void _RejectPromiseResponse(FuncID funcId)
		{

			Stack<Deferred> defers;
			if(_responseDefered.TryGetValue(funcId.ToString(), out defers) == true)
			{
				Deferred defer = defers.Pop();
				if(defers.Count == 0)
				{
					_responseDefered.Remove(funcId.ToString());
				}
				AppCoreManager.Instance.RejectPromise(defer);
			}

		}

		/// <summary>
		/// Both stores share one prefix and the product id is lowercased, so product Pack_A gives
		/// googleValidatePurchasepack_a. The valid and invalid handlers rebuild this id from the
		/// product in the reply.
		/// </summary>
		private string _GetValidatePurchasePromiseId(string productId)
		{
			string id = FuncID.googleValidatePurchase.ToString();
			return id + productId.ToLower();
		}

		private void _RegisterResponse(string signal, ResponseFunc func)
		{
			_responseMap[signal] = func;
		}

		private void _RegisterResponses()
		{
			// A ping both refreshes the watchdog stamp and is answered with a pong.
			_RegisterResponse(FuncID.ping.ToString(), _OnResponsePing);
			_RegisterResponse(FuncID.sync.ToString(), _OnResponseSync);
			_RegisterResponse(FuncID.hello.ToString(), _OnResponseHello);
			_RegisterResponse(FuncID.getDancerCard.ToString(), _OnResponseDancerCard);
			_RegisterResponse(FuncID.suggestedRoom.ToString(), _OnSuggestedRoom);
			_RegisterResponse(FuncID.roomController.ToString(), _OnResponseRoomController);

			_RegisterResponse(FuncID.updatePayedForExpiration.ToString(), _OnResponseVIP);
			//GAME
			_RegisterResponse(FuncID.joinRoom.ToString(), _OnResponseJoinRoom);
			_RegisterResponse(FuncID.playerJoined.ToString(), _OnResponsePlayerJoined);
			_RegisterResponse(FuncID.controllerChanged.ToString(), _OnResponseControllerChanged);
			_RegisterResponse(FuncID.otherPlayerJoined.ToString(), _OnResponseOtherPlayerJoined);
			_RegisterResponse(FuncID.roomClosed.ToString(), _OnResponseRoomClosed);
			_RegisterResponse(FuncID.playerKicked.ToString(), _OnResponsePlayerKicked);
			_RegisterResponse(FuncID.otherPlayerKicked.ToString(), _OnResponseOtherPlayerKicked);
			_RegisterResponse(FuncID.otherPlayerLeft.ToString(), _OnResponseOtherPlayerLeft);

			_RegisterResponse(FuncID.navRest.ToString(), _OnResponseNavRest);
			_RegisterResponse(FuncID.coachSelected.ToString(), _OnResponseCoachSelected);
			_RegisterResponse(FuncID.previewVideo.ToString(), _OnPreviewVideo);

			_RegisterResponse(FuncID.favoritesUpdated.ToString(), _OnFavoritesUpdates);

			_RegisterResponse(FuncID.racetrackColorUpdated.ToString(), _OnRaceTrackColorUpdated);

			_RegisterResponse(FuncID.songSelected.ToString(), _OnResponseSongSelected);

			_RegisterResponse(FuncID.countdownStarted.ToString(), _OnResponseCountdownStart);
			_RegisterResponse(FuncID.songStart.ToString(), _OnResponseSongStart);
			_RegisterResponse(FuncID.tutorialStarted.ToString(), _OnResponseTutorialStarted);
			_RegisterResponse(FuncID.songEnd.ToString(), _OnSongEnd);
			_RegisterResponse(FuncID.songAborted.ToString(), _OnSongAborted);

			_RegisterResponse(FuncID.getSongsPrice.ToString(), _OnGetSongPrice);
			_RegisterResponse(FuncID.getCategories.ToString(), _OnGetCategories);
			_RegisterResponse(FuncID.virtualPayPerPlayPurchase.ToString(), _OnVirtualPayPerPlayPurchase);

			_RegisterResponse(FuncID.virtualPurchase.ToString(), _OnVirtualPurchase);
			_RegisterResponse(FuncID.purchaseValid.ToString(), _OnPurchaseValid);
			_RegisterResponse(FuncID.purchaseInvalid.ToString(), _OnPurchaseInvalid);

			_RegisterResponse(FuncID.updateCoinRegenStatus.ToString(), _OnUpdateCoinRegenStatus);


			_RegisterResponse(FuncID.notifyData.ToString(), _OnNotifyData);

			_RegisterResponse(FuncID.registeredDeviceToHouston.ToString(), _OnDeviceRegisteredToHouston);

			_RegisterResponse(FuncID.getInGameMessages.ToString(), _OnIngameMessages);

			_RegisterResponse(FuncID.setGDPRFields.ToString(), _OnSetGDPRFields);
			_RegisterResponse(FuncID.getGDPRFields.ToString(), _OnGetGDPRFields);
			_RegisterResponse(FuncID.setCOPPAFields.ToString(), _OnSetCOPPAFields);

			_RegisterResponse(FuncID.videoDelay.ToString(), _OnResponseVideoDelay);
			_RegisterResponse(FuncID.bufferStart.ToString(), _OnStallBegin);
			_RegisterResponse(FuncID.bufferEnd.ToString(), _OnStallEnd);
			_RegisterResponse(FuncID.notifyData.ToString(), _OnNotifyData);
			
			_RegisterResponse(FuncID.clientSyncCompleted.ToString(), _OnResponseSyncCompleted);
			_RegisterResponse(FuncID.songDeselected.ToString(), _OnResponseSongDeSelected);
			_RegisterResponse(FuncID.adStarted.ToString(), _OnResponseAdStarted);
			_RegisterResponse(FuncID.tutorialEnded.ToString(), _OnResponseTutorialEnded);
		}

		private void _OnResponsePing(string json)
		{
			SetPingTime();
			SendPong();
		}

		/// <summary>
		/// Public, so other code can also restart the watchdog window.
		/// </summary>
		public void SetPingTime()
		{
			_lastPingTime = Time.realtimeSinceStartup;
		}

		private void _OnResponseSync(string json)
		{
			var sync = UnityEngine.JsonUtility.FromJson<Sync>(json);
			// Echoes the server's o value back in a sync message.
			SendSyncObject(sync.sync.o);
		}

		/// <summary>
		/// Checks the reply, then puts all processing into a callback passed to the promise
		/// resolve. That callback runs only if a hello request is pending and the promise resolves.
		/// </summary>
		private void _OnResponseHello(string json)
		{
			var hello = UnityEngine.JsonUtility.FromJson<Hello>(json);
			// An invalid reply rejects the pending hello without touching app data.
			if(hello == null || hello.dancercard == null)
			{
				Debug.LogError("ConnectionManager: hello object send by the server is not valid");
				_RejectPromiseResponse(FuncID.hello);
				return;
			}

			UnityAction callback = delegate {

				MasterNetManager.Instance.StopTimer(FuncID.hello);

				// On a protocol mismatch the update popup is shown and nothing more is applied;
				// the timer has already been stopped.
				if(_IsProtocolVersionValid(hello.protocolVersion) == false)
					return;

				UIManager uiMgr = UIManager.Instance;
				DNAManager dna = DNAManager.Instance;
				AppCoreDatas appDatas = AppCoreDatas.Instance;

				var dc = hello.dancercard;
				// The dancer card's own id wins; the hello id is the fallback.
				string playerID = string.IsNullOrEmpty(dc._id) ? hello._id : dc._id;
				// An empty player name marks a new player.
				bool isNewPlayer = string.IsNullOrEmpty(dc.pName);

				appDatas.IsNewPlayer = isNewPlayer;
				Debug.Log("ConnectionManager: the player is " + ( isNewPlayer ? "NEW" : "NOT NEW"));

				string defaultPlayerName = LocalizationManager.Instance.GetLocalizedString(2934);

				// Random.Range with ints excludes the upper bound. Without a first-party name, a
				// new player gets the localized default name plus a number from 100 to 999.
				string generatedName = string.IsNullOrEmpty(appDatas.firstPartyUserName) ? defaultPlayerName + " " + UnityEngine.Random.Range(100, 1000) : appDatas.firstPartyUserName;
				string displayName = isNewPlayer ? generatedName : dc.pName;
				string previousName = appDatas.PlayerName;

				bool nameChanged = appDatas.SetPlayerInfos(dc, playerID, displayName);
				// The card is sent back when the name was generated, differs from the stored one,
				// or SetPlayerInfos reports a change.
				if (isNewPlayer || displayName != previousName || nameChanged)
				{
					SendUpdateDancercardObject(DNAManager.PlayerDCAction.AfterHello);
				}

				appDatas.SetHoustonTier(hello.tier);
				appDatas.PayedForGame = dc.payedForGame;
				// serverTime arrives in milliseconds; dividing by 1000 gives seconds. These are
				// added to the Unix epoch in UTC and then converted to local time.
				appDatas.ServerTime = hello.serverTime / 1000;
				appDatas.Date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(appDatas.ServerTime).ToLocalTime();
				appDatas.SetExpirationDate(dc.expiration, dc.renewalDate);
				appDatas.IsPlayerVIP = dc.isPlayerVip;
				dna.SendContextVip(appDatas.Date,appDatas.ExpirationDate,true);
				appDatas.NbAdFreePlay = dc.nbAdFreePlay;
				appDatas.NoCoinsInShop = !dc.canUseCoins;
				// Requests the full dancer card; the reply goes to _OnResponseDancerCard.
				SendDancerCardObject();
				_ComputeWebViewLinks(playerID, hello.routes, dc.country);

				uiMgr.SetFTUESavedData(hello.dancercard.ftueDatas);

				if (appDatas.TU6PlayerDetected)
				{
					uiMgr.SaveTU6Player();
					uiMgr.SaveFTUEWelcomeDone();
				}

				dna.SendGameConnection(true,hello.dancercard.session);
				dna.SendGameCs();
				dna.SendPlayerLogin();
				appDatas.ghostOn = hello.dancercard.ghostOn;
				appDatas.inputFirst = hello.dancercard.inputFirst;
                appDatas.CoinRegenValue = hello.dancercard.coinRegen;
                appDatas.regenCoinGained = hello.dancercard.regenCoinsGained;
                appDatas.AutoCompensate = hello.dancercard.autoCompensate;
                appDatas.ProcessSubRenewwalSpecialState(hello.dancercard.renewalData);
                MasterNetManager.Instance.SetMaintenance(hello.maintenance);

                RegenManager.Instance.SetCurrentTimeSpan(hello.dancercard.nextRegenInMillisecond);

				// These actions run only for the first hello this instance processes, however many
				// hellos arrive.
				if (_helloDone == false)
				{
					 _HelloActionsDoneOnce(hello, playerID);
				}

				// Consent handling runs on every hello, after the player data is set.
				_ProcessGdprCoppaSettings(dc);

				// Set last, so HelloDone is still false while the once-only actions run.
				_helloDone = true;

			};

			// hello.api is the value handed to whoever awaits SendHelloObject.
			_ResolvePromiseResponse(FuncID.hello, hello.api, callback);
		}

		private void _HelloActionsDoneOnce(Hello hello, string id)
		{
			// Initialises the launcher with the app id taken from the hello reply.
			ChromecastLauncher.GetInstance().Intialise(hello.chromecastAppID);

		}

		private bool _IsProtocolVersionValid(int protocolVerion)
		{
			// Requires an exact match with the local protocol version.
			if (protocolVerion == AppCoreDatas.Instance.connectionProtocolVersion)
				return true;

			// Popup
			string error = LocalizationManager.Instance.GetLocalizedString(3138);
			string button = LocalizationManager.Instance.GetLocalizedString(3291);

			MetaPopup popup = UIManager.Instance.GetController<MetaPopup> (ControllerViewID.MetaPopup);
			// The popup's button opens the URL given here.
			popup.SetErrorPopup( button , delegate
				{
					Application.OpenURL("market://details?id=com.valdemex.dance.JustDance");
				}, error);

			UIManager.Instance.ShowView (popup);

			Debug.Log("ConnectionManager: connection protocol changed, we are at " + protocolVerion + " and we need to be in " + AppCoreDatas.Instance.connectionProtocolVersion);
			return false;
		}

		/// <summary>
		/// Each route is "key:url". Split at the first colon only keeps colons inside the URL. key
		/// is a localisation id and must parse as an int. Known hosts go into fixed slots 0–4, and
		/// any other host is appended. Slots no route filled are dropped at the end.
		/// </summary>
		private void _ComputeWebViewLinks(string id, List<string> routes, string countryCode)
		{
			// Without routes, webViewLinks is left untouched.
			if(routes == null) return;

			int max = routes.Count;
			AppCoreDatas appDatas = AppCoreDatas.Instance;


			// Filled with nulls so that fixed slots 0–4 can be set by index. With 3 routes there
			// are still 5 slots; with 8 routes there are 7.
			appDatas.webViewLinks = new List<WebViewType>(new WebViewType[Math.Max(max - 1, 5)]);

			for(int i = 0; i < max; i++)
			{

				// Splits into at most two parts, so "12:x:y" gives "12" and "x:y".
				string[] r = routes[i].Split(new Char[] { ':' }, 2);
				if(r.Length != 2) continue;

				LocalizationManager loc = LocalizationManager.Instance;
				WebViewType viewType = new WebViewType();
				// int.Parse throws on a non-numeric key, which ends this method and the rest of
				// the hello callback.
				int key = int.Parse(r[0]);
				viewType.urlLocID = key;
				viewType.urlName = loc.GetLocalizedString(key);

				string host = r[1];
				// Host checks run in this order and the first match wins, so a host containing
				// both "faq" and "legal" goes to the legal slot.
				if(host.Contains("legal"))
				{
					viewType.urlLink = viewType.urlLink + host + loc.ComputeCultureInfoLang();
					appDatas.webViewLinks[3] = viewType;
				}
				else if(host.Contains("qualtrics"))
				{
					viewType.urlLink = host + id;
					appDatas.webViewLinks[1] = viewType;
				}
				else if(host.Contains("faq"))
				{
					string lang = loc.ComputeLanguageCode();
					// Language code pt is sent as br, as in SendGetCategories.
					if(lang == "pt") lang = "br";
					viewType.urlLink = host + "?lang=" + lang + "&dcid=" + id;
					appDatas.webViewLinks[0] = viewType;
				}
				else if(host.Contains("credits"))
				{
					viewType.urlLink = host + "?lang=" + loc.ComputeLanguageCode() + "&dcid=" + id;
					appDatas.webViewLinks[2] = viewType;
				}
				else if(host.Contains("licenses"))
				{
					viewType.urlLink = host + "?lang=" + loc.ComputeLanguageCode() + "&dcid=" + id;
					appDatas.webViewLinks[4] = viewType;
				}
				else if(host.Contains("csts"))
				{
					// This route sets only CSTS_Url and adds no list entry.
					appDatas.CSTS_Url = _GenerateCSTSUrl(host);
				}
				else
				{
					viewType.urlLink = host;
					// Unrecognised hosts are appended after the fixed slots, in route order.
					appDatas.webViewLinks.Add(viewType);
				}

				Debug.Log("ConnectionManager: web link urls: " + viewType.urlLink);
			}
			// Removes fixed slots that no route filled, so later entries shift down. With only faq
			// and credits present, the list starts with faq, then credits, then the appended
			// links.
			appDatas.webViewLinks.RemoveAll(link => link == null);
		}


		private void _ProcessGdprCoppaSettings(Dancercard dancercard)
		{
			AppCoreDatas appCoreDatas = AppCoreDatas.Instance;
			// Matching is case-insensitive; a rule other than coppa or gdpr changes nothing.
			string rule = dancercard.currentDataProtectionPolicy.ToLower();
			// A pending one-shot action replaces the rule handling for this hello and is cleared,
			// so the next hello applies the rule again.
			if (_recoGpgProcess != null)
			{
				_recoGpgProcess(dancercard);
				_recoGpgProcess = null;
			}
			else if(rule == "coppa")
			{
				appCoreDatas.DataProtectionRule = AppCoreDatas.DataProtectionRules.COPPA;
				appCoreDatas.PlayerAge = dancercard.age;
				appCoreDatas.ManageCoppa();
			}
			else if(rule == "gdpr")
			{
				appCoreDatas.DataProtectionRule = AppCoreDatas.DataProtectionRules.GDPR;
				appCoreDatas.ManageGdpr();
			}
		}

		private void _OnResponseDancerCard(string json)
		{
			MasterNetManager.Instance.StopTimer(FuncID.getDancerCard);

			// Newtonsoft is used here because Unity's JsonUtility cannot fill a Dictionary such as
			// seenPopup.
			RootDancercard rootDancercard = Newtonsoft.Json.JsonConvert.DeserializeObject<RootDancercard>(json);
			Dancercard dancercard = rootDancercard.dancercard;
			AppCoreDatas.Instance.SetPlayerInfos(dancercard);
			// The server's list replaces the local one.
			_seenPopupList = rootDancercard.dancercard.seenPopup;

			_compensationInfo = rootDancercard.compensationInfo;
			HandleCompensationPopup();
			// An empty lastScreen keeps the screen id that was saved before.
			if(string.IsNullOrEmpty(dancercard.lastScreen) == false)
			{
				_screenID = dancercard.lastScreen;
				DatasManager.Instance.playerSaveJson.prefsScreenID = _screenID;
				DatasManager.Instance.SavePlayerInfo();
			}
		}

		public void HandleCompensationPopup(bool delayDisplay = false)
		{
		}

		#region GetOnlyinfo
		/// <summary>
		/// True when any of the four counters is non-zero.
		/// </summary>
		private bool _CheckIfElligibleCompensationInfo(CompensationInfo compensationInfo)
		{
			return (compensationInfo.avatarsUnlocked != 0 ||
					compensationInfo.purchasedJD16Bundle != 0 ||
					compensationInfo.songsLevel5orAbove != 0 ||
					compensationInfo.songsUnlocked != 0);
		}
		#endregion

		#region HandleCompensationPopup
		private void _SeenCompensationPopup(CompensationInfo compensationInfo, bool delayDisplay)
		{
		}
		#endregion

		#region Suggested Room 

		private void _OnSuggestedRoom(string json)
		{
			SuggestedRoom suggestedRoom = UnityEngine.JsonUtility.FromJson<SuggestedRoom>(json);
			// With no suggestion, another auto-pair call is scheduled; _CallForAutoPairing decides
			// whether any tries remain.
			if (suggestedRoom == null)
			{
				UIManager.Instance.DelayTimeCall(_callingForAutoPairingRetryTime, () => {
					_CallForAutoPairing();

				});
			}
			else
			{
				DatasManager dataManager = DatasManager.Instance;
				long lastRoomNumber = dataManager.playerSaveJson.lastRoomNumber;
				string lastScreenID = dataManager.playerSaveJson.prefsScreenID;
				// Room 0 means there is nothing to join.
				if (suggestedRoom.room != 0)
				{
					// Auto pairing is tried only when the suggested room is the last saved room,
					// or when the current screen id matches the saved one.
					if (lastRoomNumber == suggestedRoom.room || _screenID == lastScreenID)
					{
						Debug.Log("ConnectionManager: Try to auto pair on room " + suggestedRoom.room + " with screenId " + _screenID);
						_suggestedRoomID = suggestedRoom.room;
						_tryAutoPair = true;
						// Marks the room as pending; the answer comes to
						// _OnResponseRoomController.
						SendCheckRoomController(suggestedRoom.room);
					}
				}
			}
		}
		#endregion

		private void _OnRaceTrackColorUpdated(string json)
		{
			var data = UnityEngine.JsonUtility.FromJson<RacetrackColorUpdated>(json);
			AppCoreDatas.Instance.PlayerColor = data.color;
			var color = UIManager.Instance.ConvertArrayToColor();
			EventManager.Instance.SendEvent(EventSignal.RacetrackColorUpdated, color);
		}

		/// <summary>
		/// Answer to SendCheckRoomController. The room number comes from PendingRoomNumber, not
		/// from the reply.
		/// </summary>
		private void _OnResponseRoomController(string json)
		{
			RoomController roomController  = JsonUtility.FromJson<RoomController>(json);

			long roomNumber = AppCoreDatas.Instance.PendingRoomNumber;
			// Any error text means the room cannot be used: a running auto pair is logged as
			// failed, the room number is reset and RoomWrong is sent.
			if(string.IsNullOrEmpty(roomController.error) == false)
			{

				if(_tryAutoPair == true)
				{
					_tryAutoPair = false;
					DNAManager.Instance.roomIDEntry = DNAManager.RoomIDEntry.AutoPairing;
					DNAManager.Instance.SendGameRoomJoined(false,DNAManager.JoinRoomFail.AutoPairingBadRoomNbr);
				}
				AppCoreDatas.Instance.roomNumber = 0;
				EventManager.Instance.SendEvent(EventSignal.RoomWrong, null);
			}
			else
			{
				Debug.Log("Chromecast CastDefaultUI Auto Room No : _OnResponseRoomController " + roomNumber);
				// On success the room is saved for later auto pairing and a join request follows.
				// The join is confirmed by playerJoined; a joinRoom reply only reports errors.
				DatasManager.Instance.playerSaveJson.lastRoomNumber = roomNumber;
				DatasManager.Instance.SavePlayerInfo();
				SendJoinObject(roomNumber);
			}
		}

		/// <summary>
		/// Handles only the error case: the failure is reported as an auto-pair failure or as
		/// RoomWrong, the view is reset and the connection is closed. A joinRoom reply without an
		/// error does nothing.
		/// </summary>
		private void _OnResponseJoinRoom(string json)
		{
            RoomController roomController = UnityEngine.JsonUtility.FromJson<RoomController>(json);

            long roomNumber = AppCoreDatas.Instance.PendingRoomNumber;
            if (string.IsNullOrEmpty(roomController.error) == false)
            {
				AppCoreDatas.Instance.roomNumber = 0;
				if(_tryAutoPair == true)
				{
					_tryAutoPair = false;
					DNAManager.Instance.roomIDEntry = DNAManager.RoomIDEntry.AutoPairing;
					DNAManager.Instance.SendGameRoomJoined(false,DNAManager.JoinRoomFail.AutoPairingBadRoomNbr);
				}
				else
                	EventManager.Instance.SendEvent(EventSignal.RoomWrong, null);
				MasterNetManager.Instance._HideLoadingViewOrShowHomeView();
				Debug.Log("in connectionmanager _SendMsg");
				Instance.Disconnect();
				return;
            }
		}


		private void _handleRoomQuit()
		{
			//Say good bye to server
			SendLeaveRoomObject();
			// The server is told about the leave before the local player reset and cast teardown.
			UIManager.Instance.ResetPlayerLeaveRoom();
			EventManager.Instance.SendEvent(EventSignal.DisconnectChromecast, null);
		}

		/// <summary>
		/// Successful join: stops the joinRoom timer armed by SendCheckRoomController, stores room
		/// and controller details, and re-enables auto pairing unless a song, ad or tutorial is
		/// under way.
		/// </summary>
		private void _OnResponsePlayerJoined(string json)
		{
            MasterNetManager.Instance._RoomJoined = true;
            MasterNetManager.Instance.StopTimer(FuncID.joinRoom);
            WSManager.Instance._SendPassToDRS();
            PlayerJoined playerJoined = JsonUtility.FromJson<PlayerJoined>(json);

            AppCoreDatas appCoredatas = AppCoreDatas.Instance;


            appCoredatas.roomNumber = playerJoined.roomID;
            appCoredatas.devicePaired = playerJoined.secondScreenInfo.os.name;
            EventManager.Instance.SendEvent(EventSignal.RoomJoined, null);
            // Builds the same shape as a controllerChanged message, so SetMasterInfos handles
            // both.
            ControllerChange controllerChange = new ControllerChange();
            controllerChange.isController = playerJoined.isController;
            controllerChange.newController = new NewController();
            controllerChange.newController.name = playerJoined.controllerName;
            controllerChange.newController.avatar = playerJoined.controllerAvatar;
            controllerChange.newController.country = playerJoined.controllerCountry;
            // Sets the player count that other-player join, kick and leave messages then change by
            // one.
            appCoredatas.NbPlayerMap = playerJoined.numberOfPlayersInRoom;
            appCoredatas.SetMasterInfos(controllerChange);
            // A non-empty last screen is saved for the auto-pair check in _OnSuggestedRoom.
            if (string.IsNullOrEmpty(playerJoined.lastScreen) == false)
            {
                //Set PrefsID to last song
                WSManager.Instance.lastScreen = playerJoined.lastScreen;
                DatasManager.Instance.playerSaveJson.prefsScreenID = WSManager.Instance.lastScreen;
                DatasManager.Instance.SavePlayerInfo();
            }

            appCoredatas.IsRoomVIP = playerJoined.isRoomVip;
            appCoredatas.IsPlayerVIP = playerJoined.isPlayerVip;

            DNAManager.Instance.secondScreen = "OS : " + playerJoined.secondScreenInfo.os.name + " Device Model : " + playerJoined.secondScreenInfo.device.model + " Browser name :  " + playerJoined.secondScreenInfo.browser.name;
            _suggestedRoomID = 0;
            
            // While a song, ad or tutorial is in progress, no PlayerJoined event is sent and auto
            // pairing is left as it was.
            if(playerJoined.inProgress || playerJoined.isPlayingAd || playerJoined.isPlayingTutorial)
            {
            }
            else
            {
                // Both roles get the same event and the same flag change.
                if (playerJoined.isController)
                {
					EventManager.Instance.SendEvent(EventSignal.PlayerJoined, playerJoined);
                    _allowAutoPairing = true;
                }
                else
                {
                    EventManager.Instance.SendEvent(EventSignal.PlayerJoined, playerJoined);
                    _allowAutoPairing = true;
                }
                
            }

            MasterNetManager.Instance._HideLoadingViewOrShowHomeView();

            // Closes an auto-pair attempt as a success.
            if (_tryAutoPair == true)
            {
                _tryAutoPair = false;
                DNAManager.Instance.roomIDEntry = DNAManager.RoomIDEntry.AutoPairing;
				DNAManager.Instance.SendGameRoomJoined(true,DNAManager.JoinRoomFail.NONE);
                EventManager.Instance.SendEvent(EventSignal.AutoParingSuccess, null);
            }
		}

		private void _OnResponseControllerChanged(string json)
		{

			var controllerChange = UnityEngine.JsonUtility.FromJson<ControllerChange>(json);
			AppCoreDatas.Instance.SetMasterInfos(controllerChange);
			EventManager.Instance.SendEvent(EventSignal.MasterChanged, controllerChange);
		}


		/// <summary>
		/// Counts change locally by one; each of these messages also carries the room's current VIP
		/// state.
		/// </summary>
		private void _OnResponseOtherPlayerJoined(string json)
		{
			AppCoreDatas.Instance.NbPlayerMap++;
			_OtherPlayerRoomVIPHandling(json);
		}

		private void _OnResponseOtherPlayerKicked(string json)
		{
			AppCoreDatas.Instance.NbPlayerMap--;
			_OtherPlayerRoomVIPHandling(json);
		}

		private void _OnResponseOtherPlayerLeft(string json)
		{
			AppCoreDatas.Instance.NbPlayerMap--;
			_OtherPlayerRoomVIPHandling(json);
		}

		private void _OtherPlayerRoomVIPHandling(string json)
		{
			var player = UnityEngine.JsonUtility.FromJson<OtherPlayer>(json);
			AppCoreDatas.Instance.IsRoomVIP = player.isRoomVip;
		}


		private void _OnResponseRoomClosed(string json)
		{
			Debug.Log("in connectionmanager_response _OnResponseRoomClosed");
			// The connection is closed before the kick handling, which then clears the saved room
			// data.
			Instance.Disconnect();
			_PlayerKicked(true);
		}

		/// <summary>
		/// Unlike a closed room, a kick leaves the connection open.
		/// </summary>
		private void _OnResponsePlayerKicked(string json)
		{
			MasterNetManager.Instance._RoomJoined = false;
			_PlayerKicked(false);
		}

		public void _OnServerDisconnected()
		{
			_PlayerKicked(false);
		}

		/// <summary>
		/// Shared end of room membership. It clears the current and saved room and the saved screen
		/// id, and turns auto pairing off so that no automatic rejoin follows.
		/// </summary>
		private void _PlayerKicked(bool roomClosed)
		{
			DNAManager.Instance.SendLevelRoomKick();

			//We are kicked or the room was closed
			var data = new PlayerKicked();
			var appCoreDatas = AppCoreDatas.Instance;

			data.roomClosed = roomClosed;
			data.isPlayerVip = appCoreDatas.IsPlayerVIP;
			data.isRoomVip = appCoreDatas.IsRoomVIP;

			_suggestedRoomID = 0;
			appCoreDatas.roomNumber = 0;



			DatasManager dataManager = DatasManager.Instance;
			dataManager.playerSaveJson.lastRoomNumber = 0;
			dataManager.playerSaveJson.prefsScreenID = string.Empty;
			dataManager.SavePlayerInfo();
			_allowAutoPairing = false;
			EventManager.Instance.SendEvent(EventSignal.PlayerKicked, data);
			EventManager.Instance.SendEvent(EventSignal.DisconnectChromecast, data);
		}

		private void _OnResponseNavRest(string json)
		{
			var data = UnityEngine.JsonUtility.FromJson<NavRest>(json);
			EventManager.Instance.SendEvent(EventSignal.SongNavRest, new SongClickedData(data.category, data.song));
		}

		private void _OnResponseCoachSelected(string json)
		{
			var data = UnityEngine.JsonUtility.FromJson<CoachSelected>(json);
			GameManager.Instance.coachIndex = data.coach;
		}

		private void _OnPreviewVideo(string json)
		{
			var preview = UnityEngine.JsonUtility.FromJson<PreviewVideo>(json);
			// A preview for any song other than the current one is ignored.
			if (preview.song != GameManager.Instance.CurrentSongID)
			{
				Debug.Log("Song video asked not the same as current song");
				return;
			}
			Debug.Log("Url previewVideo url : " + preview.url);
			Debug.Log("songID : " + preview.song);
			Debug.Log("cookie : " + preview.cookie);
			EventManager.Instance.SendEvent(EventSignal.VideoPreviewPlay, preview);
		}

		private void _OnFavoritesUpdates(string json)
		{
			// The list comes under the dancer card's key, "favorites", and replaces the local one.
			var songsList = UnityEngine.JsonUtility.FromJson<Dancercard>(json).favorites;
			AppCoreDatas.Instance._ManageFavorites(songsList);
		}

		private void _OnResponseSongSelected(string json)
		{
			var data = UnityEngine.JsonUtility.FromJson<SongSelected>(json);

			GameManager.Instance.SetCurrentSongID(data.song);

			EventManager.Instance.SendEvent(EventSignal.ShowLobby, data);
		}

		private void _OnResponseSongDeSelected(string json)
		{
			EventManager.Instance.SendEvent(EventSignal.UnShowLobby, null);
		}

		private void _OnResponseTutorialStarted(string json)
		{
			EventManager.Instance.SendEvent(EventSignal.MapIsLoading, null);
		}

		private void _OnResponseTutorialEnded(string json)
		{
			EventManager.Instance.SendEvent(EventSignal.MapIsLoading, null);
		}

		private void _OnResponseCountdownStart(string json)
		{
			if(AppCoreDatas.Instance.PlayerIsMaster == false)
			{
				EventManager.Instance.SendEvent(EventSignal.MapIsLoading, null);
			}
		}

		private void _OnResponseSongStart(string json)
		{
			var songStart = UnityEngine.JsonUtility.FromJson<SongStart>(json);
			AppCoreDatas.Instance.SongStartValue = songStart;
			EventManager.Instance.SendEvent(EventSignal.SongStart, songStart);
		}

		private void _OnSongEnd(string json)
		{
			var songEnd = JsonUtility.FromJson<SongEnd>(json);
			var appDatas = AppCoreDatas.Instance;
			string text = SongData.Instance.GetSong(GameManager.Instance.CurrentSongID).name;
			var score = songEnd.scaledScore;
			// Level, rank and player count come from the reply; the XP brackets are set next in
			// _SetXPInfo.
			appDatas.PlayerLevel = songEnd.xpDetails.end.level;
			appDatas.PlayerRank = songEnd.rank;
			appDatas.NbPlayerMap = songEnd.nbPlayers;
			_SetXPInfo(songEnd);
			GameManager.Instance.ScoreFromServer = score;
			LastDancePlayerData.Instance.SaveScoreAtEndSong(0, songEnd.rank, text, score);

			EventManager.Instance.SendEvent(EventSignal.SongEnd, songEnd);
		}

		/// <summary>
		/// Copies the end-of-song XP total, level brackets and completion flag into app data.
		/// </summary>
		private void _SetXPInfo(SongEnd songEnd)
		{
			AppCoreDatas appDatas = AppCoreDatas.Instance;
			XpInfo xpInfo = new XpInfo();

			xpInfo.globalXP = songEnd.xpDetails.end.xp;
			xpInfo.preXPlevel = songEnd.xpDetails.end.startBracket;
			xpInfo.nextXPlevel = songEnd.xpDetails.end.endBracket;
			xpInfo.completed = songEnd.xpDetails.completed;

			appDatas.SetXPInfo(xpInfo);
		}

		private void _OnSongAborted(string json)
		{
			EventManager.Instance.SendEvent(EventSignal.SongAborted, null);
		}

		private void _OnGetSongPrice(string json)
		{
			SongsPrice songsPrice = UnityEngine.JsonUtility.FromJson<SongsPrice>(json);

			_ResolvePromiseResponse(FuncID.getSongsPrice, songsPrice.songsPrice);
		}

		private void _OnResponseVIP(string json)
		{
			// Any updatePayedForExpiration message clears the room VIP flag, whatever its content.
			AppCoreDatas.Instance.IsRoomVIP = false;
		}

		private void _OnGetCategories(string json)
		{
			// Nests the whole message under a "rootCategories" key, so JsonUtility, which needs an
			// object matching a class, can map it onto RootSongCategories.
			string jsonString = "{\"rootCategories\":" + json + "}";
			var categoriesObject = UnityEngine.JsonUtility.FromJson<RootSongCategories>(jsonString);

			_ResolvePromiseResponse(FuncID.getCategories, categoriesObject);
		}

		private void _OnVirtualPayPerPlayPurchase(string json)
		{
			MasterNetManager.Instance.StopTimer(FuncID.virtualPayPerPlayPurchase);
			var data = UnityEngine.JsonUtility.FromJson<VirtualPurchase>(json);
			// An empty err means success. Both outcomes raise the same two events; the token
			// resolves the promise, and a missing token rejects it.
			var success = string.IsNullOrEmpty(data.err);
			data.purchaseValid = success;
			if (success)
			{
				string houstonSongID = GameManager.Instance.CurrentSongID;
				// Reports the spend as the negative of the current song price.
				DNAManager.Instance.SendStoreCoinsChange(-SongData.Instance.Price, DNAManager.StoreCoinsAction.SongPurchase, houstonSongID);
				AppCoreDatas.Instance.Coins = data.balance;
				EventManager.Instance.SendEvent(EventSignal.WalletChange, data);
				EventManager.Instance.SendEvent(EventSignal.VirtualPayPerPlayPurchase, data);
                WSManager.Instance.SendUpdateCoinRegenStatus();

			}
			else
			{
				EventManager.Instance.SendEvent(EventSignal.WalletChange, data);
				EventManager.Instance.SendEvent(EventSignal.VirtualPayPerPlayPurchase, data);
			}


			_ResolvePromiseResponse(FuncID.virtualPayPerPlayPurchase, data.token);
		}

		private void _OnVirtualPurchase(string json)
		{
			var data = UnityEngine.JsonUtility.FromJson<VirtualPurchase>(json);
			var success = string.IsNullOrEmpty(data.err);
			data.purchaseValid = success;

			// The result object is never null, so the promise resolves even on failure and the
			// caller reads success.
			IAPManager.BuyState virtualResult = new IAPManager.BuyState();
			if (success == true)
			{
				virtualResult.success = true;
				virtualResult.virtualPurchase = data;
			}
			else
			{
				virtualResult.success = false;
			}

			// Balance changes run in the resolve callback, and only after a success.
			UnityAction callback = delegate
			{
				MasterNetManager.Instance.StopTimer(FuncID.virtualPurchase);
				if(success == true)
				{
					int oldBalance = AppCoreDatas.Instance.Coins;
					AppCoreDatas.Instance.Coins = data.balance;

					EventManager.Instance.SendEvent(EventSignal.UpdateWallet, new MonetizationView.CoinsAnimValues(oldBalance, data.balance, 0));
					EventManager.Instance.SendEvent(EventSignal.WalletChange, data);

                    WSManager.Instance.SendUpdateCoinRegenStatus();
				}
			};

			_ResolvePromiseResponse(FuncID.virtualPurchase, virtualResult, callback);
		}

		/// <summary>
		/// Resolves the validation request for the product named in the reply; coin, VIP and regen
		/// updates run in the callback.
		/// </summary>
		private void _OnPurchaseValid(string json)
		{
			var data = UnityEngine.JsonUtility.FromJson<PurchaseValid>(json);

			UnityAction callback = delegate
			{
				MasterNetManager.Instance.StopTimer(_PlatformTypeEvent());

				AppCoreDatas appCoredatas = AppCoreDatas.Instance;
				int oldBalance = appCoredatas.Coins;

				appCoredatas.Coins = data.balance;
				FirstPartyManager.Instance.IsPayingSession = 1;
				// Coin events are sent only when the balance actually changed.
				if(oldBalance != data.balance)
				{
					UIManager.Instance.SendCoinChangeEvents(oldBalance, appCoredatas.Coins);
				}

				// The result of SetExpirationDate decides the VIP state.
				appCoredatas.IsPlayerVIP = appCoredatas.SetExpirationDate(data.expiration, data.renewalDate);

				Debug.Log("ConnectionManager (IAPManager): the player VIP Sub is valid " + (appCoredatas.IsPlayerVIP == true ? "the DATE is VALID" : " but the DATE is EXPIRED"));

				RenewalData renewalData = data.renewalData;
				if(renewalData != null)
				{
					Debug.Log("ConnectionManager renewwal data status: " + renewalData.status + " update date:" + renewalData.last_status_update_date);
				}
                SendUpdateCoinRegenStatus();

            };

			IAPManager.PurchaseState purchase = new IAPManager.PurchaseState
			{
				success = true,
				product = data.product,
				status = IAPManager.GetPurchaseStatus(data.status)
			};

			string id = _GetValidatePurchasePromiseId(data.product);
			_ResolvePromiseResponse(id, purchase, callback);
		}

		/// <summary>
		/// An invalid purchase resolves with success false instead of rejecting, so callers handle
		/// both outcomes in one place.
		/// </summary>
		private void _OnPurchaseInvalid(string json)
		{
			MasterNetManager.Instance.StopTimer(_PlatformTypeEvent());
			var data = UnityEngine.JsonUtility.FromJson<PurchaseInvalid>(json);
			if(string.IsNullOrEmpty(data.err) == false)
			{
				Debug.LogError("ConnectionManager: Invalid purchase error: " + data.err);
			}

			IAPManager.PurchaseState purchase = new IAPManager.PurchaseState
			{
				success = false,
				product = data.product,
				status = IAPManager.GetPurchaseStatus(data.status)
			};

			string id = _GetValidatePurchasePromiseId(data.product);
			_ResolvePromiseResponse(id, purchase);
		}

		/// <summary>
		/// Always returns the Google validation id, which is used to stop the validation timer.
		/// </summary>
		private FuncID _PlatformTypeEvent()
		{
			return FuncID.googleValidatePurchase;
		}

		private void _OnUpdateCoinRegenStatus(string json)
		{
			var data = UnityEngine.JsonUtility.FromJson<CoinRegen>(json);

			Debug.Log("ConnectionManager : Regen coin offered : " + data.wallet.offeredBalance + " Purchased : " + data.wallet.purchasedBalance);

			// The old balance is read before the wallet is replaced. Going from 10 to 15 gives a
			// 10→15 animation and a +5 regeneration report; a drop raises no animation.
			int oldBalance = AppCoreDatas.Instance.PlayerWallet.balance;
			AppCoreDatas.Instance.PlayerWallet = data.wallet;

			// The regen countdown is refreshed even when updated is false.
			RegenManager.Instance.SetCurrentTimeSpan(data.nextRegenInMillisecond);

			if (data.updated)
			{
				if (oldBalance < data.wallet.balance)
				{
					EventManager.Instance.SendEvent(EventSignal.UpdateWallet, new MonetizationView.CoinsAnimValues(oldBalance, data.wallet.balance, 0));
					DNAManager.Instance.SendStoreCoinsChange(data.wallet.balance - oldBalance, DNAManager.StoreCoinsAction.CoinRegeneration, string.Empty);
				}
				EventManager.Instance.SendEvent(EventSignal.CoinsRegenerated, null);
			}
		}

		private void _OnResponseVideoDelay(string json)
		{
			VideoDelay delayData = UnityEngine.JsonUtility.FromJson<VideoDelay>(json);
			// The delay reported by the server shifts the local game start time.
			GameManager.Instance.AdjustGameStartTime(delayData.delay);
		}

		private void _OnStallBegin(string json)
		{
			GameManager.Instance.isStalling = true;
		}

		private void _OnStallEnd(string json)
		{
			GameManager.Instance.isStalling = false;
		}

		private void _OnDeviceRegisteredToHouston(string json)
		{
			MasterNetManager.Instance.StopTimer(FuncID.registerDeviceToHouston);
			// NoData resolves with null; in-game messages are requested afterwards.
			_ResolvePromiseResponse<NoData>(FuncID.registerDeviceToHouston, null);
			SendIngameMessages();
		}

		private void _OnSetGDPRFields(string json)
		{
			// Only an err field is read; an empty one means the setting was stored.
			var data = UnityEngine.JsonUtility.FromJson<Err>(json);
			if(string.IsNullOrEmpty(data.err))
			{
				_ResolvePromiseResponse<NoData>(FuncID.setGDPRFields, null);
			}
			else
			{
				_RejectPromiseResponse(FuncID.setGDPRFields);
			}
		}

		private void _OnGetGDPRFields(string json)
		{
			var data = UnityEngine.JsonUtility.FromJson<GDPRSettings>(json);
			_ResolvePromiseResponse(FuncID.getGDPRFields, data);
		}

		private void _OnSetCOPPAFields(string json)
		{
			var data = UnityEngine.JsonUtility.FromJson<Err>(json);
			if(string.IsNullOrEmpty(data.err))
			{
				_ResolvePromiseResponse<NoData>(FuncID.setCOPPAFields, null);
			}
			else
			{
				_RejectPromiseResponse(FuncID.setCOPPAFields);
			}
		}

		private void _OnResponseSyncCompleted(string json)
		{
			// After sync the auto-pair round starts, and if no room is joined yet, the join flow
			// starts as well.
			MasterNetManager.Instance.ManageAutoPairing();
			if(!MasterNetManager.Instance._RoomJoined)
			{
				MasterNetManager.Instance._JoinRoom();
			}
		}

		private void _OnResponseAdStarted(string json)
		{
		}

		private void _OnNotifyData(string json)
		{
			Debug.Log("NOTIFY DATA MAX GOLD MOVE");
		}

		/// <summary>
		/// Builds the support URL by appending query parameters. The device part is read from
		/// Android build properties through AndroidJavaClass and URL-escaped as one value, so this
		/// works only on an Android device.
		/// </summary>
		private string _GenerateCSTSUrl(string url)
		{
			StringBuilder sb = new StringBuilder(string.Empty);
			string platform = string.Empty;
			string playerIGPID = AppCoreDatas.Instance.PlayerID;
			string language = LocalizationManager.Instance.ComputeCultureInfoLang();
			string country = AppCoreDatas.Instance.CountryCode;

			AndroidJavaClass ajc = new AndroidJavaClass("android.os.Build");
			AndroidJavaClass ajc_version = new AndroidJavaClass("android.os.Build$VERSION");
			AndroidJavaClass ajc_system = new AndroidJavaClass("java.lang.System");

			string os_version = ajc_system.CallStatic<string>("getProperty", "os.version");
			string os_str = ajc_version.GetStatic<string>("INCREMENTAL");
			int api_level = ajc_version.GetStatic<int>("SDK_INT");
			string device = ajc.GetStatic<string>("DEVICE");
			string model = ajc.GetStatic<string>("MODEL");

			sb.Append(WWW.EscapeURL(
				string.Format("android version:{0}({1});android API Level:{2};device:{3};model:{4}",
					os_version, os_str, api_level, device, model)));
			platform = "android";
			Debug.Log("ConnectionManager CSTS cstsuid = " + CSTS_ID);
			Debug.Log("ConnectionManager CSTS platform = " + platform);
			Debug.Log("ConnectionManager CSTS language = " + language);
			Debug.Log("ConnectionManager CSTS country = " + country);
			Debug.Log("ConnectionManager CSTS igpid = " + playerIGPID);
			Debug.Log("ConnectionManager CSTS device = " + sb.ToString());
				// Parameters in order: id, platform, language, country, iap=false, player id, the
				// escaped device string and exitbtn=false.
				url = url + "/?cstsuid=" + CSTS_ID + "&platform=" + platform
			+ "&language=" + language + "&country=" + country + "&iap=false" + "&igpid=" + playerIGPID +
			"&device=" + sb.ToString() + "&exitbtn=false";
			Debug.Log("ConnectionManager: hello url -> " + url);
			return url;
		}

		#region In Game messages

		private void _OnIngameMessages(string json)
		{
			// Deserialized with Newtonsoft and handed whole to the popup manager for sorting.
			IngameMessages msgs = JsonConvert.DeserializeObject<IngameMessages>(json);
			DynamicPopUpManager.Instance.SortMessages(msgs);
		}
		#endregion

		#region SendJsonMessages

		/// <summary>
		/// Sent in answer to each ping.
		/// </summary>
		public void SendPong()
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.pong.ToString();
			_SendMsg(jsonMessage.ToJson());
		}

		public void SendPassToDRS(System.Object obj)
		{

			// Parses the object's text and serializes it again without formatting, so it goes out
			// as compact single-line JSON.
			object deserializePayload = Newtonsoft.Json.JsonConvert.DeserializeObject(obj.ToString());
			string payload = Newtonsoft.Json.JsonConvert.SerializeObject(deserializePayload, Newtonsoft.Json.Formatting.None);
			Debug.Log("Connection manager: Pass to DRS object " + payload);
			_SendMsg(payload);
		}

		public void SendSyncObject(long serverTime)
		{
			// r and t carry the same local timestamp, d is 0, and o echoes the server value from
			// the sync request.
			long t = BasicFunc.getCurrentTime();

			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.sync.ToString();
			jsonMessage["r"] = t;
			jsonMessage["t"] = t;
			jsonMessage["d"] = 0;
			jsonMessage["o"] = serverTime;

			_SendMsg(jsonMessage.ToJson());
		}

		public void SendKeepAliveObject()
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.keepalive.ToString();
			_SendMsg(jsonMessage.ToJson());
		}

		public Promise<string> SendHelloObject(string playerID, string firstPartyId, string populationJson = null)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			string platform = string.Empty;

			platform = "android";


			jsonMessage[FuncID.func.ToString()] = FuncID.hello.ToString();
			// The player id is sent under the "text" key.
			jsonMessage["text"] = playerID;
			jsonMessage["platform"] = platform;
			jsonMessage["lang"] = LocalizationManager.Instance.ComputeLanguageCode();
			jsonMessage["protocolVersion"] = AppCoreDatas.Instance.connectionProtocolVersion;
			jsonMessage["firstPartyId"] = firstPartyId;
			jsonMessage["tu"] = 7;
			bool hasPopulation = string.IsNullOrEmpty(populationJson) == false;
			if (hasPopulation)
			{
				// The population JSON is first added as a string, so ToJson escapes it; it is
				// unwrapped below.
				jsonMessage["population"] = populationJson;

				// Get actual AB testing population
				Population population = JsonUtility.FromJson<Population>(populationJson);
				// The first population's name is kept as the A/B testing population.
				if(population != null && population.populations != null && population.populations.Count > 0)
				{
					Populations firstPop = population.populations[0];
					if(firstPop != null)
					{
						Debug.Log("Population ID is : " + firstPop.name);
						AppCoreDatas.Instance.ABTestingPop = firstPop.name;
					}
				}
			}

			string message = jsonMessage.ToJson();
			if (hasPopulation)
			{
				//Remove "add " so the message give a valid JSON
				message = message.Replace ("\\", "");
				// With the backslashes gone, removing the quote before { and after } turns
				// "population":"{\"a\":1}" into "population":{"a":1}. These replacements run over
				// the whole message, so any other value holding a backslash or a quote next to a
				// brace changes too.
				message = message.Replace ("\"{", "{");
				message = message.Replace ("}\"", "}");
			}

			_SendMsg(message);
			// Arms the hello timer, which the hello callback stops.
			MasterNetManager.Instance.RegisterTimer(FuncID.hello);
			return _ManagePromiseResponse<string>(FuncID.hello);
		}

		public void SendDancerCardObject()
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.getDancerCard.ToString();
			_SendMsg(jsonMessage.ToJson());
			// The timer is stopped when the dancer-card reply arrives.
			MasterNetManager.Instance.RegisterTimer(FuncID.getDancerCard);
		}

		public void SendUpdateDancercardObject(DNAManager.PlayerDCAction action)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.updateDancercard.ToString();
			// AvatarID is sent as a string.
			jsonMessage["avatar"] = Convert.ToString(AppCoreDatas.Instance.AvatarID);
			jsonMessage["pName"] = AppCoreDatas.Instance.PlayerName == null ? string.Empty : AppCoreDatas.Instance.PlayerName;
			jsonMessage["country"] = AppCoreDatas.Instance.CountryCode;

			DNAManager.Instance.SendPlayerDancerCard(action);
			_SendMsg(jsonMessage.ToJson());
			// Arms the getDancerCard timer, as SendDancerCardObject does; _OnResponseDancerCard
			// stops it.
			MasterNetManager.Instance.RegisterTimer(FuncID.getDancerCard);
		}

		public void SendUpdateDancercardFTUEData(string ftueDatas)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.updateDancercard.ToString();
			jsonMessage["avatar"] = Convert.ToString(AppCoreDatas.Instance.AvatarID);
			jsonMessage["pName"] = AppCoreDatas.Instance.PlayerName == null ? string.Empty : AppCoreDatas.Instance.PlayerName;
			// Unlike SendUpdateDancercardObject, this sends no country.
			jsonMessage["ftueDatas"] = ftueDatas;

			DNAManager.Instance.SendPlayerDancerCard(DNAManager.PlayerDCAction.UpdateFTUE);
			_SendMsg(jsonMessage.ToJson());
			MasterNetManager.Instance.RegisterTimer(FuncID.getDancerCard);
		}

		public void SendPopupDisplayOnClient(SeenPopupID popupIDName)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.popupDisplayedOnClient.ToString();
			jsonMessage["popupName"] = popupIDName.ToString();
			_SendMsg(jsonMessage.ToJson());
		}
		#region AutoPairingJson

		private void _SendRegisterForAutoPairing()
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.registerForAutoPairing.ToString();
			_SendMsg(jsonMessage.ToJson());
		}

		public void SendCheckRoomController(long room)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			// Stored before sending; the room-controller and join handlers read the room from
			// here, not from the reply.
			AppCoreDatas.Instance.PendingRoomNumber = room;
			jsonMessage[FuncID.func.ToString()] = FuncID.checkRoomController.ToString();
			jsonMessage["roomID"] = room;
			jsonMessage["dancercardID"] = AppCoreDatas.Instance.PublicID;
			_SendMsg(jsonMessage.ToJson());
			// Arms the joinRoom timer that _OnResponsePlayerJoined stops.
			MasterNetManager.Instance.RegisterTimer(FuncID.joinRoom);
			DNAManager.Instance.CountGameRoom();
		}

		#endregion
		#region RoomJoinings

		public void SendJoinObject(long room)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.joinRoom.ToString();
			jsonMessage["roomID"] = room;
			jsonMessage["dancercardID"] = AppCoreDatas.Instance.PublicID;
			_SendMsg(jsonMessage.ToJson());
		}

		public void SendLeaveRoomObject()
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.leaveRoom.ToString();
			_SendMsg(jsonMessage.ToJson());
			// Leaving turns auto pairing off and forgets the suggested room.
			_allowAutoPairing = false;
			_suggestedRoomID = 0;
        }

        #endregion

        public void SendNavRestAtSong(string song, string categoryId)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.navRest.ToString();
			jsonMessage["song"] = song;
			jsonMessage["category"] = categoryId;
			_SendMsg(jsonMessage.ToJson());
		}

		public void SendNavContinueAtSong()
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.navContinue.ToString();
			// Uses the current song and category, whereas SendNavRestAtSong takes them as
			// arguments.
			jsonMessage["song"] = GameManager.Instance.CurrentSongID;
			jsonMessage["category"] = GameManager.Instance.CurrentCategoryID;
			_SendMsg(jsonMessage.ToJson());
		}


		public void SendSelectCoachObject(int coach)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.selectCoach.ToString();
			jsonMessage["coach"] = coach;
			_SendMsg(jsonMessage.ToJson());
		}

		public void SendGhostsDisable(string songId, bool ghostDisable)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.discardGhosts.ToString();
			jsonMessage["ghostsDisabled"] = ghostDisable;
			_SendMsg(jsonMessage.ToJson());
		}

		public void SendGetPreviewVideo(string songId)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.getPreviewVideo.ToString();
			jsonMessage["song"] = songId;
			_SendMsg(jsonMessage.ToJson());
		}

		public void SendAddFavoriteObject(string songId)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.addSongToFavorites.ToString();
			jsonMessage["song"] = songId;
			_SendMsg(jsonMessage.ToJson());
		}

		public void SendRemoveFavoriteObject(string songId)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.removeSongFromFavorites.ToString();
			jsonMessage["song"] = songId;
			_SendMsg(jsonMessage.ToJson());
		}

		public void SendSelectSongObject(string song)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.selectSong.ToString();
			jsonMessage["song"] = song;
			_SendMsg(jsonMessage.ToJson());
		}

		public void SendDeSelectSongObject()
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.deselectSong.ToString();
			_SendMsg(jsonMessage.ToJson());
		}

		public void SendSongLaunched(string songToken)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.songLaunch.ToString();
			jsonMessage["token"] = songToken;
			_SendMsg(jsonMessage.ToJson());
		}

		public void SendSongStop()
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.stopSong.ToString();
			_SendMsg(jsonMessage.ToJson());
		}

		public void SendSongSelectionObject()
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.songSelection.ToString();
			_SendMsg(jsonMessage.ToJson());
		}

		public Promise<int> SendGetSongPrice()
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.getSongsPrice.ToString();
			_SendMsg(jsonMessage.ToJson());
			return _ManagePromiseResponse<int>(FuncID.getSongsPrice);
		}

		public Promise<RootSongCategories> SendGetCategories()
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.getCategories.ToString();

			string lang = LocalizationManager.Instance.ComputeLanguageCode();
			// pt is sent as br, as in the faq link.
			if(lang ==  "pt") lang = "br";
			jsonMessage["lang"] = lang;

			_SendMsg(jsonMessage.ToJson());
			return _ManagePromiseResponse<RootSongCategories>(FuncID.getCategories);
		}

		public void SendPlayerScoreObject(int totalScore, int moveNumber, string scoreRating, int serverSongNumber)
		{

			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.playerScoredPhone.ToString();
			jsonMessage["totalScore"] = totalScore;
			jsonMessage["moveNr"] = moveNumber;
			jsonMessage["rating"] = scoreRating;
			jsonMessage["songNr"] = serverSongNumber;
			_SendMsg(jsonMessage.ToJson());
		}

		public void SendPlayerEndScoreObject(int totalScore, string horoscope, int serverSongNumber, int kCal)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.playerEndScore.ToString();
			jsonMessage["totalScore"] = totalScore;
			jsonMessage["horoscope"] = horoscope;
			jsonMessage["songNr"] = serverSongNumber;
			
			_SendMsg(jsonMessage.ToJson());
		}
		#endregion

		#region Authentication

		/// <summary>
		/// Sends the authentication object.
		/// </summary>
		/// <param name="firstPartyId">First party identifier.</param>
		public void SendAuthentication(string firstPartyId)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.authenticate.ToString();
			jsonMessage["firstPartyId"] = firstPartyId;
			jsonMessage["dcId"] = AppCoreDatas.Instance.PlayerID;
			jsonMessage["vendor"] = "Android";
			_SendMsg(jsonMessage.ToJson());
		}

		public Promise<string> VirtualPayPerPlayPurchase(string houstonSongID)
		{

			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.virtualPayPerPlayPurchase.ToString();
			// The song id is sent under "trade"; the token in the reply resolves the promise.
			jsonMessage["trade"] = houstonSongID;
			_SendMsg(jsonMessage.ToJson());
			MasterNetManager.Instance.RegisterTimer(FuncID.virtualPayPerPlayPurchase);
			return _ManagePromiseResponse<string>(FuncID.virtualPayPerPlayPurchase);
		}


		public Promise<IAPManager.BuyState> VirtualPurchase(int tradeID)
		{

			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.virtualPurchase.ToString();
			// The trade id is sent as a string.
			jsonMessage["trade"] = tradeID.ToString ();
			_SendMsg(jsonMessage.ToJson());
			MasterNetManager.Instance.RegisterTimer(FuncID.virtualPurchase);
			return _ManagePromiseResponse<IAPManager.BuyState>(FuncID.virtualPurchase);
		}

		public Promise<IAPManager.PurchaseState> SendValidatePurchaseApple(string receipt, string productId, string status, string localPrice, string localCurrency, string euroPrice)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.appleValidatePurchase.ToString();
			jsonMessage["receiptData"] = receipt;
			jsonMessage["productIdentifier"] = productId;
			_SetValidatePurchaseCommunData(jsonMessage, status, localPrice, localCurrency, euroPrice);

			_SendMsg(jsonMessage.ToJson());
			MasterNetManager.Instance.RegisterTimer(FuncID.appleValidatePurchase);

			Debug.Log("IAPManager: VALIDATE PURCHASE PARAMS:");
			Debug.Log("IAPManager: productIdentifier: " + productId);
			Debug.Log("IAPManager: DNA status: " + status);
			Debug.Log("IAPManager: DNA localPrice: " + localPrice);
			Debug.Log("IAPManager: DNA localCurrency: " + localCurrency);
			Debug.Log("IAPManager: DNA euroPrice: " + euroPrice);
			string id = _GetValidatePurchasePromiseId(productId);

			Debug.Log("IAPManager: validate promise id " + id);
			// Validation waits 60 seconds instead of the default 15, under the shared id from
			// _GetValidatePurchasePromiseId.
			return _ManagePromiseResponse<IAPManager.PurchaseState>(id, 60);
		}

		public Promise<IAPManager.PurchaseState> SendValidatePurchaseGoogle(string receipt, string productId, string packageName,
																			string token, string signature, string status,
																			string localPrice, string localCurrency, string euroPrice)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.googleValidatePurchase.ToString();
			jsonMessage["receipt"] = receipt;
			jsonMessage["productId"] = productId;
			jsonMessage["packageName"] = packageName;
			jsonMessage["token"] = token;
			jsonMessage["itemType"] = "time";
			jsonMessage["signature"] = signature;
			_SetValidatePurchaseCommunData(jsonMessage, status, localPrice, localCurrency, euroPrice);

			_SendMsg(jsonMessage.ToJson());
			MasterNetManager.Instance.RegisterTimer(FuncID.googleValidatePurchase);

			Debug.Log("IAPManager: VALIDATE PURCHASE PARAMS:");
			Debug.Log("IAPManager: productId: " + productId);
			Debug.Log("IAPManager: packageName: " + packageName);
			Debug.Log("IAPManager: itemType: time");
			Debug.Log("IAPManager: DNA status: " + status);
			Debug.Log("IAPManager: DNA localPrice: " + localPrice);
			Debug.Log("IAPManager: DNA localCurrency: " + localCurrency);
			Debug.Log("IAPManager: DNA euroPrice: " + euroPrice);
			string id = _GetValidatePurchasePromiseId(productId);

			Debug.Log("IAPManager: validate promise id " + id);
			return _ManagePromiseResponse<IAPManager.PurchaseState>(id, 60);
		}


		/// <summary>
		/// Fields common to both store validation requests.
		/// </summary>
		private void _SetValidatePurchaseCommunData(LitJson.JsonData data, string status, string localPrice, string localCurrency, string euroPrice)
		{
			data["status"] = status;
			data["price_local"] = localPrice;
			data["currency_local"] = localCurrency;
			data["customer_price_euro"] = euroPrice;
		}
		#endregion

		public void SendUpdateCoinRegenStatus()
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.updateCoinRegenStatus.ToString();
			_SendMsg(jsonMessage.ToJson());
		}

		public Promise SendRegisterDevice(string deviceToken, string providerName, string platform)
		{
			Debug.Log("Connection Manager : Device token " + deviceToken);
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.registerDeviceToHouston.ToString();
			// Token and provider are sent together and only when a token exists; platform is
			// always sent.
			if(string.IsNullOrEmpty(deviceToken) == false)
			{
				jsonMessage["deviceToken"] = deviceToken;
				jsonMessage["providerName"] = providerName;
			}
			jsonMessage["platform"] = platform;

			_SendMsg(jsonMessage.ToJson());
			MasterNetManager.Instance.RegisterTimer(FuncID.registerDeviceToHouston);
			// Resolved with null through NoData when the device-registration reply arrives.
			return _ManagePromiseResponse<NoData>(FuncID.registerDeviceToHouston);
		}

		public void SendAdViewed(string songName)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.adViewed.ToString();
			jsonMessage["song"] = songName;
			_SendMsg(jsonMessage.ToJson());
		}

		public void SendIngameMessages()
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.getInGameMessages.ToString();
			jsonMessage["lang"] = LocalizationManager.Instance.ComputeLanguageCode();
			jsonMessage["messageType"] = "popup";
			_SendMsg(jsonMessage.ToJson());
		}

		public Promise SendGDPRSettings(GDPRSettings settings)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.setGDPRFields.ToString();
			jsonMessage["persoDiscount"] = settings.persoDiscount;
			jsonMessage["processData"] = settings.processData;
			_SendMsg(jsonMessage.ToJson());
			// Resolved or rejected by _OnSetGDPRFields, depending on err.
			return _ManagePromiseResponse<NoData>(FuncID.setGDPRFields);
		}

		public Promise<GDPRSettings> GetGDPRSettings()
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.getGDPRFields.ToString();
			_SendMsg(jsonMessage.ToJson());
			return _ManagePromiseResponse<GDPRSettings>(FuncID.getGDPRFields);
		}

		public Promise SendCOPPAAge(int age)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.setCOPPAFields.ToString();
			jsonMessage["age"] = age;
			_SendMsg(jsonMessage.ToJson());
			// Resolved or rejected by _OnSetCOPPAFields, depending on err.
			return _ManagePromiseResponse<NoData>(FuncID.setCOPPAFields);
		}

		public Promise<COPPAAge> GetCOPPAAge()
		{
			// Answered locally with no server call: the age stored in PlayerPrefs under coppaAge,
			// or 0 if none was saved, resolved after half a second.
			Deferred<COPPAAge> defered = new Deferred<COPPAAge>();
			COPPAAge coppaAge = new COPPAAge();
			coppaAge.age = PlayerPrefs.GetInt("coppaAge", 0);
			UIManager.Instance.DelayTimeCall(0.5f, () => {
				defered.Resolve(coppaAge);
			});

			return defered.Promise;
		}

		public void SendQuickJoinObject(string songID = "")
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.joinRoom.ToString();
			// An empty id, the default, falls back to the default song.
			jsonMessage["song"] = songID == string.Empty ? SongData.Instance.DefaultSongID : songID;
			jsonMessage["mode"] = BasicFunc.GetGameModeToString();
			jsonMessage["region"] = "DEV";
			_SendMsg(jsonMessage.ToJson());
		}

		public void SendNotifyData(string type)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.notifyData.ToString();
			// The type goes under the "type" key held in FUNC_TYPE.
			jsonMessage[FUNC_TYPE] = type;
			_SendMsg(jsonMessage.ToJson());
		}

		public void SendUpdateDnaData(string dnaData)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.updateDnaData.ToString();
			jsonMessage["dnaData"] = dnaData;
			_SendMsg(jsonMessage.ToJson());
		}

		public Promise<Promo> GetPromos(UnityAction<Promo> onResponse)
		{
			LitJson.JsonData jsonMessage = new LitJson.JsonData();
			jsonMessage[FuncID.func.ToString()] = FuncID.getPromos.ToString();
			_SendMsg(jsonMessage.ToJson());

			// Pending under the getPromos id with the default timeout.
			return _ManagePromiseResponse<Promo>(FuncID.getPromos);
		}
	}
}
