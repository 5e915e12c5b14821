using System.IO;

namespace WelsaRix
{
	/// <summary>Folders of the data folder.</summary>
	public static class FileManager
	{
		public static void CreateDirectory(string path)
		{
			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);
		}
	}
}
