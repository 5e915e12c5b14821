namespace WelsaRix
{
	/// <summary>What a queued MessageData carries from the network thread to the main thread.</summary>
	public enum MessageType
	{
		CONNECT_HANDLER,
		SERVER_MESSAGE,
		SEND_TO_SEVER,
		DISCONNECT_FROM_SERVER
	}
}
