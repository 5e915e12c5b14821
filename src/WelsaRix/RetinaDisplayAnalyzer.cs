using UnityEngine;

namespace WelsaRix
{
	/// <summary>The display's density step: the nearest whole multiple of 160 dpi, from 1 to 3.</summary>
	public static class RetinaDisplayAnalyzer
	{
		public static int scaleFactor
		{
			get { return Mathf.Clamp(Mathf.RoundToInt(Screen.dpi / 160f), 1, 3); }
		}
	}
}
