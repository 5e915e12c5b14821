namespace WelsaRix
{
	/// <summary>
	/// What a download's callback gets: how it ended, and the id and version it was asked with.
	/// </summary>
	public class DownloadStateData
	{
		public DownloadState state;
		public string Id;
		public long version;

		public DownloadStateData(DownloadState state, string id, long version)
		{
			this.state = state;
			Id = id;
			this.version = version;
		}
	}
}
