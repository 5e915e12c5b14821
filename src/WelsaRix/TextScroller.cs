/*
 * Slides a Text leftward each frame by _speed times the frame time while its preferred width
 * exceeds the box, and snaps it back to where it started once it has moved past the overflow;
 * StartScrolling records that start and StopScrolling restores it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
	/// <summary>Scrolls a text too wide for its box sideways, in a loop, until stopped.</summary>
	public class TextScroller : MonoBehaviour
	{
		[SerializeField]
		private Text _scrolledText;
		[SerializeField]
		private float _speed = 100f;

		private Vector2 _startPosition;

		public Text ScrolledText
		{
			get { return _scrolledText; }
		}

		/// <summary>The running scroll, null when stopped.</summary>
		public Coroutine scrollingCoroutine { get; private set; }

		public void StartScrolling()
		{
			StopScrolling();
			// Read after StopScrolling has restored the old start, so restarting never records a
			// mid-scroll position.
			_startPosition = _scrolledText.rectTransform.anchoredPosition;
			scrollingCoroutine = StartCoroutine(_Scroll());
		}

		public void StopScrolling()
		{
			if (scrollingCoroutine == null)
				return;
			StopCoroutine(scrollingCoroutine);
			scrollingCoroutine = null;
			_scrolledText.rectTransform.anchoredPosition = _startPosition;
		}

		private IEnumerator _Scroll()
		{
			RectTransform box = transform as RectTransform;
			RectTransform text = _scrolledText.rectTransform;
			while (true)
			{
				// Text that fits its box stays still.
				float overflow = _scrolledText.preferredWidth - (box != null ? box.rect.width : 0f);
				if (overflow > 0f)
				{
					Vector2 position = text.anchoredPosition;
					position.x -= _speed * Time.deltaTime;
					// With overflow 50 and start x 0, x wraps to 0 once it falls below -50.
					if (position.x < _startPosition.x - overflow)
						position.x = _startPosition.x;
					text.anchoredPosition = position;
				}
				yield return null;
			}
		}
	}
}
