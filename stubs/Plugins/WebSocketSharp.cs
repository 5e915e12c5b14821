// Stand-in for the query parsing of websocket-sharp (WebSocketSharp.Net.HttpUtility and its
// NameValueCollection2), written from the app's calls. The served WebSocketSharp-netstandard
// package keeps HttpUtility internal and has no NameValueCollection2. See the README.
using System;
using System.Collections.Specialized;
using System.Text;

namespace WebSocketSharp
{
	/// <summary>Query parameters by name; ToString gives them back as an escaped "k=v&amp;k2=v2" query.</summary>
	public class NameValueCollection2 : NameValueCollection
	{
		public override string ToString()
		{
			var sb = new StringBuilder();
			foreach (string key in AllKeys)
			{
				string[] values = GetValues(key) ?? new string[] { string.Empty };
				foreach (string value in values)
				{
					if (sb.Length > 0)
						sb.Append('&');
					sb.Append(Uri.EscapeDataString(key ?? string.Empty)).Append('=').Append(Uri.EscapeDataString(value ?? string.Empty));
				}
			}
			return sb.ToString();
		}
	}
}

namespace WebSocketSharp.Net
{
	public static class HttpUtility
	{
		/// <summary>Splits a query ("?a=1&amp;b=2", the '?' optional) into unescaped names and values.</summary>
		public static NameValueCollection2 ParseQueryString(string query)
		{
			var result = new NameValueCollection2();
			if (string.IsNullOrEmpty(query))
				return result;
			if (query[0] == '?')
				query = query.Substring(1);
			foreach (string pair in query.Split('&'))
			{
				if (pair.Length == 0)
					continue;
				int eq = pair.IndexOf('=');
				string name = eq < 0 ? pair : pair.Substring(0, eq);
				string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
				result.Add(_Unescape(name), _Unescape(value));
			}
			return result;
		}

		static string _Unescape(string s)
		{
			return Uri.UnescapeDataString(s.Replace('+', ' '));
		}
	}
}
