namespace Localization
{
	// The string ids the code names instead of a number; their texts are in strings.json.

	public enum LocalizedTextID
	{
		AvatarEndSongText = 9101,
		PopupClose = 9102,
		PopupSongNotPPPTextBtn = 9103,
		SlaveClickSongView = 9104,
		triggerCoinInstruction = 9105,
		triggerVIPInstruction = 9106
	}

	public enum LocalisationParams
	{
		FORCE_COINS_POPUP = 9201,
		FORCE_PIC_9 = 9202,
		IG_FORCELEFT = 9203,
		IG_FORCEQUIT = 9204,
		NO_BUTTON_57 = 9205,
		OK_QUITROOM_BUTTON_78 = 9206,
		WebviewTitle = 9207
	}

	/// <summary>Ids passed as they are (no cast) to GetLocalizedString and SetLocId.</summary>
	public static class LocType
	{
		public const int G_txt_Choose_GPG_Options = 9301;
		public const int G3_btn_Privacy_Settings = 9302;
	}

	public static class LocTerm
	{
		public const int ios_45_label_1_Z = 9401;
	}
}
