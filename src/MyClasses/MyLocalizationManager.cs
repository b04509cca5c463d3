using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace MyClasses
{
	/// <summary>
	/// Turns text keys ("_SETTINGS_TITLE") into the text of the current language. Each language is
	/// one table in Resources/Localization/&lt;language&gt; (en_US, vi_VN): CSV with a header line,
	/// then "KEY,Text" lines; a text holding a comma, a quote or a line break is quoted, a quote
	/// inside doubled. The first use picks the device language; English stands behind every
	/// other language, and a key found in neither table answers as itself.
	/// </summary>
	public static class MyLocalizationManager
	{
		/// <summary>
		/// The languages with a table; the order is LanguageIndex.
		/// </summary>
		public enum ELanguage
		{
			en_US,
			vi_VN,
		}

		public enum EFormat
		{
			CSV,
		}

		private const string RESOURCES_FOLDER = "Localization/";
		private const ELanguage DEFAULT_LANGUAGE = ELanguage.en_US;
		private const string KEY_CREDITS = "_CREDITS";

		private static bool mIsLoaded = false;
		private static bool mIsLanguageChosen = false;
		private static ELanguage mLanguage = DEFAULT_LANGUAGE;
		private static Dictionary<string, string> mDicText = new Dictionary<string, string>();
		private static Dictionary<string, string> mDicDefault = new Dictionary<string, string>();

		#region Properties
		/// <summary>
		/// Two upper-case letters: the language picked with LoadLanguage, else the device's.
		/// </summary>
		public static string LanguageCode
		{
			get
			{
				_LoadIfNeeded();
				if (mIsLanguageChosen)
				{
					return _GetCode(mLanguage);
				}
				return _GetDeviceLanguageCode();
			}
		}

		/// <summary>
		/// The device's country, upper case; empty when the device does not say.
		/// </summary>
		public static string CountryCode
		{
			get
			{
				string code = CountryDetectorAndroid.GetCountryCode();
				return string.IsNullOrEmpty(code) ? string.Empty : code.ToUpperInvariant();
			}
		}

		/// <summary>
		/// The index of the current language in ELanguage.
		/// </summary>
		public static int LanguageIndex
		{
			get
			{
				_LoadIfNeeded();
				return (int)mLanguage;
			}
		}
		#endregion

		#region Public
		public static string LoadKey(string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return string.Empty;
			}

			_LoadIfNeeded();

			string text;
			if (mDicText.TryGetValue(key, out text) || mDicDefault.TryGetValue(key, out text))
			{
				return text;
			}
			return key;
		}

		/// <summary>
		/// The credits page: a format string with {0} publisher, {1} developer, {2} team and {3} QA.
		/// </summary>
		public static string GetCredits()
		{
			return LoadKey(KEY_CREDITS);
		}

		/// <summary>
		/// Makes language the current one. A language without a table falls back to English.
		/// </summary>
		public static void LoadLanguage(ELanguage language, EFormat format)
		{
			if (mDicDefault.Count == 0)
			{
				mDicDefault = _LoadTable(DEFAULT_LANGUAGE, format);
			}

			mLanguage = language;
			mDicText = language == DEFAULT_LANGUAGE ? mDicDefault : _LoadTable(language, format);
			mIsLanguageChosen = true;
			mIsLoaded = true;
		}

		/// <summary>
		/// Puts the current language into every LocalizedText in the scene.
		/// </summary>
		public static void Refresh()
		{
			LocalizedText[] texts = Object.FindObjectsOfType<LocalizedText>();
			for (int i = 0; i < texts.Length; i++)
			{
				if (!string.IsNullOrEmpty(texts[i].keyValue))
				{
					texts[i].LocalizeText(texts[i].keyValue);
				}
			}
		}
		#endregion

		#region Private
		private static void _LoadIfNeeded()
		{
			if (!mIsLoaded)
			{
				LoadLanguage(_GetDeviceLanguageCode() == "VI" ? ELanguage.vi_VN : DEFAULT_LANGUAGE, EFormat.CSV);
				mIsLanguageChosen = false;
			}
		}

		private static string _GetCode(ELanguage language)
		{
			return language.ToString().Substring(0, 2).ToUpperInvariant();
		}

		private static string _GetDeviceLanguageCode()
		{
			switch (Application.systemLanguage.ToString())
			{
				case "Afrikaans": return "AF";
				case "Arabic": return "AR";
				case "Chinese":
				case "ChineseSimplified":
				case "ChineseTraditional": return "ZH";
				case "Czech": return "CS";
				case "Danish": return "DA";
				case "Dutch": return "NL";
				case "Finnish": return "FI";
				case "French": return "FR";
				case "German": return "DE";
				case "Greek": return "EL";
				case "Hebrew": return "HE";
				case "Hungarian": return "HU";
				case "Indonesian": return "ID";
				case "Italian": return "IT";
				case "Japanese": return "JA";
				case "Korean": return "KO";
				case "Norwegian": return "NO";
				case "Polish": return "PL";
				case "Portuguese": return "PT";
				case "Romanian": return "RO";
				case "Russian": return "RU";
				case "Spanish": return "ES";
				case "Swedish": return "SV";
				case "Thai": return "TH";
				case "Turkish": return "TR";
				case "Ukrainian": return "UK";
				case "Vietnamese": return "VI";
				default: return "EN";
			}
		}

		private static Dictionary<string, string> _LoadTable(ELanguage language, EFormat format)
		{
			Dictionary<string, string> table = new Dictionary<string, string>();
			TextAsset asset = Resources.Load<TextAsset>(RESOURCES_FOLDER + language);
			if (asset == null)
			{
				Debug.LogWarning("[MyLocalizationManager] no " + format + " table for " + language);
				return table;
			}

			List<List<string>> rows = _ParseCSV(asset.text);
			// The first row is the header.
			for (int i = 1; i < rows.Count; i++)
			{
				List<string> row = rows[i];
				if (row.Count >= 2 && row[0].Length > 0)
				{
					table[row[0]] = row[1];
				}
			}
			return table;
		}

		private static List<List<string>> _ParseCSV(string text)
		{
			List<List<string>> rows = new List<List<string>>();
			List<string> row = new List<string>();
			StringBuilder field = new StringBuilder();
			bool isQuoted = false;
			bool isRowStarted = false;

			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (isQuoted)
				{
					if (c == '"')
					{
						if (i + 1 < text.Length && text[i + 1] == '"')
						{
							field.Append('"');
							i++;
						}
						else
						{
							isQuoted = false;
						}
					}
					else
					{
						field.Append(c);
					}
					continue;
				}

				switch (c)
				{
					case '"':
						isQuoted = true;
						isRowStarted = true;
						break;
					case ',':
						row.Add(field.ToString());
						field.Length = 0;
						isRowStarted = true;
						break;
					case '\r':
						break;
					case '\n':
						if (isRowStarted || field.Length > 0)
						{
							row.Add(field.ToString());
							rows.Add(row);
						}
						row = new List<string>();
						field.Length = 0;
						isRowStarted = false;
						break;
					default:
						field.Append(c);
						isRowStarted = true;
						break;
				}
			}
			if (isRowStarted || field.Length > 0)
			{
				row.Add(field.ToString());
				rows.Add(row);
			}
			return rows;
		}
		#endregion
	}
}
