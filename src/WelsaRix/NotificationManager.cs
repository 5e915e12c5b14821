using UnityEngine;

namespace WelsaRix
{
	/// <summary>
	/// Push notifications: registers the device once the server said hello (the server then sends
	/// its in-game messages), and keeps the deep link of the notification the player opened the app
	/// from until a screen can take it (CheckPushDeeplink).
	/// </summary>
	public class NotificationManager : Manager
	{
		private const string PLATFORM = "android";

		private static NotificationManager s_instance;
		private bool _deviceRegistered;
		private string _pushDeepLink;

		/// <summary>True from a push deep link being handled until the screen it opens has shown.</summary>
		public bool IsDeepLinkTriggered { get; set; }

		public static NotificationManager Instance
		{
			get { return s_instance; }
		}

		public override void Init()
		{
			s_instance = this;
		}

		public override void Run()
		{
			if (_deviceRegistered || !ConnectionManager.Instance.HelloDone)
				return;

			// No push service on this device gives a token, so only the platform is registered.
			_deviceRegistered = true;
			ConnectionManager.Instance.SendRegisterDevice(string.Empty, string.Empty, PLATFORM);
		}

		/// <summary>What the push service calls when the player opens the app from a notification.</summary>
		public void OnNotificationOpened(string deepLink)
		{
			Debug.Log("NotificationManager: opened from a notification, deep link " + deepLink);
			_pushDeepLink = deepLink;
		}

		/// <summary>Hands the pending push deep link to DeepLinkManager; true when there was one.</summary>
		public bool CheckPushDeeplink()
		{
			if (string.IsNullOrEmpty(_pushDeepLink))
				return false;

			string deepLink = _pushDeepLink;
			_pushDeepLink = null;
			IsDeepLinkTriggered = true;
			DeepLinkManager.Instance.HandleDeepLink(deepLink, () =>
			{
				return !UIManager.Instance.GetController<PopUpsCommonView>(ControllerViewID.PopUpsCommonView).IsShowed;
			}, (viewShown) =>
			{
				Debug.Log("NotificationManager: push deep link showed " + viewShown);
			});
			return true;
		}
	}
}
