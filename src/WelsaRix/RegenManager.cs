using UnityEngine;

namespace WelsaRix
{
	/// <summary>
	/// Counts down to the server's next coin regeneration tick (given by hello and
	/// updateCoinRegenStatus) for the coin HUD, and asks the server for the new regen status once
	/// the tick is due.
	/// </summary>
	public class RegenManager : Manager
	{
		private static RegenManager s_instance;
		// Time.realtimeSinceStartup at which the next tick is due; negative while none is known.
		private float _nextRegenTime = -1f;
		private bool _statusAsked = false;

		public static RegenManager Instance { get { return s_instance; } }

		public override void Init()
		{
			s_instance = this;
		}

		public void SetCurrentTimeSpan(int nextRegenInMillisecond)
		{
			_nextRegenTime = Time.realtimeSinceStartup + nextRegenInMillisecond / 1000f;
			_statusAsked = false;
		}

		public override void Run()
		{
			if (_nextRegenTime < 0f || _statusAsked || Time.realtimeSinceStartup < _nextRegenTime || !_IsRegenerating())
				return;
			_statusAsked = true;
			ConnectionManager.Instance.SendUpdateCoinRegenStatus();
		}

		/// <summary>
		/// The time left to the next tick as m:ss, or empty when no coins regenerate (no tick known,
		/// or the balance at the regen cap).
		/// </summary>
		public string GetRegenTickFormatted()
		{
			if (_nextRegenTime < 0f || !_IsRegenerating())
				return string.Empty;
			int seconds = System.Math.Max(0, Mathf.CeilToInt(_nextRegenTime - Time.realtimeSinceStartup));
			return (seconds / 60) + ":" + (seconds % 60).ToString("00");
		}

		private bool _IsRegenerating()
		{
			CoinRegenParams regen = AppCoreDatas.Instance.CoinRegenValue;
			return regen != null && AppCoreDatas.Instance.Coins < regen.regenCoinsCap;
		}
	}
}
