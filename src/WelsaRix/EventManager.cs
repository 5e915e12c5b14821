/*
 * Lets managers and views react to one another's signals: each registers a function for a signal
 * under an owner object, and SendEvent calls the matching functions at once, in registration
 * order, with an optional data object. All handlers sit in one list that registering,
 * unregistering and sending share. Instance is null until Init runs.
 */
using System.Collections.Generic;

namespace WelsaRix
{
	/// <summary>What EventManager carries from the app's parts to the handlers registered for it.</summary>
	public enum EventSignal
	{
		Connected,
		Disconnected,
		RoomWrong,
		RoomJoined,
		PlayerJoined,
		AutoParingSuccess,
		MasterChanged,
		PlayerKicked,
		PlayerChanged,
		ChromecastConnected,
		DisconnectChromecast,
		HomeEnter,
		HomeLeave,
		DataDownloadingStart,
		DataDownloadingDone,
		DownloadContentStart,
		SongDownloaded,
		SongBigCoverDownloaded,
		AvatarDownloaded,
		AvatarDownloadSort,
		AvatarBuyed,
		CoverflowBeginScrolling,
		CoverflowEndScrolling,
		SongInListClicked,
		SongNavRest,
		Favorite,
		VideoPreviewPlay,
		ShowLobby,
		UnShowLobby,
		MapIsLoading,
		SongStart,
		SongEnd,
		SongAborted,
		RacetrackColorUpdated,
		RoomVIPUpdated,
		PlayerVIPUpdated,
		WalletChange,
		UpdateWallet,
		VirtualPayPerPlayPurchase,
		CoinsRegenerated,
		CoinsUnderCap,
		ShopPayedSucess,
		ElligibleVideoReward,
		NoMoreDynamicPPAvailable
	}

	/// <summary>
	/// Hands each signal sent to the handlers registered for it, in the order they registered; an
	/// owner's handlers are dropped together.
	/// </summary>
	public class EventManager : Manager
	{
		public delegate void EventFunc(object data);

		class Handler
		{
			public object owner;
			public EventSignal signal;
			public EventFunc func;
		}

		private static EventManager s_instance;
		private readonly List<Handler> _handlers = new List<Handler>();

		public static EventManager Instance
		{
			get { return s_instance; }
		}

		public override void Init()
		{
			s_instance = this;
		}

		public void RegisterEvent(object owner, EventSignal signal, EventFunc func)
		{
			// Nothing checks for duplicates, so registering the same function twice calls it twice
			// on each send.
			_handlers.Add(new Handler { owner = owner, signal = signal, func = func });
		}

		public void UnregisterEvent(object owner)
		{
			// Owners are compared by reference.
			_handlers.RemoveAll(h => h.owner == owner);
		}

		public void UnregisterEvent(object owner, EventSignal signal)
		{
			_handlers.RemoveAll(h => h.owner == owner && h.signal == signal);
		}

		public void SendEvent(EventSignal signal)
		{
			SendEvent(signal, null);
		}

		public void SendEvent(EventSignal signal, object data)
		{
			// The copy lets handlers register or unregister while a signal is sent; those added
			// now wait for the next send, and Contains skips any removed earlier in this one.
			foreach (Handler h in _handlers.ToArray())
			{
				if (h.signal == signal && _handlers.Contains(h))
					h.func(data);
			}
		}
	}
}
