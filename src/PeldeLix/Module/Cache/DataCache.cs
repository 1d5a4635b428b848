/*
 * Caches values, JSON data and JSONBasedClass objects under string keys with a lifetime, both in
 * memory and in PlayerPrefs. In PlayerPrefs each entry is an object holding the data as a JSON
 * array string, the save time in milliseconds and the lifetime; single values and objects are
 * first wrapped into that array form. Reads use the in-memory copy while its deadline holds, then
 * fall back to PlayerPrefs, and delete any stored entry that is expired or unreadable. Keys saved
 * without keepOnLogout are listed under a separate PlayerPrefs key so that RemoveAll can erase
 * them together. Initialize must run before any Cache call, because those calls write to the
 * in-memory tables directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldeLix.Libs.JSON;
using PeldeLix.Tools.Unity;
using UnityEngine;

namespace PeldeLix.Module.Cache {
    public static class DataCache
    {
        /// <summary>
        /// PlayerPrefs key under which the list of removable keys is saved as a JSON array.
        /// </summary>
        private static string KEY_FOR_KEYS = "key_for_keys";
        
        static readonly DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Keys cached without keepOnLogout, kept in memory and mirrored to PlayerPrefs; while it
        /// is null, Initialize has not yet run.
        /// </summary>
        static JSONArray keysToRemove;
        /// <summary>
        /// Objects cached through CacheList, by key; a key held here is not also put into arrays.
        /// </summary>
        static Dictionary<string, List<JSONBasedClass>> lists;
        /// <summary>
        /// Raw JSON arrays from CacheJSONArray, stored only for keys that are not in lists.
        /// </summary>
        static Dictionary<string, JSONArray> arrays;
        /// <summary>
        /// Per key, the millisecond timestamp after which in-memory copies are ignored;
        /// double.MaxValue for negative lifetimes.
        /// </summary>
        static Dictionary<string, double> deadlines;
        public static bool IsInitiliazed;
        

        #region Init

        public static void Initialize()
        {
            // Runs once: a second call returns here and keeps the existing tables and key list.
            if (keysToRemove != null)
            {
                return;
            }
            lists = new Dictionary<string, List<JSONBasedClass>>();
            arrays = new Dictionary<string, JSONArray>();
            deadlines = new Dictionary<string, double>();
            keysToRemove = new JSONArray();
            IsInitiliazed = true;
            
            // The key list is saved as a plain array, not in the data/date/lifetime form.
            var savedKeys = JSONNode.Parse(PlayerPrefs.GetString(KEY_FOR_KEYS))?.AsArray;
            // When the saved list is not an array, keysToRemove stays empty.
            if (savedKeys == null)
            {
                return;
            }
            keysToRemove = savedKeys;
        }
        #endregion

        #region LOCAL VALUES

        /// <summary>
        /// Each CacheValue overload wraps the value as {"value": value} and stores it like any JSON
        /// object; the matching getter reads "value" back.
        /// </summary>
        public static void CacheValue(bool value, string key, long time, TIME_UNIT timeUnit, bool keepOnLogout = false)
        {
            JSONObject jsonData = new JSONObject();
            jsonData.Add("value", value);
            
            CacheJSONObject(jsonData, key, time, timeUnit, keepOnLogout);
        }

        /// <summary>
        /// Returns defaultValue when the key is missing, expired or reset.
        /// </summary>
        public static bool GetBool(string key, bool defaultValue = false, bool forceReset = false)
        {
            var jsonData = GetJSONObject(key, forceReset);
            if (jsonData == null)
            {
                return defaultValue;
            }
            
            return jsonData["value"].AsBool;
        }
        
        public static void CacheValue(int value, string key, long time, TIME_UNIT timeUnit, bool keepOnLogout = false)
        {
            JSONObject jsonData = new JSONObject();
            jsonData.Add("value", value);
            
            CacheJSONObject(jsonData, key, time, timeUnit, keepOnLogout);
        }

        /// <summary>
        /// Returns -1 by default for missing, expired or reset keys.
        /// </summary>
        public static int GetInt(string key, int defaultValue = -1, bool forceReset = false)
        {
            var jsonData = GetJSONObject(key, forceReset);
            if (jsonData == null)
            {
                return defaultValue;
            }
            
            return jsonData["value"].AsInt;
        }
        
        public static void CacheValue(string value, string key, long time, TIME_UNIT timeUnit, bool keepOnLogout = false)
        {
            JSONObject jsonData = new JSONObject();
            jsonData.Add("value", value);
            
            CacheJSONObject(jsonData, key, time, timeUnit, keepOnLogout);
        }
        
        /// <summary>
        /// Has no default parameter: missing, expired or reset keys give null.
        /// </summary>
        public static string GetString(string key, bool forceReset = false)
        {
            var jsonData = GetJSONObject(key, forceReset);
            if (jsonData == null)
            {
                return null;
            }

            return jsonData["value"].AsString;
        }
        
        public static void CacheValue(float value, string key, long time, TIME_UNIT timeUnit, bool keepOnLogout = false)
        {
            JSONObject jsonData = new JSONObject();
            jsonData.Add("value", value);
            
            CacheJSONObject(jsonData, key, time, timeUnit, keepOnLogout);
        }

        /// <summary>
        /// The NaN default lets callers tell a missing entry from any stored number, using
        /// float.IsNaN.
        /// </summary>
        public static float GetFloat(string key, float defaultValue = float.NaN, bool forceReset = false)
        {
            var jsonData = GetJSONObject(key, forceReset);
            if (jsonData == null)
            {
                return defaultValue;
            }

            return jsonData["value"].AsFloat;
        }

        #endregion
        #region Retrieving a class
        
        /// <summary>
        /// Stores the whole dictionary as one JSON object mapping each key to its value's ToJSON
        /// output.
        /// </summary>
        public static void CacheDictionary<T>(Dictionary<string, T> dictionary, string key, long time, TIME_UNIT timeUnit, bool keepOnLogout = false) where T: JSONBasedClass
        {
            JSONObject dicoJSON = new JSONObject();
            
            foreach (var keyStr in dictionary.Keys)
            {
                dicoJSON.Add(keyStr, dictionary[keyStr].ToJSON());
            }
            
            CacheJSONObject(dicoJSON, key, time, timeUnit, keepOnLogout);
        }
        
        /// <summary>
        /// Rebuilds each value as a new T from its parameterless constructor, then runs Init with
        /// that key's object.
        /// </summary>
        public static Dictionary<string, T> GetDictionary<T>(string key, bool forceReset = false) where T: JSONBasedClass
        {
            var jsonData = GetJSONObject(key, forceReset);
            if (jsonData == null)
            {
                return null;
            }

            Dictionary<string, T> dico = new Dictionary<string, T>();
            
            foreach (var keyStr in jsonData.Keys)
            {
                var obj = (T)System.Activator.CreateInstance(typeof(T));
                obj.Init(jsonData[keyStr].AsObject);
                dico.Add(keyStr, obj);
            }
            
            return dico;
        }
        
        /// <summary>
        /// Stores each list as a JSON array of ToJSON outputs under its dictionary key.
        /// </summary>
        public static void CacheListedDictionary<T>(Dictionary<string, List<T>> dictionary, string key, long time, TIME_UNIT timeUnit, bool keepOnLogout = false) where T: JSONBasedClass
        {
            JSONObject dicoJSON = new JSONObject();

            foreach (var keyStr in dictionary.Keys)
            {
                JSONArray list = new JSONArray();
                foreach (var obj in dictionary[keyStr])
                {
                    list.Add(obj.ToJSON());
                }
                dicoJSON.Add(keyStr, list);
            }
            
            CacheJSONObject(dicoJSON, key, time, timeUnit, keepOnLogout);
        }
        
        /// <summary>
        /// Each array element becomes a new T initialized from that element, grouped back under its
        /// key.
        /// </summary>
        public static Dictionary<string, List<T>> GetListedDictionary<T>(string key, bool forceReset = false) where T: JSONBasedClass
        {
            var jsonData = GetJSONObject(key, forceReset);
            if (jsonData == null)
            {
                return null;
            }

            Dictionary<string, List<T>> dico = new Dictionary<string, List<T>>();

            foreach (var keyStr in jsonData.Keys)
            {
                List<T> list = new List<T>();
                foreach (JSONNode node in jsonData[keyStr].AsArray.Children)
                {
                    var obj = (T)Activator.CreateInstance(typeof(T));
                    obj.Init(node.AsObject);
                    list.Add(obj);
                }
                dico.Add(keyStr, list);
            }
            
            return dico;
        }
        
        
        /// <summary>
        /// Stored as a one-element list, which GetOne reads back as the first element.
        /// </summary>
        public static void CacheOne(JSONBasedClass obj, string key, long time, TIME_UNIT timeUnit, bool keepOnLogout = false)
        {
            CacheList(new List<JSONBasedClass>() {obj}, key, time, timeUnit, keepOnLogout);
        }
        
        /// <summary>
        /// Gives default(T), null for class types, when nothing is cached or the list is empty.
        /// </summary>
        public static T GetOne<T>(string key, bool forceReset = false) where T: JSONBasedClass
        {
            var list = GetList<T>(key, forceReset);
            if (list == null || list.Count == 0)
            {
                return default(T);
            }

            return list[0];
        }
        #endregion
        #region Retrieving a list of class
        
        /// <summary>
        /// A null or empty list caches nothing and leaves any earlier entry untouched.
        /// </summary>
        public static void CacheList(List<JSONBasedClass> list, string key, long time, TIME_UNIT timeUnit, bool keepOnLogout = false)
        {
            if (list == null || list.Count == 0)
            {
                return;
            }
            
            // The given list itself becomes the in-memory value, so later changes to it show up in
            // GetList until the deadline passes.
            if (lists.ContainsKey(key))
            {
                lists.Remove(key);
            }
            
            lists.Add(key, list);
            
            JSONArray jsonData = new JSONArray();
            foreach (var obj in list)
            {
                // Null elements are skipped; if every element is null, nothing is written to
                // PlayerPrefs and no deadline is set, although the list is already in lists.
                if (obj == null)
                {
                    continue;
                }
                jsonData.Add(obj.ToJSON());
            }
            
            if (jsonData.Count == 0)
            {
                return;
            }

            CacheJSONArray(jsonData, key, time, timeUnit, keepOnLogout);
        }

        public static List<T> GetList<T>(string key, bool forceReset = false) where T: JSONBasedClass
        {
            List<T> list = null;
            // GetList initializes DataCache on first use, which the Cache methods do not.
            if (!IsInitiliazed)
            {
                Initialize();
            }

            // The memory copy is used only while IsFreshInMemory holds; each element is cast to T,
            // so T must match the type of the cached objects.
            if (lists.ContainsKey(key) && IsFreshInMemory(key, forceReset))
            {
                list = lists[key].ConvertAll(obj => (T)obj);
            }

            if (list != null)
            {
                return list;
            }
                
            // Otherwise it rebuilds the list from the stored array, and the rebuilt objects are
            // not put back into lists.
            var jsonArray = GetJSONArray(key, forceReset);
            
            if (jsonArray == null)
            {
                return null;
            }
            
            Type type = typeof(T);

            list = new List<T>();
            for (int i = 0; i < jsonArray.Count; i++)
            {
                var obj = (T)Activator.CreateInstance(type);
                obj.Init(jsonArray[i].AsObject);
                list.Add(obj);
            }
            
            return list;
        }
        
        #endregion
        #region Retrieving a single JSON data
        
        /// <summary>
        /// Wraps the object in a one-element array so that every entry has the same stored form.
        /// </summary>
        public static void CacheJSONObject(JSONObject jsonObj, string key, long time, TIME_UNIT timeUnit, bool keepOnLogout = false)
        {
            JSONArray jsonArray = new JSONArray {
                jsonObj
            };
            
            CacheJSONArray(jsonArray, key, time, timeUnit, keepOnLogout);
        }
        
        /// <summary>
        /// Returns null when the entry is missing or empty, and otherwise the first element as an
        /// object.
        /// </summary>
        public static JSONObject GetJSONObject(string key, bool forceReset = false)
        {
            var jsonArray = GetJSONArray(key, forceReset);
            if (jsonArray == null || jsonArray.Count == 0)
            {
                return null;
            }

            try
            {
                return jsonArray[0].AsObject;
            }
            catch (Exception e)
            {
                Debug.LogError("Nothing on dataCache at : " + key);
            }
            
            return null;
        }

        #endregion
        #region Handling JSONArray

        public static void CacheJSONArray(JSONArray list, string key, long time, TIME_UNIT timeUnit, bool keepOnLogout = false)
        {
            // Keys already held in lists keep their object form there; only other keys get the raw
            // array in arrays.
            if (!lists.ContainsKey(key))
            {
                if (arrays.ContainsKey(key))
                {
                    arrays.Remove(key);
                }
                arrays.Add(key, list);
            }

            JSONObject cachedData = new JSONObject();
            double timeStamp = GetTimeStamp();
            // lifetime is time multiplied by the numeric value of timeUnit, and a negative result
            // means the entry never expires.
            long lifetime = time * (long) timeUnit;
            // data holds the array as a string, so reading it back takes two parses: one for the
            // wrapper and one for data.
            cachedData.Add("data", list.ToString());
            cachedData.Add("date", timeStamp);
            cachedData.Add("lifetime", lifetime);
            // For example, a save at 1,000,000 ms with lifetime 60,000 gives a deadline of
            // 1,060,000, after which in-memory reads stop.
            deadlines[key] = lifetime < 0 ? double.MaxValue : timeStamp + lifetime;
            // A key is listed only once; keepOnLogout keys are never added, but an earlier listing
            // of the same key stays.
            if (!keepOnLogout && !keysToRemove.Children.Any(k => k.AsString == key))
            {
                keysToRemove.Add(key);   
            }

            // PlayerPrefs writes wait for a main-thread update; until then reads are served from
            // memory, and RemoveOne finds no stored key.
            MainThreadExecutor.executeInUpdate(() => {
                PlayerPrefs.SetString(key, cachedData.ToString());
                if (!keepOnLogout)
                {
                    PlayerPrefs.SetString(KEY_FOR_KEYS, keysToRemove.ToString());
                }
                PlayerPrefs.Save();
            });
        }

        public static JSONArray GetJSONArray(string key, bool forceReset = false)
        {
            // Before Initialize, arrays is null and every read returns null, even when PlayerPrefs
            // holds the key.
            if (arrays == null)
            {
                return null;
            }
            // Keys cached through CacheList are not in arrays, so this method always reads them
            // from PlayerPrefs.
            if (arrays.ContainsKey(key) && IsFreshInMemory(key, forceReset))
            {
                return arrays[key];
            }

            if (!PlayerPrefs.HasKey(key))
            {
                return null;
            }
            
            string jsonDataStr = PlayerPrefs.GetString(key);

            if (jsonDataStr == null || string.IsNullOrEmpty(jsonDataStr))
            {
                return null;
            }

            try
            {
                var jsonData = JSONNode.Parse(jsonDataStr).AsObject;
                
                if (jsonData != null)
                {
                    double now = GetTimeStamp();
                    long timestamp = jsonData["date"].AsLong;
                    long lifetime = jsonData["lifetime"].AsLong;
                    // An entry is fresh when its lifetime is negative or less than lifetime has
                    // passed: saved at date 1,000 with lifetime 500, a read at 1,400 gives 400 <
                    // 500 and returns data, while a read at 1,600 falls through.
                    if (lifetime < 0 || now - timestamp < lifetime)
                    {
                        // With forceReset a fresh entry is not returned but falls through to
                        // RemoveOne, so a reset deletes the entry.
                        if (!forceReset)
                        {
                            return JSONNode.Parse(jsonData["data"]).AsArray;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());
            }

            // Expired, unparsable and reset entries are deleted from memory and from PlayerPrefs.
            RemoveOne(key);
            return null;

        }
        
        #endregion
        #region Utilities

        /// <summary>
        /// Drops only the in-memory copies; PlayerPrefs and deadlines stay, so later reads go back
        /// to storage.
        /// </summary>
        public static void ClearLists()
        {
            lists.Clear();
            arrays.Clear();
        }
        
        /// <summary>
        /// Erases every key cached without keepOnLogout; an error on one key is swallowed so the
        /// remaining keys are still removed.
        /// </summary>
        public static void RemoveAll()
        {
            if (keysToRemove == null || keysToRemove.Count == 0)
            {
                return;
            }

            // From the end, since RemoveOne takes each removed key out of the list.
            for (int i = keysToRemove.Count - 1; i >= 0; i--)
            {
                try
                {
                    RemoveOne(keysToRemove[i].AsString);
                }
                catch (Exception e)
                {
                    e.GetBaseException();
                }
            }
        }

        public static void RemoveOne(string key)
        {
            // When PlayerPrefs lacks the key, the in-memory copies and the key list are left as
            // they are.
            if (!PlayerPrefs.HasKey(key))
            {
                return;
            }
            
            PlayerPrefs.DeleteKey(key);
            
            // Searches from the end and removes the first match, since a key is listed at most
            // once.
            for (int i = keysToRemove.Count - 1; i >= 0; i--)
            {
                try
                {
                    if (keysToRemove[i].AsString.Equals(key))
                    {
                        keysToRemove.Remove(i);
                        break;
                    }
                }
                catch (Exception e)
                {
                    e.GetBaseException();
                }
            }
            
            if (lists.ContainsKey(key))
            {
                lists.Remove(key);
            }

            if (arrays.ContainsKey(key))
            {
                arrays.Remove(key);
            }
            
            // Writes the shortened key list back and saves at once, rather than in a later update
            // as CacheJSONArray does.
            PlayerPrefs.SetString(KEY_FOR_KEYS, keysToRemove.ToString());
            PlayerPrefs.Save();
        }
        
        /// <summary>
        /// A copy kept in memory lasts as long as the stored one, and a reset passes it by.
        /// </summary>
        static bool IsFreshInMemory(string key, bool forceReset)
        {
            double deadline;
            return !forceReset && deadlines.TryGetValue(key, out deadline) && GetTimeStamp() < deadline;
        }

        /// <summary>
        /// Whole milliseconds since the Unix epoch, the unit used for date, lifetime and deadlines.
        /// </summary>
        public static double GetTimeStamp() {   
            return Math.Truncate((DateTime.UtcNow - Jan1st1970).TotalMilliseconds);
        }
        
        #endregion
    }
}
