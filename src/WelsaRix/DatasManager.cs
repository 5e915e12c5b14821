using UnityEngine;
using System.Collections.Generic;
using System;

using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace WelsaRix
{
	/// <summary>
	/// Datas manager.
	/// A class to manage, load and save data for song and avatars.
	/// </summary>
	public class DatasManager : Manager
	{
		#region Singleton
		static private DatasManager s_instance;
		static public DatasManager Instance
		{
			get
			{
				return s_instance;
			}
		}
		#endregion
		
		public override void Init ()
		{
			if(s_instance != null)
                return;
            s_instance = this;
			
			// Every save path is rooted here, so this must be set before any load or save.
			BASE_PATH = Application.persistentDataPath + "/";
			
			// Player info is loaded as soon as the singleton is set.
			LoadPlayerInfo();
		}

		public override void OnDelete()
		{
			// The app's objects are gone; the next start loads the saves again.
			if (s_instance == this)
				s_instance = null;
		}
		
		
		#region Song datas

		public const string GAME_DATAS_FOLDER = "GameDatas/";
		
	    [Serializable]
        public class SongSave
        {
            public string IDSong = string.Empty;     //store the identification of the song.
			/// <summary>
			/// true: landscape download. false: portrait download.
			/// </summary>
			public bool bigCoverOnDevice = false;   // true: landscape download.   false: portrait download
			public long version = 0; // version as given by server
        }
		
        [Serializable]
        public class SongSaveJSON
        {
            public List<SongSave> songSaveList = new List<SongSave>();     //contains all the song datas to load them at start
        }

        public SongSaveJSON songSaveContainer = null;            //contains songs save.
        public const string SONG_SAVE_DATAS = "SongSave.json"; //filename where all the song datas are

        public void LoadSongSave()
        {
			// Never yields null: a missing or unreadable file gives a fresh default, written to disk
			// only where no file was.
			songSaveContainer = _Deserialize<SongSaveJSON>(GAME_DATAS_FOLDER, SONG_SAVE_DATAS);
		}

		public void SaveSongDatas()
		{
            // Nothing is written until LoadSongSave has created the container.
            if (songSaveContainer != null)
            {
                _Serialize(songSaveContainer, GAME_DATAS_FOLDER, SONG_SAVE_DATAS);
			}
		}
		#endregion

		#region Avatar Datas
        [Serializable]
        public class AvatarSave
        {
			public string IDAvatar = string.Empty;     //store the identification of the avatar.
        }

        [Serializable]
        public class AvatarSaveJSON
        {
            public List<AvatarSave> avatarSave = new List<AvatarSave>();     //contains all the avatar datas to load them at start
        }

        public AvatarSaveJSON avatarSaveContainer = null;			//contains avatars save.
        public const string AVATAR_SAVE_DATAS = "AvatarSave.json";	//filename where all the avatar datas are
        

        public void LoadAvatarSave()
        {
			avatarSaveContainer = _Deserialize<AvatarSaveJSON>(GAME_DATAS_FOLDER, AVATAR_SAVE_DATAS);
		}

		public void SaveAvatarDatas()
		{
            if (avatarSaveContainer != null)
            {
                _Serialize(avatarSaveContainer, GAME_DATAS_FOLDER, AVATAR_SAVE_DATAS);
			}
		}
		#endregion
		
		#region Tracking datas		
        [Serializable]
        public class TrackingInfo
        {
			public int sessionNb = 1;
			public int playerMapNb = 0;
			public int globalPlayTime = 0;
			public int globalDanceTime = 0;

			public int prevNbLTD = 0;

			public int searchCountLTD = 0;

			public int moneySpentLTD = 0;
			public int totPurchasesLTD = 0;

			public int totStoreVisitsLTD = 0;
			public int storeTimeSpentLTD = 0;

			public int conNbAttemptsLTD = 0;
			public int conNbAttemptsFailedLTD = 0;

			public int adCounter = 0;
			/// <summary>
			/// Not initialized here. It stays null for a new object but is filled when read from
			/// JSON.
			/// </summary>
			public List<string> playedSongs;
			public long dateConsecutiveDay = 0;
			public int consecutiveDay = 0;
			/// <summary>
			/// Defaults to silent login for profiles created without a stored value.
			/// </summary>
			public string profileOrigin = DNAManager.LoginType.SilentLogin.ToString();
        }
		
		private float _dnaLastDCUpdateTime;
		private const float _dnaDCUpdateDelay = 180f;
		
		/// <summary>
		/// Load & Save
		/// </summary>
        public void LoadPlayerInfo()
        {
			playerSaveJson = _Deserialize<PlayerSaveJSON>(GAME_DATAS_FOLDER, PLAYER_INFO_DATAS);
			// Assumes the load succeeded. _Deserialize always returns an object, so playerSaveJson
			// is non-null here.
			Debug.Log("<color=blue>Loaded player Id: " + playerSaveJson.playerID + "</color>");
		}
		
		/// <summary>
		/// Save the player info.
		/// </summary>
		public void SavePlayerInfo()
		{
			if (playerSaveJson != null)
			{
				_Serialize(playerSaveJson, GAME_DATAS_FOLDER, PLAYER_INFO_DATAS);
			}
		}

		/// <summary>
		/// Load the tracking info.
		/// </summary>
		public TrackingInfo LoadTracking()
		{
			// Each call returns a new object, and each call registers that object to be rewritten
			// on app quit.
			return _Deserialize<TrackingInfo>(TRACKING_INFO_FOLDER, TRACKING_INFO_DATAS);
		}
		
		/// <summary>
		/// Save the tracking info.
		/// </summary>
        public void SaveTrackingInfo(TrackingInfo trackingInfo)
        {
            if (trackingInfo != null)
            {
                _Serialize(trackingInfo, TRACKING_INFO_FOLDER, TRACKING_INFO_DATAS);
            }
        }

		public const string TRACKING_INFO_FOLDER = "Tracking/";
		public const string TRACKING_INFO_DATAS = "TrackingInfo.json"; //filename where the tracking datas are
		#endregion
		
		public const string PLAYER_INFO_DATAS = "PlayerInfo.json";
		[Serializable]
		public class PlayerSaveJSON
		{
			public string playerID;
			public string prefsScreenID;
			public bool showPrivacyForSubsc = false;
			public long lastRoomNumber;
			public bool hasPermissionBeenDenied;
			public int sessionCountRateUsPP;
			public List<string> displayedStartupMessageID = new List<string>();
			public bool canConnectToGPG;
			public bool isGPGAllowed = true;
			public List<int> ShouldAskPermission = new List<int>();
			public bool boughtOneDayPass = false;
			public List<string> playersWithPopulation = new List<string>();
			public List<LastDancePlayed> lastDancesPlayed = new List<LastDancePlayed>();
			/// <summary>
			/// -1 means the popup has not been seen yet.
			/// </summary>
			public double timeSpanDaysSeenPopupIntroPricePP = -1;
			
			public bool IsPlayerGotPopulation(string playerID)
			{
				// Membership test by exact player ID match.
				return !(playersWithPopulation.IndexOf(playerID) == -1);
			}
			
			public void SavePlayerIDGotPopulation(string playerID)
			{
				// Duplicates are not filtered. Each call appends and writes the whole player file
				// immediately.
				playersWithPopulation.Add(playerID);
				DatasManager.Instance.SavePlayerInfo();
			}
			
			#region CanConnectToGPG
			public void SaveCanConnectToGPG(bool connect)
			{
				canConnectToGPG = connect;
				DatasManager.Instance.SavePlayerInfo();
			}
			#endregion
			
			#region SaveBoughtOneDayPass
			public void SaveBoughtOneDayPass(bool state)
			{
				boughtOneDayPass = state;
				DatasManager.Instance.SavePlayerInfo();
			}
			#endregion
		}
		
        public string BASE_PATH = string.Empty;  //path where "Tracking" and "GameDatas" folders are
        public PlayerSaveJSON playerSaveJson = null;

        #region SaveDatas for FTUE States
        [Serializable]
        public class FTUEViewSaveJSON
        {
            public string ftueViewName = string.Empty;
            public int trigCount; //save here the potential the number of times this view has been trigger to display proper UI
        }

        [Serializable]
        public class FTUEStateValue
        {
            public string state;
            public string val;
        }

        [Serializable]
        public class FTUESaveJSON
        {
            public List<FTUEViewSaveJSON> viewSaves = new List<FTUEViewSaveJSON>();
            public List<FTUEStateValue> states = new List<FTUEStateValue>();
			/// <summary>
			/// JsonUtility skips this dictionary, so it is rebuilt at runtime and never persisted.
			/// </summary>
			[System.NonSerialized]
			public Dictionary<ControllerView.Manager.FTUECustomState, string> ftueCustomValuesDic = new Dictionary<ControllerView.Manager.FTUECustomState, string>();
        }
        public const string FTUE_STATE_DATAS = "FtueState.json";
	
        public FTUESaveJSON DEBUG_LoadFTUEState()
        {
			// manageStore is false, so this object is not rewritten on app quit.
			return _Deserialize<FTUESaveJSON>(GAME_DATAS_FOLDER, FTUE_STATE_DATAS, false);
		}

		public void DEBUG_SaveFTUEState(FTUESaveJSON ftueSave)
		{
			_Serialize(ftueSave, GAME_DATAS_FOLDER, FTUE_STATE_DATAS);
		}
        #endregion
		
		#region Datas files MANAGEMENT
		/// <summary>
		/// Loads T from BASE_PATH + folderName + fileName. If the file is missing, unreadable, or
		/// not valid JSON, a default T is created; only a missing file gets it written. With
		/// manageStore, a result read or newly written is also queued for saving again on quit.
		/// </summary>
		T _Deserialize<T>(string folderName, string fileName, bool manageStore = true) where T : new()
		{
			string path = BASE_PATH + folderName + fileName;
			
			T newData = default(T);
			
			if (File.Exists(path))
			{
				string json = _ReadTextFile(path);
				
				try
				{
					// Parse errors are logged only and fall through to the default-object path
					// below.
					newData = JsonUtility.FromJson<T>(json);
				}
				catch (System.Exception e)
				{
					UnityEngine.Debug.LogError("DatasManager: Exception " + e);
				}
			}
			
			if (newData == null)
			{
				newData = new T();
				
				// A save that is there but could not be read or parsed is left as it is: the
				// default is neither written over it now nor on quit.
				if (File.Exists(path))
					return newData;
				
				// The default is persisted immediately, so the file exists on the next launch.
				_Serialize(newData, folderName, fileName);
			}
			
			if (manageStore)
			{
				// The same reference is stored, so later changes to the returned object are what
				// gets saved on quit.
				_StoreDatas(newData, folderName, fileName);
			}
			
			return newData;
		}
		
		void _Serialize(object obj, string folderName, string fileName)
		{
			const bool IS_PRETTY_PRINT = false;
			// Compact JSON. JsonUtility writes only public or serialized fields of [Serializable]
			// types.
			var json = JsonUtility.ToJson(obj, IS_PRETTY_PRINT);
			_Serialize(json, folderName, fileName);
		}
		
		void _Serialize(string json, string folderName, string fileName)
		{
			if (!string.IsNullOrEmpty(folderName) && !File.Exists(BASE_PATH + folderName))
			{
				Directory.CreateDirectory(BASE_PATH + folderName);
			}
			
			var path = BASE_PATH + folderName + fileName;
			
			// Overwrites the whole file. There is no temp file, so a failure mid-write can leave a
			// partial file.
			_WriteTextFile(path, json);
		}
		
		[Serializable]
		public class SaveDatasContainer
		{
			public List<SaveDatas> saveDatas = new List<SaveDatas>();
		}
		
		[Serializable]
		public class SaveDatas
		{
			/// <summary>
			/// Typed as object, so JsonUtility would not serialize it. The container is only used
			/// in memory.
			/// </summary>
			public object objectToSave;
			public string fileName;
			public string folderPath;
		}
		
		private SaveDatasContainer datasToSave = new SaveDatasContainer();
		
		/// <summary>
		/// Entries are not de-duplicated, so loading the same file twice queues it twice. The later
		/// entry is written last.
		/// </summary>
		void _StoreDatas(object objectToSave, string folderPath, string fileName)
		{
			var newSaveData = new SaveDatas();
			
			newSaveData.objectToSave = objectToSave;
			newSaveData.folderPath = folderPath;
			newSaveData.fileName = fileName;
			
			datasToSave.saveDatas.Add(newSaveData);
		}
		
		/// <summary>
		/// Rewrites every object that _Deserialize queued (manageStore), in load order.
		/// </summary>
		public override void OnAppQuit()
		{
			var listToSaveDatas = datasToSave.saveDatas;
			for(int i = 0; i < datasToSave.saveDatas.Count; i ++)
			{
				var data = listToSaveDatas[i];
				_Serialize(data.objectToSave, data.folderPath, data.fileName);
			}
		}
		
		/// <summary>
		/// Returns null both for a missing file and for a read error. The error is logged.
		/// </summary>
		string _ReadTextFile(string fileNameFullPath)
		{
			if (File.Exists(fileNameFullPath))
			{
				try
				{
					Debug.Log("<color=yellow>Reading Text File: " + fileNameFullPath + "</color>");
					string content = null;
					
					using (FileStream fs = new FileStream(fileNameFullPath, FileMode.Open, FileAccess.Read))
					{
						using (StreamReader sr = new StreamReader(fs))
						{
							content = sr.ReadToEnd();
							sr.Close();
						}
						fs.Close();
					}
					
					return content;
				}
				catch (System.Exception e)
				{
					UnityEngine.Debug.LogError(e);
					return null;
				}
			}
			return null;
		}
		
		void _WriteTextFile(string fileNameFullPath, string text)
		{
			try
			{
				// FileMode.Create truncates an existing file before writing.
				using (FileStream fs = new FileStream(fileNameFullPath, FileMode.Create, FileAccess.Write))
				{
					using (StreamWriter sr = new StreamWriter(fs))
					{
						sr.Write(text);
						sr.Close();
					}
					fs.Close();
				}
			}
			catch (System.Exception e)
			{
				// Write failures are logged and swallowed. Callers cannot tell whether the save
				// happened.
				UnityEngine.Debug.LogError(e);
			}
		}
		
		#endregion
	}
}
