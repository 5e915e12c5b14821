// Stand-in for the engine plug-in ZipUtil (unzipping on the device), handing on to
// System.IO.Compression. See the README.
using System.IO;
using System.IO.Compression;

public class ZipUtil
{
	/// <summary>Extracts every entry of the archive into the folder, replacing files already there.</summary>
	public static void Unzip(string zipFilePath, string location)
	{
		Directory.CreateDirectory(location);
		using (ZipArchive archive = ZipFile.OpenRead(zipFilePath))
		{
			foreach (ZipArchiveEntry entry in archive.Entries)
			{
				string path = Path.GetFullPath(Path.Combine(location, entry.FullName));
				if (entry.FullName.EndsWith("/"))
				{
					Directory.CreateDirectory(path);
					continue;
				}
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				entry.ExtractToFile(path, true);
			}
		}
	}
}
