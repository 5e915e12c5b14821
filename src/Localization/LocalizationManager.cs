using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Localization
{
	/// <summary>
	/// The app's strings by id, read from the data file strings.json shipped in the app's assembly
	/// (English, the one language it holds), with {0}-style parameters filled in.
	/// </summary>
	public class LocalizationManager : WelsaRix.Manager
	{
		private const string StringsFile = "strings.json";

		private static LocalizationManager s_instance;
		private Dictionary<int, string> _strings = new Dictionary<int, string>();
		private readonly CultureInfo _culture = CultureInfo.GetCultureInfo("en-US");

		/// <summary>Shows each string's id before its text.</summary>
		public bool isDebugMode;

		public static LocalizationManager Instance
		{
			get { return s_instance; }
		}

		/// <summary>The language of the strings in use, in English.</summary>
		public string CurrentLangage
		{
			get { return _culture.Parent.EnglishName; }
		}

		public override void Init()
		{
			s_instance = this;
			var assembly = typeof(LocalizationManager).Assembly;
			string resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(StringsFile));
			if (resource == null)
			{
				Debug.LogError("LocalizationManager: no " + StringsFile + " in the app");
				return;
			}
			using (var reader = new StreamReader(assembly.GetManifestResourceStream(resource)))
				_strings = JsonConvert.DeserializeObject<Dictionary<int, string>>(reader.ReadToEnd());
			Debug.Log("LocalizationManager: " + _strings.Count + " strings (" + CurrentLangage + ")");
		}

		public string GetLocalizedString(int id, List<object> parameters = null)
		{
			string text;
			if (!_strings.TryGetValue(id, out text))
			{
				Debug.LogWarning("LocalizationManager: no string " + id);
				text = string.Empty;
			}
			else if (parameters != null && parameters.Count > 0)
				text = string.Format(_culture, text, parameters.ToArray());
			return isDebugMode ? "[" + id + "] " + text : text;
		}

		/// <summary>The two-letter code of the language in use ("en"), as the server and links take it.</summary>
		public string ComputeLanguageCode()
		{
			return _culture.TwoLetterISOLanguageName;
		}

		/// <summary>The language part appended to the legal pages' links.</summary>
		public string ComputeCultureInfoLang()
		{
			return _culture.TwoLetterISOLanguageName;
		}

		public string TwoLetterLang()
		{
			return _culture.TwoLetterISOLanguageName;
		}

		/// <summary>The culture that numbers, prices and dates are written in.</summary>
		public CultureInfo GetCurrentCulture()
		{
			return _culture;
		}
	}
}
