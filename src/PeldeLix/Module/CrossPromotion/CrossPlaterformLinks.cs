/*
 * Holds a promotion's links keyed by platform name, read from a JSON object's string values and
 * written back in the same flat form. CrossPromotionModel builds it from the "links" object and
 * treats a null GetURL as a promotion that can't be shown.
 */
using PeldeLix.Libs.JSON;
using System.Collections.Generic;

namespace PeldeLix.Module.CrossPromotion
{
    public class CrossPlaterformLinks : JSONBasedClass
    {
        private Dictionary<string, string> links;

        public CrossPlaterformLinks()
        {
            links = new Dictionary<string, string>();
        }

        public CrossPlaterformLinks(JSONObject json) : this()
        {
            Init(json);
        }

        /// <summary>
        /// Adds each key to the existing map; a key already present makes Dictionary.Add throw, so
        /// a second Init with shared keys fails.
        /// </summary>
        public void Init(JSONObject json)
        {
            foreach(string key in json.Keys)
            {
                links.Add(key, json[key].AsString);
            }
        }

        public JSONObject ToJSON()
        {
            JSONObject json = new JSONObject();
            foreach (KeyValuePair<string, string> kv in links)
                json.Add(kv.Key, kv.Value);
            return json;
        }

        public bool TryGetValue(string key, out string url)
        {
            return links.TryGetValue(key, out url);
        }

        /// <summary>
        /// Returns the first link found in a fixed priority order; with links for "web" and "ios"
        /// only, "web" is returned.
        /// </summary>
        public string GetURL()
        {
            List<string> checkOrder = new List<string>()
            {
                "branch",
                "android",
                "web",
                "ios"
            };

            foreach(string key in checkOrder)
            {
                if (links.ContainsKey(key))
                    return links[key];
            }

            return null;
        }

        public string GetPageIndex(string pageIndexKey)
        {
            return null;
        }
    }
}
