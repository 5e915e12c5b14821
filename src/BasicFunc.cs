using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Small helpers shared by the app.
/// </summary>
public static class BasicFunc
{
	const string Digits = "0123456789abcdefghijklmnopqrstuvwxyz";

	/// <summary>Writes num in the given radix (2 to 36), lower-case digits.</summary>
	public static void numConvertToString(int num, ref string result, int radix)
	{
		long value = Math.Abs((long)num);
		string digits = string.Empty;
		do
		{
			digits = Digits[(int)(value % radix)] + digits;
			value /= radix;
		}
		while (value > 0);
		result = num < 0 ? "-" + digits : digits;
	}

	/// <summary>Reads a number written in the given radix, digits of either case.</summary>
	public static int stringConvertToNumber(string str, int radix)
	{
		string text = str.Trim().ToLowerInvariant();
		bool negative = text.StartsWith("-");
		int value = 0;
		foreach (char c in negative ? text.Substring(1) : text)
		{
			int digit = Digits.IndexOf(c);
			if (digit < 0 || digit >= radix)
				throw new FormatException("Not a base-" + radix + " number: " + str);
			value = value * radix + digit;
		}
		return negative ? -value : value;
	}

	/// <summary>Milliseconds since 1970-01-01 UTC (the server's clock unit).</summary>
	public static long getCurrentTime()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
	}

	/// <summary>The game mode a quick join asks for; the app has one mode.</summary>
	public static string GetGameModeToString()
	{
		return "classic";
	}

	/// <summary>The classifier file of a move, in the song's downloaded folder.</summary>
	public static string getSongClassfierSource(string songName, string moveName)
	{
		return WelsaRix.SongData.songDataFolderPath + songName + "/" + moveName + ".msm";
	}

	/// <summary>Adds a click listener that is handed the button it was added to.</summary>
	public static void AddButtonEvent(Button button, UnityAction<Button> action)
	{
		button.onClick.AddListener(() => action(button));
	}

	/// <summary>Moves child under parent, keeping its local position, rotation and scale.</summary>
	public static void SetParent(GameObject child, GameObject parent)
	{
		child.transform.SetParent(parent.transform, false);
	}
}
