using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace WelsaRix
{
	/// <summary>
	/// The server's in-game messages shown as dynamic popups: the ones not seen yet are kept,
	/// heaviest first, their images downloaded, and each one shown by DynamicPopUp once its image is
	/// there, then saved as seen so it is not shown again.
	/// </summary>
	public class DynamicPopUpManager : Manager
	{
		private const string IMAGES_FOLDER = "DynamicPopups/";

		private static DynamicPopUpManager s_instance;
		private List<IngameMessageData> _messages = new List<IngameMessageData>();
		private bool _showPending;

		/// <summary>The downloaded images by message id; DynamicPopUp frees one when its popup closes.</summary>
		public Dictionary<string, Texture> imagesDownloaded = new Dictionary<string, Texture>();

		public static DynamicPopUpManager Instance
		{
			get { return s_instance; }
		}

		public override void Init()
		{
			s_instance = this;
		}

		public void SortMessages(IngameMessages messages)
		{
			List<string> seen = DatasManager.Instance.playerSaveJson.displayedStartupMessageID;
			List<IngameMessageData> received = messages.data ?? new List<IngameMessageData>();
			// OrderByDescending keeps the server's order among equal weights.
			_messages = received.Where(m => !seen.Contains(m.id)).OrderByDescending(m => m.weight).ToList();
			Debug.Log("DynamicPopUpManager: " + _messages.Count + " of " + received.Count + " in-game message(s) to show");

			foreach (IngameMessageData message in _messages)
			{
				_DownloadImage(message);
			}
		}

		public void SaveViewedDynPopup(string id)
		{
			DatasManager datas = DatasManager.Instance;
			if (datas.playerSaveJson.displayedStartupMessageID.Contains(id))
				return;

			datas.playerSaveJson.displayedStartupMessageID.Add(id);
			datas.SavePlayerInfo();
			Debug.Log("DynamicPopUpManager: message " + id + " seen");
		}

		public void CheckDynPopupToDisplay()
		{
			CheckDynPopupToDisplayRet();
		}

		/// <summary>
		/// Shows the next message whose image is downloaded, once the popup is hidden; false, and
		/// NoMoreDynamicPPAvailable sent, when there is none.
		/// </summary>
		public bool CheckDynPopupToDisplayRet()
		{
			if (_showPending)
				return true;

			IngameMessageData next = _messages.Find(m => imagesDownloaded.ContainsKey(m.id));
			if (next == null)
			{
				EventManager.Instance.SendEvent(EventSignal.NoMoreDynamicPPAvailable);
				return false;
			}

			_messages.Remove(next);
			_showPending = true;
			DynamicPopUp popup = UIManager.Instance.GetController<DynamicPopUp>(ControllerViewID.DynamicPopup);
			UIManager.Instance.WaitUntil(() => popup.State == ControllerState.Hidden, () =>
			{
				_showPending = false;
				popup.Data = next;
				UIManager.Instance.ShowView(popup);
			});
			return true;
		}

		/// <summary>Goes on with the popups when a screen gets the focus back, if one is ready.</summary>
		public void DisplayPopupFlow()
		{
			if (_messages.Exists(m => imagesDownloaded.ContainsKey(m.id)))
			{
				CheckDynPopupToDisplay();
			}
		}

		private void _DownloadImage(IngameMessageData message)
		{
			if (message.images == null || message.images.Count == 0 || imagesDownloaded.ContainsKey(message.id))
				return;

			string url = message.images[0].publicUrl;
			string localPath = IMAGES_FOLDER + message.id + Path.GetExtension(new System.Uri(url).AbsolutePath);
			DownloadManager.Instance.Download(new DownloadFileData(url, message.id, 0, localPath, ContentType.Other, (object arg) =>
			{
				DownloadStateData state = (DownloadStateData)arg;
				if (state.state != DownloadState.End)
				{
					Debug.LogError("DynamicPopUpManager: image of message " + message.id + " not downloaded");
					return;
				}

				Texture2D texture = new Texture2D(2, 2);
				if (!texture.LoadImage(DownloadContentManager.Instance.LoadBinaryResource(localPath)))
				{
					Debug.LogError("DynamicPopUpManager: image of message " + message.id + " is not an image");
					Object.Destroy(texture);
					return;
				}
				imagesDownloaded[message.id] = texture;
			}));
		}
	}
}
