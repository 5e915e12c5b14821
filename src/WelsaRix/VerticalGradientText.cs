using UnityEngine;

namespace WelsaRix
{
	/// <summary>The colour pairs a shop card's text can take.</summary>
	public enum GradiantColorType
	{
		Shop_Card_Normal_Deal,
		Shop_Card_Best_Deal
	}

	/// <summary>A text coloured from a top colour to a bottom colour (no mesh is drawn here: the colours are kept).</summary>
	public class VerticalGradientText : MonoBehaviour
	{
		public Color topColor = Color.white;
		public Color bottomColor = Color.white;

		public void SetGradiantType(GradiantColorType type)
		{
			if (type == GradiantColorType.Shop_Card_Best_Deal)
			{
				topColor = new Color(1f, 0.9f, 0.4f);
				bottomColor = new Color(1f, 0.6f, 0.1f);
			}
			else
			{
				topColor = Color.white;
				bottomColor = new Color(0.8f, 0.8f, 0.8f);
			}
		}
	}
}
