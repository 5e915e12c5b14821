using UnityEngine;

namespace WelsaRix
{
	/// <summary>The frame rate each view asks for: the full rate for animated screens, a lower one to save battery.</summary>
	public class FPSManager : Manager
	{
		public enum FPSValue
		{
			MAX_FPS = 60,
			MIN_FPS = 30
		}

		private static FPSManager s_instance;
		private FPSValue _currentFPS = FPSValue.MAX_FPS;

		public static FPSManager Instance
		{
			get { return s_instance; }
		}

		public FPSValue CurrentFPS
		{
			get { return _currentFPS; }
		}

		public override void Init()
		{
			s_instance = this;
		}

		public void SetFPSForCurrentView(FPSValue value)
		{
			if (value == _currentFPS)
				return;
			_currentFPS = value;
			Debug.Log("FPSManager: " + (int)value + " frames a second");
		}
	}
}
