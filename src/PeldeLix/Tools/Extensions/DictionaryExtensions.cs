using System.Collections.Generic;

namespace PeldeLix.Tools.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Adds every pair of other; a key already present takes the value from other.
        /// </summary>
        public static void Add(this Dictionary<string, object> dictionary, Dictionary<string, object> other)
        {
            foreach (KeyValuePair<string, object> pair in other)
            {
                dictionary[pair.Key] = pair.Value;
            }
        }
    }
}
