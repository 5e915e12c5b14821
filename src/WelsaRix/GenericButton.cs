using UnityEngine.Events;

namespace WelsaRix
{
	/// <summary>What a popup button shows and does: its text, its click callback and its look.</summary>
	public class GenericButton
	{
		/// <summary>The look of the button; the name is the animator trigger that shows it.</summary>
		public enum ButtonPopupType
		{
			Ok,
			No,
			Yes,
			QuitRoom
		}

		public string textLocalized;
		public UnityAction callbackClicked;
		public ButtonPopupType buttonPopupType;
	}
}
