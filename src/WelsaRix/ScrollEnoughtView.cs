using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
	/// <summary>On a ScrollRect: tells whether its content is larger than its viewport, so that it can scroll.</summary>
	public class ScrollEnoughtView : MonoBehaviour
	{
		public bool CanScroll()
		{
			ScrollRect scrollRect = GetComponent<ScrollRect>();
			Rect view = (scrollRect.viewport != null ? scrollRect.viewport : GetComponent<RectTransform>()).rect;
			Rect content = scrollRect.content.rect;
			return (scrollRect.horizontal && content.width > view.width) || (scrollRect.vertical && content.height > view.height);
		}
	}
}
