using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Localization
{
	/// <summary>A label whose Text shows a string of the data file (by id) or a text given as is.</summary>
	[RequireComponent(typeof(Text))]
	public class LocalizedText : MonoBehaviour
	{
		private Text _label;

		private Text Label
		{
			get
			{
				if (_label == null)
					_label = GetComponent<Text>();
				return _label;
			}
		}

		public void SetText(string text)
		{
			Label.text = text;
		}

		public void SetLocId(int locId)
		{
			SetLocId(locId, null);
		}

		public void SetLocId(int locId, List<object> parameters)
		{
			SetText(LocalizationManager.Instance.GetLocalizedString(locId, parameters));
		}

		public void setFontSize(int size)
		{
			Label.fontSize = size;
		}

		/// <summary>The text's anchor in its box; the paragraph alignment follows from the anchor here.</summary>
		public void SetBodyTextAlignment(TextAnchor anchor, TextAlignment alignment)
		{
			Label.alignment = anchor;
		}
	}
}
