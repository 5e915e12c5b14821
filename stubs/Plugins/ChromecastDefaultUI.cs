// Stand-in for the cast plug-in (ChromecastDefaultUI: casting to a TV device), written from the
// app's calls. No cast device exists on this machine: a scan finds none and nothing connects.
using UnityEngine;

/// <summary>The cast session: device discovery and the receiver app's state.</summary>
public class ChromecastLauncher
{
	private static ChromecastLauncher s_instance;
	private int _deviceCount;

	public static ChromecastLauncher GetInstance()
	{
		if (s_instance == null)
			s_instance = new ChromecastLauncher();
		return s_instance;
	}

	/// <summary>Names the receiver app to launch on a device.</summary>
	public void Intialise(string appId)
	{
		Debug.Log("ChromecastLauncher: receiver app " + appId);
	}

	/// <summary>Scans for cast devices; none is reachable here.</summary>
	public void CastDeviceUpdate()
	{
		_deviceCount = 0;
	}

	public bool HasFoundDevices()
	{
		return _deviceCount > 0;
	}

	public int GetDeviceCount()
	{
		return _deviceCount;
	}

	/// <summary>True once the receiver app runs on a device, which needs a device.</summary>
	public bool IsAppConnected()
	{
		return false;
	}

	public bool IsCasting()
	{
		return false;
	}
}

/// <summary>The plug-in's cast button: a tap opens the device picker, empty here.</summary>
public class CastDefaultUI
{
	private static CastDefaultUI s_instance;

	public static CastDefaultUI GetInstance()
	{
		if (s_instance == null)
			s_instance = new CastDefaultUI();
		return s_instance;
	}

	public void OnCastButtonTapped()
	{
		ChromecastLauncher.GetInstance().CastDeviceUpdate();
		Debug.Log("CastDefaultUI: cast button tapped, " + ChromecastLauncher.GetInstance().GetDeviceCount() + " device(s) found");
	}
}
