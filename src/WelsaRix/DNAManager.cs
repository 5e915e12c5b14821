/*
 * Builds analytics events as JSON and sends them to the game server through ConnectionManager.
 * Each public Send method passes an event name and alternating field names and values to _Send,
 * which adds the event name and the current time. Init must run first: it sets the static Instance
 * and loads the stored tracking counters, which the Count methods and SendGameRoomJoined increase
 * and save back through DatasManager. Some public fields hold context that a later event reads,
 * and some of them are reset after sending.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace WelsaRix
{
	/// <summary>
	/// Analytics: each Send... records one event with its fields and hands it to the game server
	/// (the protocol's updateDnaData message). The tracking counters live in trackingInfo.
	/// </summary>
	public class DNAManager : Manager
	{
		/// <summary>
		/// These enums only supply string values for event fields, and each value is written with
		/// ToString.
		/// </summary>
		public enum PlayerDCAction { AfterHello, UpdateFTUE, EditDancerCard }
		public enum RoomIDEntry { None, AutoPairing }
		public enum JoinRoomFail { NONE, AutoPairingBadRoomNbr }
		public enum StoreCoinsAction { SongPurchase, CoinRegeneration }
		public enum LoginType { SilentLogin }
		public enum PopupActionType { OpenPopup, ClosePopup, ClickDeeplink, OpenShopFromIncentive, OpenShopFromWinBack, Yes, No }
		public enum ShopViewSource { None, DynamicPopup, EditDancerCard, IntroductoryPricePopup, HeaderView, SongCardView }
		public enum AdsPlacementFrom { PostGameLaunch }
		public enum PreviewVideoStopType { EndOfVideo, ChangeScreen, AnotherSongSelection }
		public enum LevelStopReason { PlayerQuitSong, PlayerLeaveRoom }

		/// <summary>
		/// Set by Init, so Instance returns null until Init has run.
		/// </summary>
		private static DNAManager s_instance;

		/// <summary>
		/// Loaded in Init and saved back after every counter change, so the counts carry over
		/// between sessions.
		/// </summary>
		public DatasManager.TrackingInfo trackingInfo;
		/// <summary>
		/// Set by the caller before a join attempt, then reported and reset to None by
		/// SendGameRoomJoined.
		/// </summary>
		public RoomIDEntry roomIDEntry;
		public string secondScreen;
		/// <summary>
		/// This field and the selection fields below describe the current store visit, which
		/// SendPlayerIAP and SendStoreExit report.
		/// </summary>
		public ShopViewSource shopViewSource;
		public int nbItemSelected;
		public string itemSelected = string.Empty;
		public string itemID;
		public StoreCoinsAction storeCoinsAction;
		/// <summary>
		/// SendPreviewStop reads this value, so it must be set before that call.
		/// </summary>
		public PreviewVideoStopType previewVideoStop;

		public static DNAManager Instance
		{
			get { return s_instance; }
		}

		public string ProfileId
		{
			get { return AppCoreDatas.Instance.PlayerID; }
		}

		public override void Init()
		{
			s_instance = this;
			trackingInfo = DatasManager.Instance.LoadTracking();
		}

		public void SendContextVip(DateTime date, DateTime expiration, bool isVip)
		{
			_Send("contextVip", "date", date.ToString("o"), "expiration", expiration.ToString("o"), "vip", isVip);
		}

		public void SendGameConnection(bool success, string session)
		{
			_Send("gameConnection", "success", success, "session", session, "sessionNb", trackingInfo.sessionNb);
		}

		public void SendGameCs()
		{
			_Send("gameCs", "internet", ConnectionManager.GetInternetConnectionType().ToString());
		}

		public void SendPlayerLogin()
		{
			_Send("playerLogin", "profileOrigin", trackingInfo.profileOrigin, "authType", FirstPartyManager.Instance.AuthType);
		}

		public void SendPlayerDancerCard(PlayerDCAction action)
		{
			AppCoreDatas datas = AppCoreDatas.Instance;
			_Send("playerDancerCard", "action", action.ToString(), "name", datas.PlayerName, "avatar", datas.AvatarID, "country", datas.CountryCode);
		}

		/// <summary>A room join attempt, counted in the tracking info.</summary>
		public void CountGameRoom()
		{
			trackingInfo.conNbAttemptsLTD++;
			DatasManager.Instance.SaveTrackingInfo(trackingInfo);
		}

		/// <summary>A song danced to its end, counted in the tracking info.</summary>
		public void CountPlayedMap()
		{
			trackingInfo.playerMapNb++;
			DatasManager.Instance.SaveTrackingInfo(trackingInfo);
		}

		public void SendGameRoomJoined(bool success, JoinRoomFail fail)
		{
			// A failure is counted and saved before sending, so failedAttempts already includes
			// it. For example, with 3 attempts and 1 earlier failure, a failed join sends attempts
			// 3 and failedAttempts 2. The attempts count only grows through CountGameRoom.
			if (!success)
			{
				trackingInfo.conNbAttemptsFailedLTD++;
				DatasManager.Instance.SaveTrackingInfo(trackingInfo);
			}
			_Send("gameRoomJoined", "success", success, "fail", fail.ToString(), "entry", roomIDEntry.ToString(),
				"attempts", trackingInfo.conNbAttemptsLTD, "failedAttempts", trackingInfo.conNbAttemptsFailedLTD);
			// Resetting the entry means the next join reports None unless the caller sets it
			// again.
			roomIDEntry = RoomIDEntry.None;
		}

		public void SendLevelRoomKick()
		{
			_Send("levelRoomKick", "room", AppCoreDatas.Instance.roomNumber, "secondScreen", secondScreen);
		}

		public void SendLevelStop(string songId, LevelStopReason reason)
		{
			// A null songId falls back to the current song.
			_Send("levelStop", "song", songId ?? GameManager.Instance.CurrentSongID, "reason", reason.ToString());
		}

		public void SendStoreCoinsChange(int amount, StoreCoinsAction action, string item)
		{
			_Send("storeCoinsChange", "amount", amount, "action", action.ToString(), "item", item);
		}

		public void SendPopupAction(ControllerViewID popup, PopupActionType action, string extra = "")
		{
			// The enum name of the view ID is sent as the popup field.
			SendPopupAction(popup.ToString(), action, extra);
		}

		public void SendPopupAction(string popup, PopupActionType action, string extra = "")
		{
			_Send("popupAction", "popup", popup, "action", action.ToString(), "extra", extra);
		}

		public void SendPreviewStart()
		{
			_Send("previewStart", "song", GameManager.Instance.CurrentSongID);
		}

		public void SendPreviewStop(bool fullScreen)
		{
			_Send("previewStop", "song", GameManager.Instance.CurrentSongID, "fullScreen", fullScreen, "stop", previewVideoStop.ToString());
		}

		public void SendGameAdStart(string adId, string provider, string type, bool loaded, AdsPlacementFrom placement)
		{
			_Send("gameAdStart", "ad", adId, "provider", provider, "type", type, "loaded", loaded, "placement", placement.ToString());
		}

		public void SendGameAdFinished(string provider, string type, int duration, int reward)
		{
			_Send("gameAdFinished", "provider", provider, "type", type, "duration", duration, "reward", reward);
		}

		public void SendPlayerIAP(ShopManager.ShopItem item, string error, string orderId, bool isIntroPrice)
		{
			_Send("playerIAP", "product", item.productId, "type", item.iapType.ToString(), "error", error, "order", orderId,
				"introPrice", isIntroPrice, "source", shopViewSource.ToString());
		}

		/// <summary>The store visit's selections go with its exit, and start again for the next one.</summary>
		public void SendStoreExit()
		{
			_Send("storeExit", "source", shopViewSource.ToString(), "nbItemSelected", nbItemSelected, "itemSelected", itemSelected);
			nbItemSelected = 0;
			itemSelected = string.Empty;
		}

		public void SendGameEula()
		{
			_Send("gameEula");
		}

		public void SendPlayerFavoriteChanged(bool favorite)
		{
			_Send("playerFavoriteChanged", "song", GameManager.Instance.CurrentSongID, "favorite", favorite);
		}

		/// <summary>Builds the event from name / value pairs and hands it to the server when connected.</summary>
		private void _Send(string eventName, params object[] fields)
		{
			// Fields are keyed by name, so a repeated name overwrites the earlier value. A field
			// named event or time would replace those two entries.
			var data = new Dictionary<string, object>();
			data["event"] = eventName;
			data["time"] = BasicFunc.getCurrentTime();
			// Fields are read in name and value pairs, and the i + 1 bound drops a trailing name
			// that has no value. For example, five fields give two pairs and the fifth is ignored.
			// Each name is cast to string, so a name of any other type throws.
			for (int i = 0; i + 1 < fields.Length; i += 2)
				data[(string)fields[i]] = fields[i + 1];
			string json = JsonConvert.SerializeObject(data);
			Debug.Log("DNAManager: " + json);
			ConnectionManager connection = ConnectionManager.Instance;
			// When there is no connection the event is only logged and is not kept for later.
			if (connection.Connected)
				connection.SendUpdateDnaData(json);
		}
	}
}
