using UnityEngine;

namespace WelsaRix
{
	/// <summary>The room block of the header (shown on the cover flow, hidden elsewhere).</summary>
	public class RoomView : MonoBehaviour
	{
	}
}
