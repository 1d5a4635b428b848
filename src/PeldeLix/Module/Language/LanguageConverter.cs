/*
 * Maps the device language that Unity reports to a short language code, using one of two tables.
 * One is a two-entry table for the back end (French and English); the other is a wider local
 * table. Both tables are built lazily on the first lookup. A language missing from a table falls
 * back to that table's English entry, so an unsupported device language gets the same code as
 * English.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeldeLix.Module.Language{
	
	public static class LanguageConverter  {

		static Dictionary<SystemLanguage,string> supportedLanguageByBack;
		static Dictionary<SystemLanguage,string> supportedLanguageLocal;

		public static SystemLanguage SystemLanguage { get { return Application.systemLanguage;}}

		/// <summary>
		/// Gets the system language formated for back.
		/// </summary>
		/// <returns>The System language formated for back.</returns>
		public static string GetSystemLanguageFormatedForBack(){
			return GetFromDictionnary(false);
		}

		/// <summary>
		/// Gets the system language formated.
		/// </summary>
		/// <returns>The System language.</returns>
		public static string GetSystemLanguageFormated(){
			return GetFromDictionnary(true);
		}



		static string GetFromDictionnary(bool local)
		{
			SystemLanguage l = SystemLanguage;
			string lang = null;

			// Only the requested table is checked, but Initialize builds both, so after the first
			// call neither table is null.
			if (GetDictionary(local) == null)
			{
				Initialize();
			}

			// Example: a German device gets "de" from the local table, but gets "en" from the
			// back-end table, which has no German entry.
			if (GetDictionary(local).TryGetValue(l, out lang))
			{
				return lang;
			}
			else
			{
				// Both tables contain English, so this indexer cannot miss.
				return GetDictionary(local)[SystemLanguage.English];
			}
		}

		private static Dictionary<SystemLanguage, string> GetDictionary(bool local)
		{
			// true selects the local table and false the back-end one.
			return local ? supportedLanguageLocal : supportedLanguageByBack;
		}

		private static void Initialize()
		{
			BackInit();
			LocalInit();
		}

		private static void BackInit()
		{
			supportedLanguageByBack = new Dictionary<SystemLanguage, string>
			{
				{SystemLanguage.French, "fr" },
				{SystemLanguage.English, "en" } ,
			};
		}

		/// <summary>
		/// Several entries share a code: the three Chinese variants all give "zh", and Unknown maps
		/// to "en".
		/// </summary>
		private static void LocalInit()
		{
			supportedLanguageLocal = new Dictionary<SystemLanguage, string>()
			{
				{ SystemLanguage.Afrikaans, "af" },
				{ SystemLanguage.Arabic, "ar" },
				{ SystemLanguage.Basque, "eu" },
				{ SystemLanguage.Belarusian ,"by" },
				{ SystemLanguage.Bulgarian, "bg" },
				{ SystemLanguage.Catalan, "ca" },
				{ SystemLanguage.Chinese, "zh" },
				{ SystemLanguage.ChineseSimplified, "zh" },
				{ SystemLanguage.ChineseTraditional, "zh" },
				{ SystemLanguage.Czech, "cs" },
				{ SystemLanguage.Danish, "da" },
				{ SystemLanguage.Dutch, "nl" },
				{ SystemLanguage.English, "en" },
				{ SystemLanguage.Estonian, "et" },
				{ SystemLanguage.Faroese, "fo"},
				{ SystemLanguage.Finnish, "fi" },
				{ SystemLanguage.French, "fr" },
				{ SystemLanguage.German, "de" },
				{ SystemLanguage.Greek, "el" },
				{ SystemLanguage.Hebrew, "iw" },
				{ SystemLanguage.Hungarian, "hu" },
				{ SystemLanguage.Icelandic, "is" },
				{ SystemLanguage.Indonesian, "in" },
				{ SystemLanguage.Italian, "it" },
				{ SystemLanguage.Japanese, "ja" },
				{ SystemLanguage.Korean, "ko" } ,
				{ SystemLanguage.Latvian, "lv" } ,
				{ SystemLanguage.Lithuanian, "lt" },
				{ SystemLanguage.Norwegian, "no" } ,
				{ SystemLanguage.Polish, "pl" },
				{ SystemLanguage.Portuguese, "pt" },
				{ SystemLanguage.Romanian, "ro" },
				{ SystemLanguage.Russian, "ru"} ,
				{ SystemLanguage.SerboCroatian, "sh" } ,
				{ SystemLanguage.Slovak, "sk"},
				{ SystemLanguage.Slovenian, "sl" } ,
				{ SystemLanguage.Spanish, "es" } ,
				{ SystemLanguage.Swedish, "sv" } ,
				{ SystemLanguage.Thai, "th" },
				{ SystemLanguage.Turkish, "tr" } ,
				{ SystemLanguage.Ukrainian, "uk" } ,
				{ SystemLanguage.Unknown, "en" } ,
				{ SystemLanguage.Vietnamese, "vi" } ,
			};
		}
	}


}
