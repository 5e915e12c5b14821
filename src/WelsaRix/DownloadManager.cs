using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace WelsaRix
{
	/// <summary>
	/// Fetches files over HTTP into the download folder, one at a time: the plain list first, in
	/// order, then the priority list by sort value, which StopDLPrioList holds back. Each file's
	/// callback gets a DownloadStateData. A full disk stops every download until
	/// ResetNoFreeSpaceState.
	/// </summary>
	public class DownloadManager : Manager
	{
		private static DownloadManager s_instance;
		private readonly List<DownloadFileData> _list = new List<DownloadFileData>();
		private List<DownloadFileData> _prioList = new List<DownloadFileData>();
		private readonly HashSet<string> _downloaded = new HashSet<string>();
		private DownloadFileData _current;
		private WWW _www;
		private bool _stopNoFreeSpace;

		/// <summary>Holds the priority list back (while a purchase is validated).</summary>
		public bool StopDLPrioList;

		public static DownloadManager Instance
		{
			get { return s_instance; }
		}

		public bool StopNoFreeSpace
		{
			get { return _stopNoFreeSpace; }
		}

		public override void Init()
		{
			s_instance = this;
		}

		public void Download(DownloadFileData data)
		{
			_list.Add(data);
		}

		public void DownloadFileWithPriority(DownloadFileData data)
		{
			data.priority = true;
			_prioList.Add(data);
		}

		/// <summary>
		/// The songs in the order of SongData.SortedSongInfo, each bundle before its big cover.
		/// </summary>
		public void BasicSongSort()
		{
			SongData songData = SongData.Instance;
			List<SongInfo> songs = songData.SortedSongInfo;
			foreach (DownloadFileData data in _prioList)
			{
				int index = songs.FindIndex(s => s.id == data.id || songData.GetBigCoverID(s.id) == data.id);
				if (index >= 0 && (data.contentType == ContentType.Song || data.contentType == ContentType.BigCover))
					data.sortValue = index * 2 + (data.contentType == ContentType.BigCover ? 1 : 0);
			}
			_SortPrioList();
		}

		/// <summary>
		/// The avatars shown now are downloaded before anything else in the priority list.
		/// </summary>
		public void DownloadAvatarsSetSortValues(List<int> avatarIds)
		{
			foreach (DownloadFileData data in _prioList)
			{
				if (data.contentType == ContentType.Avatar && avatarIds.Exists(a => a.ToString() == data.id))
					data.sortValue = -1;
			}
			_SortPrioList();
		}

		/// <summary>
		/// True when the file has been downloaded in this run, or the song is saved from an earlier
		/// one.
		/// </summary>
		public bool IsFileDownloaded(string id)
		{
			if (_downloaded.Contains(id))
				return true;
			DatasManager.SongSaveJSON saves = DatasManager.Instance.songSaveContainer;
			return saves != null && saves.songSaveList.Exists(s => s.IDSong == id && s.version > 0);
		}

		public void ResetNoFreeSpaceState()
		{
			_stopNoFreeSpace = false;
		}

		public override void Run()
		{
			if (_www != null)
			{
				if (_www.isDone)
					_EndDownload();
				return;
			}
			if (_stopNoFreeSpace)
				return;

			_current = _Next();
			if (_current == null)
				return;
			if (_current.contentType != ContentType.Other)
				EventManager.Instance.SendEvent(EventSignal.DownloadContentStart, _current);
			Debug.Log("DownloadManager: downloading " + _current.url);
			_www = new WWW(_current.url);
		}

		public override void OnDelete()
		{
			if (_www != null)
				_www.Dispose();
			_www = null;
		}

		private DownloadFileData _Next()
		{
			List<DownloadFileData> list = _list;
			if (list.Count == 0)
			{
				if (StopDLPrioList || _prioList.Count == 0)
					return null;
				// The views showing avatars ask for theirs first (DownloadAvatarsSetSortValues).
				if (_prioList.Exists(d => d.contentType == ContentType.Avatar))
					EventManager.Instance.SendEvent(EventSignal.AvatarDownloadSort);
				list = _prioList;
			}
			DownloadFileData next = list[0];
			list.RemoveAt(0);
			return next;
		}

		private void _EndDownload()
		{
			DownloadFileData data = _current;
			WWW www = _www;
			_current = null;
			_www = null;

			var stateData = new DownloadStateData(DownloadState.End, data.id, data.version);
			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.LogError("DownloadManager: " + data.url + " failed: " + www.error);
				stateData.state = DownloadState.Error;
			}
			else
			{
				try
				{
					DownloadContentManager.Instance.StoreContent(data, www.bytes);
					_downloaded.Add(data.id);
					Debug.Log("DownloadManager: " + data.id + " stored in " + data.localPath);
				}
				catch (IOException e) when ((e.HResult & 0xFFFF) == 39 || (e.HResult & 0xFFFF) == 112)
				{
					// Disk full: the file waits at the head of its list until ResetNoFreeSpaceState.
					Debug.LogError("DownloadManager: no free space for " + data.localPath);
					_stopNoFreeSpace = true;
					(data.priority ? _prioList : _list).Insert(0, data);
					www.Dispose();
					return;
				}
				catch (Exception e)
				{
					Debug.LogError("DownloadManager: " + data.localPath + " not stored: " + e.Message);
					stateData.state = DownloadState.Error;
				}
			}
			www.Dispose();

			if (data.callback != null)
				data.callback(stateData);
		}

		private void _SortPrioList()
		{
			// OrderBy keeps the queue order among equal sort values.
			_prioList = _prioList.OrderBy(d => d.sortValue).ToList();
		}
	}
}
