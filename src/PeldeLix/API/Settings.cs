using System.IO;
using PeldeLix.Libs.JSON;

namespace PeldeLix.API
{
    /// <summary>
    /// The app's back-end address, slug and secret, from StreamingAssets/PeldeLix.json.
    /// </summary>
    public class Settings
    {
        public string ApiUrl { get; private set; }
        public string AppSlug { get; private set; }
        public string Secret { get; private set; }

        /// <summary>
        /// Null when the file is missing, is not a JSON object or lacks one of the three keys.
        /// </summary>
        internal static Settings Load(string path)
        {
            JSONObject json = File.Exists(path) ? JSON.Parse(File.ReadAllText(path))?.AsObject : null;
            if (json == null || !json.Has("api_url") || !json.Has("app_slug") || !json.Has("secret"))
                return null;

            return new Settings
            {
                ApiUrl = json["api_url"],
                AppSlug = json["app_slug"],
                Secret = json["secret"]
            };
        }
    }
}
