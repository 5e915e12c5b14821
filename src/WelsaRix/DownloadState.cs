namespace WelsaRix
{
	/// <summary>How a download ended.</summary>
	public enum DownloadState
	{
		End,
		Error
	}
}
