using System.IO;

namespace WelsaRix
{
	/// <summary>
	/// The downloaded content in the download folder (AppCoreDatas.downloadContentPath): stores what
	/// DownloadManager fetched, a song's zip unpacked into its folder, and reads files back.
	/// </summary>
	public class DownloadContentManager : Manager
	{
		private static DownloadContentManager s_instance;

		public static DownloadContentManager Instance
		{
			get { return s_instance; }
		}

		public override void Init()
		{
			s_instance = this;
		}

		public string GetFullPath(string fileName)
		{
			return AppCoreDatas.Instance.downloadContentPath + fileName;
		}

		/// <summary>The text of a downloaded file, or null when it is not there.</summary>
		public string LoadResource(string fileName)
		{
			string path = GetFullPath(fileName);
			return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		/// <summary>The bytes of a downloaded file, or null when it is not there.</summary>
		public byte[] LoadBinaryResource(string fileName)
		{
			string path = GetFullPath(fileName);
			return File.Exists(path) ? File.ReadAllBytes(path) : null;
		}

		public void StoreContent(DownloadFileData data, byte[] bytes)
		{
			string path = GetFullPath(data.localPath);
			if (data.contentType == ContentType.Song)
			{
				string zipPath = Path.Combine(AppCoreDatas.Instance.downloadTempPath, data.id + ".zip");
				File.WriteAllBytes(zipPath, bytes);
				ZipUtil.Unzip(zipPath, path);
				File.Delete(zipPath);
				return;
			}
			FileManager.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, bytes);
		}
	}
}
