using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Utils
{
	/// <summary>Text helpers: numbers written for display, localized text clean-up and deep link kinds.</summary>
	public static class StringProcessor
	{
		/// <summary>The kinds of link a deep link can be.</summary>
		public enum URLType
		{
			InvalidURL,
			/// <summary>The app's own scheme (welsarix://VIEW?params): a view of the app.</summary>
			WelsaRix,
			/// <summary>A web page (http, https), opened in the app's web view.</summary>
			WebURL,
			/// <summary>Any other scheme: a page opened outside the app, its protocol given in the parameters.</summary>
			ClassicURL
		}

		public const string AppScheme = "welsarix";

		public static URLType URIType(string url, out Uri uri)
		{
			if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
			{
				uri = null;
				return URLType.InvalidURL;
			}
			if (uri.Scheme == AppScheme)
				return URLType.WelsaRix;
			if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
				return URLType.WebURL;
			return URLType.ClassicURL;
		}

		/// <summary>A coin amount with thousands separators: 12500 gives "12,500".</summary>
		public static string FormatCoinPrice(this int coins)
		{
			return coins.ToString("N0", CultureInfo.InvariantCulture);
		}

		/// <summary>A price in coins, whole coins only: 120.0 gives "120".</summary>
		public static string FormatCoinPrice(this double price)
		{
			return Math.Floor(price).ToString("N0", CultureInfo.InvariantCulture);
		}

		/// <summary>A number written in digits, with thousands separators: "12345" gives "12,345".</summary>
		public static string FormatThousands(string number)
		{
			long value;
			if (!long.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
				return number;
			return value.ToString("N0", CultureInfo.InvariantCulture);
		}

		public static string FormatScore(int score)
		{
			return score.ToString("N0", CultureInfo.InvariantCulture);
		}

		/// <summary>Drops the markup tags of a text ("&lt;b&gt;", "&lt;/color&gt;").</summary>
		public static string RemoveMarkers(string text)
		{
			return Regex.Replace(text, "<[^<>]*>", string.Empty);
		}

		/// <summary>Turns the written line breaks of a text ("\n" as two characters) into real ones.</summary>
		public static string RemplaceNewLine(string text)
		{
			return text.Replace("\\n", "\n");
		}
	}
}
