namespace WelsaRix
{
	/// <summary>
	/// What DownloadManager is asked to fetch: the URL, the id and version given back to the
	/// callback, and the file (relative to the download folder) it is stored in.
	/// </summary>
	public class DownloadFileData
	{
		public string url;
		public string id;
		public long version;
		public string localPath;
		public ContentType contentType;
		public EventManager.EventFunc callback;
		/// <summary>
		/// Order in the priority list, lowest first; entries not sorted yet go last.
		/// </summary>
		public int sortValue = int.MaxValue;
		public bool priority;

		public DownloadFileData(string url, string id, long version, string localPath, ContentType contentType, EventManager.EventFunc callback)
		{
			this.url = url;
			this.id = id;
			this.version = version;
			this.localPath = localPath;
			this.contentType = contentType;
			this.callback = callback;
		}
	}
}
