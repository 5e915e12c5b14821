using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
	/// <summary>
	/// The avatars' images: downloaded on first use into the avatar folder
	/// (AppCoreDatas.downLoadPathAvatars), from the song that gives the avatar (its app_avatars is
	/// the URL of its avatars' folder), listed in the avatar save, and shown through ResourceManager.
	/// </summary>
	public class AvatarPlayerData : Manager
	{
		private const string avatarFolder = "AvatarData/";
		private static AvatarPlayerData s_instance;
		private readonly HashSet<string> _downloading = new HashSet<string>();

		public static AvatarPlayerData Instance
		{
			get { return s_instance; }
		}

		public override void Init()
		{
			s_instance = this;
			DatasManager.Instance.LoadAvatarSave();
		}

		/// <summary>The first avatar the song gives, or -1 for none.</summary>
		public int GetAvatarFromSongID(string songId)
		{
			SongInfo song = SongData.Instance.GetSong(songId);
			return song != null && song.avatars != null && song.avatars.Length > 0 ? song.avatars[0] : -1;
		}

		public bool AvatarExistInFolder(string avatarId)
		{
			return File.Exists(AppCoreDatas.Instance.downLoadPathAvatars + avatarId + ".png");
		}

		/// <summary>
		/// Shows the avatar in the image, or downloads it first (AvatarDownloaded tells when);
		/// returns the path to free with ResourceManager.DestroyResource, null while it is not
		/// here.
		/// </summary>
		public string LoadAvatarAsync(string avatarId, RawImage image)
		{
			if (!AvatarExistInFolder(avatarId))
			{
				DownloadAvatar(avatarId);
				return null;
			}
			return ResourceManager.Instance.LoadTextureAsync(ResourceManager.avatarGroupId, avatarFolder + avatarId + ".png", image);
		}

		public void DownloadAvatar(string avatarId)
		{
			if (_downloading.Contains(avatarId))
				return;
			string url = _GetAvatarUrl(avatarId);
			if (url == null)
			{
				Debug.Log("AvatarPlayerData: no song of the catalogue gives avatar " + avatarId);
				return;
			}
			_downloading.Add(avatarId);
			DownloadManager.Instance.DownloadFileWithPriority(new DownloadFileData(url, avatarId, 0, avatarFolder + avatarId + ".png", ContentType.Avatar, _OnAvatarDownload));
		}

		private string _GetAvatarUrl(string avatarId)
		{
			foreach (SongInfo song in SongData.Instance.SortedSongInfo)
			{
				if (song.avatars != null && Array.Exists(song.avatars, a => a.ToString() == avatarId) && !string.IsNullOrEmpty(song.app_avatars))
					return song.app_avatars + "/" + avatarId + ".png";
			}
			return null;
		}

		private void _OnAvatarDownload(object arg)
		{
			DownloadStateData stateData = (DownloadStateData)arg;
			_downloading.Remove(stateData.Id);
			if (stateData.state != DownloadState.End)
				return;

			DatasManager datasManager = DatasManager.Instance;
			if (!datasManager.avatarSaveContainer.avatarSave.Exists(a => a.IDAvatar == stateData.Id))
			{
				datasManager.avatarSaveContainer.avatarSave.Add(new DatasManager.AvatarSave { IDAvatar = stateData.Id });
				datasManager.SaveAvatarDatas();
			}
			EventManager.Instance.SendEvent(EventSignal.AvatarDownloaded, stateData.Id);
		}
	}
}
