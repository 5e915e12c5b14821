namespace WelsaRix
{
	/// <summary>
	/// Base of the app's managers: plain objects that AppCoreManager creates, initialises, runs once a
	/// frame and tells of pause, quit and destruction.
	/// </summary>
	public class Manager
	{
		public virtual void Init()
		{
		}

		public virtual void Run()
		{
		}

		public virtual void OnAppPause(bool pause)
		{
		}

		public virtual void OnAppQuit()
		{
		}

		public virtual void OnDelete()
		{
		}
	}
}
