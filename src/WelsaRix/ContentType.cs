namespace WelsaRix
{
	/// <summary>
	/// What a downloaded file is, which decides how it is stored: a song comes as a zip unpacked
	/// into its folder.
	/// </summary>
	public enum ContentType
	{
		Other,
		Song,
		BigCover,
		Avatar
	}
}
