/*
 * Serves remote configuration values through promises that resolve only once the backend has
 * delivered its first settings update. Each getter builds a Sequence whose first step is a
 * coroutine that polls every 0.1 s and calls Init, and whose second step reads the value from the
 * provider and resolves the promise. Because the waiting step calls Init itself, a getter used
 * before anyone calls Init still starts initialization. LiveOpsSource is the backend contract, and
 * UnityRemote, a wrapper over UnityEngine.RemoteSettings, is the implementation Init creates.
 */
using System.Collections;
using System.Collections.Generic;
using PeldeLix.Libs.JSON;
using PeldeLix.Module.Invoke;
using RSG;
using UnityEngine;

namespace PeldeLix.Module.LiveOps
{
    public static class LiveOpsHandler
    {
        /// <summary>
        /// Set only when the provider's Init promise resolves; every getter's read step waits on
        /// this flag.
        /// </summary>
        private static bool Initialized = false;
        /// <summary>
        /// Keeps repeated Init calls, including those from the polling coroutine, from creating a
        /// second provider while the first is pending. If the provider's promise never resolves,
        /// both flags stay as they are, later Init calls return early, and waiters keep polling.
        /// </summary>
        private static bool IsInitilizing = false;
        private static LiveOpsSource provider;

        public static void Init()
        {
            if (Initialized || IsInitilizing)
            {
                return;
            }

            IsInitilizing = true;
            provider = new UnityRemote();
            if (provider == null)
            {
                return;
            }

            provider.Init().Then(_ => {
                Initialized = true;
                IsInitilizing = false;
            });
        }

        /// <summary>
        /// The value is read inside the delegate, after the waiting step, so the provider exists
        /// and has settings; a key the backend lacks yields defaultValue.
        /// </summary>
        public static IPromise<int> GetInt(string key, int defaultValue)
        {
            Promise<int> prm = new Promise<int>();
            GetWaitingSequence().AddMethod(delegate { prm.Resolve(provider.GetInt(key, defaultValue)); }).Run(0);
            return prm;
        }

        public static IPromise<float> GetFloat(string key, float defaultValue)
        {
            Promise<float> prm = new Promise<float>();
            GetWaitingSequence().AddMethod(delegate { prm.Resolve(provider.GetFloat(key, defaultValue)); }).Run(0);
            return prm;
        }

        public static IPromise<bool> GetBool(string key, bool defaultValue)
        {
            Promise<bool> prm = new Promise<bool>();
            GetWaitingSequence().AddMethod(delegate { prm.Resolve(provider.GetBool(key, defaultValue)); }).Run(0);
            return prm;
        }

        public static IPromise<string> GetString(string key, string defaultValue)
        {
            Promise<string> prm = new Promise<string>();
            GetWaitingSequence().AddMethod(delegate { prm.Resolve(provider.GetString(key, defaultValue)); }).Run(0);
            return prm;
        }

        /// <summary>
        /// Resolves with null when the key is missing, empty or not parseable, as
        /// UnityRemote.GetJSON returns.
        /// </summary>
        public static IPromise<JSONObject> GetJSON(string key)
        {
            Promise<JSONObject> prm = new Promise<JSONObject>();
            GetWaitingSequence().AddMethod(delegate { prm.Resolve(provider.GetJSON(key)); }).Run(0);
            return prm;
        }

        /// <summary>
        /// Resolves with the dictionary LoadConfig builds, after the same wait as the scalar
        /// getters.
        /// </summary>
        public static IPromise<Dictionary<string, JSONNode>> GetConfiguration(string key)
        {
            Promise<Dictionary<string, JSONNode>> prm = new Promise<Dictionary<string, JSONNode>>();
            GetWaitingSequence().AddMethod(delegate { prm.Resolve(LoadConfig(key)); }).Run(0);
            return prm;
        }

        private static Sequence GetWaitingSequence()
        {
            return Sequence.Create().AddMethod(WaitUntilInitialized());
        }

        /// <summary>
        /// Calls Init on every tick because nothing else guarantees Init has run; once
        /// initialization is underway, Init returns at once.
        /// </summary>
        private static IEnumerator WaitUntilInitialized()
        {
            WaitForSeconds wait = new WaitForSeconds(0.1f);
            while (!Initialized)
            {
                Init();
                yield return wait;
            }
        }

        /// <summary>
        /// Example with key "levels": if "levels_GROUP" is 2, the result is {"group": 2,
        /// "config_2": value of "levels_2"}. If it is missing (-1), "levels_0", "levels_1", … are
        /// read until one is missing, up to "levels_9", so at most ten parts are added.
        /// </summary>
        private static Dictionary<string, JSONNode> LoadConfig(string key)
        {
            Dictionary<string, JSONNode> result = new Dictionary<string, JSONNode>();

            int group = provider.GetInt(key + "_GROUP", -1);
            // The int is converted implicitly to the dictionary's JSONNode value type.
            result.Add("group", group);

            if (group != -1)
            {
                // Added even if the group's JSON is missing, in which case the entry's value is
                // null.
                result.Add("config_" + group.ToString(), provider.GetJSON(key + "_" + group.ToString()));
            }
            else
            {
                int i = 0;
                do {
                    string groupKey = key + "_" + i.ToString();
                    JSONObject configPart = provider.GetJSON(groupKey);
                    // Parts must be numbered consecutively from 0; a gap ends the scan, and later
                    // parts are ignored.
                    if (configPart == null)
                    {
                        break;
                    }

                    result.Add("config_" + i.ToString(), configPart);
                    i++;
                } while (i < 10);
            }

            return result;
        }
    }

    /// <summary>
    /// Backend contract: Init's promise signals that values are available, after which the
    /// synchronous getters are read.
    /// </summary>
    internal abstract class LiveOpsSource
    {
        public abstract IPromise<bool> Init();

        public abstract int GetInt(string key, int defaultValue);

        public abstract float GetFloat(string key, float defaultValue);

        public abstract bool GetBool(string key, bool defaultValue);

        public abstract string GetString(string key, string defaultValue);

        public abstract JSONObject GetJSON(string key);
    }

    /// <summary>
    /// Passes every read straight to UnityEngine.RemoteSettings and parses JSON values from its
    /// string settings.
    /// </summary>
    internal class UnityRemote: LiveOpsSource
    {
        public UnityRemote() : base()
        {

        }

        /// <summary>
        /// Only the first Updated event resolves the promise; the handler stays subscribed and
        /// ignores later ones. An update is asked for, since the session's first one may have come
        /// before this subscribed.
        /// </summary>
        public override IPromise<bool> Init()
        {
            Promise<bool> promise = new Promise<bool>();
            UnityEngine.RemoteSettings.Updated += delegate {
                if (promise.CurState == PromiseState.Pending)
                {
                    promise.Resolve(true);
                }
            };
            UnityEngine.RemoteSettings.ForceUpdate();
            return promise;
        }

        public override bool GetBool(string key, bool defaultValue)
        {
            return UnityEngine.RemoteSettings.GetBool(key, defaultValue);
        }

        public override float GetFloat(string key, float defaultValue)
        {
            return UnityEngine.RemoteSettings.GetFloat(key, defaultValue);
        }

        public override int GetInt(string key, int defaultValue)
        {
            return UnityEngine.RemoteSettings.GetInt(key, defaultValue);
        }

        public override string GetString(string key, string defaultValue)
        {
            return UnityEngine.RemoteSettings.GetString(key, defaultValue);
        }

        /// <summary>
        /// An absent key and an empty string both come back as null, because the lookup's default
        /// is string.Empty.
        /// </summary>
        public override JSONObject GetJSON(string key)
        {
            string jsonString = UnityEngine.RemoteSettings.GetString(key, string.Empty);
            if (string.IsNullOrEmpty(jsonString))
            {
                return null;
            }

            JSONNode json = JSON.Parse(jsonString);
            if (json == null)
            {
                return null;
            }

            return json.AsObject;
        }
    }
}
