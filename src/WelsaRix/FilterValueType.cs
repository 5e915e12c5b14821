namespace WelsaRix
{
	/// <summary>How a song stands for the player, for filtering the catalogue.</summary>
	public enum FilterValueType
	{
		Never_Played
	}
}
