namespace WelsaRix
{
	/// <summary>
	/// A catalogue song against the saved songs: not saved, saved at an older version, or saved at
	/// this one.
	/// </summary>
	public enum SongUpdateStatus
	{
		New,
		Updated,
		Same
	}
}
