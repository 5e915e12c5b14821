namespace WelsaRix
{
	/// <summary>The popups the server records as seen (popupDisplayedOnClient), sent by name.</summary>
	public enum SeenPopupID
	{
		CompensationPopup
	}
}
