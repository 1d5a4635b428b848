// Stand-in for Unity's Application, SystemLanguage, Screen and Handheld (the device the game runs on).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch,
        English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic,
        Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese,
        Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        internal static string streamingAssetsPathOverride;

        /// <summary>
        /// Defaults to a fixed 0.0.0, where Unity reads the version from the player settings.
        /// </summary>
        public static string version { get; internal set; } = "0.0.0";

        public static string identifier { get; internal set; } = "";

        public static string streamingAssetsPath
        {
            get
            {
                if (streamingAssetsPathOverride != null) return streamingAssetsPathOverride;
                string entry = Assembly.GetEntryAssembly()?.Location;
                string dir = string.IsNullOrEmpty(entry) ? AppContext.BaseDirectory : Path.GetDirectoryName(entry);
                return Path.Combine(dir, "StreamingAssets");
            }
        }

        /// <summary>Two-letter ISO language names of the languages the game knows.</summary>
        private static readonly Dictionary<string, SystemLanguage> languages = new Dictionary<string, SystemLanguage>
        {
            { "af", SystemLanguage.Afrikaans }, { "ar", SystemLanguage.Arabic },
            { "eu", SystemLanguage.Basque }, { "be", SystemLanguage.Belarusian },
            { "bg", SystemLanguage.Bulgarian }, { "ca", SystemLanguage.Catalan },
            { "cs", SystemLanguage.Czech }, { "da", SystemLanguage.Danish },
            { "nl", SystemLanguage.Dutch }, { "en", SystemLanguage.English }, { "et", SystemLanguage.Estonian },
            { "fo", SystemLanguage.Faroese }, { "fi", SystemLanguage.Finnish }, { "fr", SystemLanguage.French },
            { "de", SystemLanguage.German }, { "el", SystemLanguage.Greek }, { "he", SystemLanguage.Hebrew },
            { "hu", SystemLanguage.Hungarian }, { "is", SystemLanguage.Icelandic },
            { "id", SystemLanguage.Indonesian }, { "it", SystemLanguage.Italian },
            { "ja", SystemLanguage.Japanese }, { "ko", SystemLanguage.Korean },
            { "lv", SystemLanguage.Latvian }, { "lt", SystemLanguage.Lithuanian },
            { "nb", SystemLanguage.Norwegian }, { "nn", SystemLanguage.Norwegian },
            { "no", SystemLanguage.Norwegian }, { "pl", SystemLanguage.Polish },
            { "pt", SystemLanguage.Portuguese }, { "ro", SystemLanguage.Romanian },
            { "ru", SystemLanguage.Russian }, { "sr", SystemLanguage.SerboCroatian },
            { "hr", SystemLanguage.SerboCroatian }, { "bs", SystemLanguage.SerboCroatian },
            { "sk", SystemLanguage.Slovak }, { "sl", SystemLanguage.Slovenian },
            { "es", SystemLanguage.Spanish }, { "sv", SystemLanguage.Swedish }, { "th", SystemLanguage.Thai },
            { "tr", SystemLanguage.Turkish }, { "uk", SystemLanguage.Ukrainian },
            { "vi", SystemLanguage.Vietnamese }
        };

        /// <summary>Chinese comes as simplified or traditional, as mobile devices report it.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo culture = CultureInfo.CurrentUICulture;
                if (culture.TwoLetterISOLanguageName == "zh")
                    return culture.Name.Contains("Hant") || culture.Name.EndsWith("TW") || culture.Name.EndsWith("HK") || culture.Name.EndsWith("MO")
                        ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                return languages.TryGetValue(culture.TwoLetterISOLanguageName, out SystemLanguage l)
                    ? l : SystemLanguage.Unknown;
            }
        }

        public static void OpenURL(string url)
        {
            // Only logs the address, where Unity opens it in the browser or a matching app.
            Console.Error.WriteLine("[url] " + url);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Always 1080 by 1920 here, where Unity reports the real screen or window size.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
    }

    public static class Handheld
    {
        public static void Vibrate()
        {
            // Only logs, where Unity vibrates the device on handhelds.
            Console.Error.WriteLine("[vibrate]");
        }
    }
}
