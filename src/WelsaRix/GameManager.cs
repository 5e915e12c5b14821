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
			_songStart = songStart;
			_videoDelay = songStart.videoDelay;
			ScoreFromServer = 0;
			isStalling = false;
		}
	}
}
