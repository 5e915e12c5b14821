using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelsaRix
{
	/// <summary>
	/// The song in play: the one chosen on the carousel or by the room's controller, its coach,
	/// its start on the server's clock, and the score the server gave at its end.
	/// </summary>
	public class GameManager : Manager
	{
		private static GameManager s_instance;

		private string _currentSongID;
		private string _currentCategoryID;
		private SongStart _songStart;
		private int _videoDelay;

		/// <summary>The moves of a song, in its bundle's SONGID.json: name, start and length in milliseconds.</summary>
		[Serializable]
		public class SongMove
		{
			public string name;
			public int time;
			public int duration;
		}

		[Serializable]
		public class SongMoves
		{
			public List<SongMove> moves;
		}

		/// <summary>The score of a song danced perfectly, shared among its moves.</summary>
		public const int MaxScore = 13333;
		static readonly string[] s_ratings = { "missed", "ok", "good", "super", "perfect" };

		private List<SongMove> _moves;
		private int _moveIndex;
		private float _danceStart;
		private readonly List<BufferedMove> _samples = new List<BufferedMove>();

		public int TotalScore { get; private set; }

		public int coachIndex;
		public int ScoreFromServer;
		/// <summary>True while the screen's video waits for data (bufferStart to bufferEnd).</summary>
		public bool isStalling;

		public static GameManager Instance
		{
			get { return s_instance; }
		}

		public string CurrentSongID
		{
			get { return _currentSongID; }
		}

		public string CurrentCategoryID
		{
			get { return _currentCategoryID; }
		}

		/// <summary>When the song's video starts, in server milliseconds (the start plus the video delay).</summary>
		public long GameStartTime
		{
			get { return _songStart == null ? 0 : _songStart.songStart + _videoDelay; }
		}

		public override void Init()
		{
			s_instance = this;
			EventManager.Instance.RegisterEvent(this, EventSignal.SongEnd, (object obj) => _EndDance(true));
			EventManager.Instance.RegisterEvent(this, EventSignal.SongAborted, (object obj) => _EndDance(false));
		}

		/// <summary>While a song plays: a motion sample a frame; each move ended is scored and reported.</summary>
		public override void Run()
		{
			if (_moves == null)
				return;
			double now = Time.realtimeSinceStartup - _danceStart - _videoDelay / 1000.0;
			Vector3 a = Input.acceleration;
			_samples.Add(new BufferedMove { time = now, x = a.x, y = a.y, z = a.z });
			while (_moveIndex < _moves.Count && now * 1000 >= _moves[_moveIndex].time + _moves[_moveIndex].duration)
			{
				SongMove move = _moves[_moveIndex];
				List<BufferedMove> inMove = _samples.FindAll(m => m.time * 1000 >= move.time);
				ScoreResult result = JDCScoringManager.Instance.ScoreMove(_songStart.songName, move.name, move.time / 1000.0, move.duration, inMove);
				TotalScore += Mathf.RoundToInt(result.rawScore * MaxScore / _moves.Count);
				if (_songStart.reportScore)
					ConnectionManager.Instance.SendPlayerScoreObject(TotalScore, _moveIndex, s_ratings[result.rating], _songStart.songNr);
				_samples.Clear();
				_moveIndex++;
			}
			if (_moveIndex == _moves.Count)
				_EndDance(true);
		}

		/// <summary>The dance stops; at the song's end the total is reported.</summary>
		private void _EndDance(bool report)
		{
			if (_moves == null)
				return;
			_moves = null;
			if (report && _songStart.reportScore)
				ConnectionManager.Instance.SendPlayerEndScoreObject(TotalScore, string.Empty, _songStart.songNr, 0);
			JDCScoringManager.Instance.Close(_songStart.songName);
		}

		/// <summary>A category of null keeps the current one.</summary>
		public void SetCurrentSongID(string songId, string categoryId = null)
		{
			_currentSongID = songId;
			if (categoryId != null)
				_currentCategoryID = categoryId;
		}

		/// <summary>A song not in the catalogue is replaced by the catalogue's default song.</summary>
		public void CheckSongIDViability()
		{
			SongData songData = SongData.Instance;
			if (songData.GetSong(_currentSongID) == null)
				SetCurrentSongID(songData.DefaultSongID, songData.DefaultCategory);
		}

		/// <summary>The screen moved the video start by this many milliseconds.</summary>
		public void AdjustGameStartTime(int delay)
		{
			_videoDelay = delay;
		}

		public void GameStart(SongStart songStart)
		{
			// Several views listen to the same songStart; the first call starts the dance.
			if (songStart == _songStart)
				return;
			_songStart = songStart;
			_videoDelay = songStart.videoDelay;
			ScoreFromServer = 0;
			isStalling = false;

			// The moves are scored against the song's classifiers, loaded from its bundle.
			byte[] json = DownloadContentManager.Instance.LoadBinaryResource(SongData.songDataFolderPath + songStart.songName + "/" + songStart.songName + ".json");
			_moves = json == null ? null : JsonUtility.FromJson<SongMoves>(System.Text.Encoding.UTF8.GetString(json)).moves;
			if (_moves == null)
				return;
			foreach (string name in new HashSet<string>(_moves.ConvertAll(m => m.name)))
				JDCScoringManager.Instance.Load(songStart.songName, name);
			_moveIndex = 0;
			TotalScore = 0;
			_samples.Clear();
			_danceStart = Time.realtimeSinceStartup;
		}
	}
}
