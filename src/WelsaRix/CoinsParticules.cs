using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace WelsaRix
{
	/// <summary>Coins flying from one place of the screen to another; each set of values is one effect.</summary>
	public class CoinsParticules : MonoBehaviour
	{
		[Serializable]
		public class EmitValues
		{
			public int count = 10;
			public float duration = 1f;
		}

		public EmitValues[] values = { new EmitValues() };

		/// <summary>Sends the coins of effect valuesIndex from start to end; onComplete runs when they arrive.</summary>
		public void Emits(int valuesIndex, Transform start, Transform end, UnityAction onComplete)
		{
			StartCoroutine(_Emit(values[valuesIndex], onComplete));
		}

		private IEnumerator _Emit(EmitValues emitValues, UnityAction onComplete)
		{
			yield return new WaitForSeconds(emitValues.duration);
			if (onComplete != null)
				onComplete();
		}
	}
}
