/*
 * Keeps each player's A/B test group per test key and turns it into the matching remote
 * configuration. The single ABTesting instance is loaded lazily from DataCache under
 * "ABTestGroup", or created empty, and holds a key-to-group dictionary. GetGroupWithParameters
 * asks LiveOpsHandler for the test's configuration and picks a group, either one forced by the
 * server or the stored or newly drawn one. It then resolves with the "config_<group>" entry,
 * reports an ABTEST_ analytics event and saves the dictionary back to the cache.
 */
using System;
using System.Collections.Generic;
using PeldeLix.Libs.JSON;
using PeldeLix.Module.Cache;
using PeldeLix.Module.LiveOps;
using RSG;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PeldeLix.Module.AnalyticsModule
{
    public class ABTesting : JSONBasedClass
    {
        static readonly string CacheKeyABGroup = "ABTestGroup";
        static ABTesting _instance;
        Dictionary<string, int> ABvalues;

        /// <summary>
        /// DataCache builds cached objects with Activator.CreateInstance, which needs this public
        /// parameterless constructor; ABvalues is then filled by Init(JSONObject).
        /// </summary>
        public ABTesting()
        {
        }

        static ABTesting instance
        {
            get
            {
                if (_instance == null)
                {
                    Init();
                }
                return _instance;
            }
        }

        /// <summary>
        /// DataCache is initialized first because GetOne reads its in-memory tables; when nothing
        /// is cached, the instance starts with an empty dictionary.
        /// </summary>
        static void Init()
        {
            if (DataCache.IsInitiliazed == false)
            {
                DataCache.Initialize();
            }

            _instance = DataCache.GetOne<ABTesting>(CacheKeyABGroup);
            if (_instance == null)
            {
                _instance = new ABTesting();
                _instance.ABvalues = new Dictionary<string, int>();
            }
        }

        void JSONBasedClass.Init(JSONObject json)
        {
            // Expects the shape written by ToJSON, {"ABValues": {testKey: group}}; a missing or
            // non-object ABValues leaves the dictionary empty.
            JSONObject savedValues = json["ABValues"].AsObject;
            ABvalues = new Dictionary<string, int>();
            if (savedValues != null)
            {
                foreach (string testKey in savedValues.Keys)
                {
                    ABvalues.Add(testKey, savedValues[testKey].AsInt);
                }
            }
        }

        JSONObject JSONBasedClass.ToJSON()
        {
            JSONObject json = new JSONObject();
            JSONObject abValues = new JSONObject();
            foreach (KeyValuePair<string, int> pair in ABvalues)
            {
                abValues.Add(pair.Key, pair.Value);
            }
            json.Add("ABValues", abValues);
            return json;
        }
        
        static void Save()
        {
            // keepOnLogout true keeps this key out of the list that DataCache.RemoveAll erases, so
            // the groups survive it.
            DataCache.CacheOne(instance, CacheKeyABGroup, -1, TIME_UNIT.Milliseconds, true);
        }

        string JSONBasedClass.GetPageIndex(string pageIndexKey)
        {
            return null;
        }
        
        static int GetGroup(string key, int number)
        {
            int group = -1;
            if (!instance.ABvalues.TryGetValue(key, out group))
            {
                group = Random.Range(0, number);
                instance.ABvalues.Add(key, group);
            }
            return group;
        }

        /// <summary>
        /// Resolves only when a config for the chosen group exists; a LiveOps failure and a missing
        /// config both reject the returned promise.
        /// </summary>
        public static IPromise<JSONObject> GetGroupWithParameters(string key, int number) {
            Promise<JSONObject> prm = new Promise<JSONObject>();
            
            LiveOpsHandler.GetConfiguration(key).Then((res) => {
                int groupIndex = 0;
                int groupOverride = -1;
                // A "group" entry in the configuration forces that group; a forced group is used
                // as is and is never written to ABvalues.
                if (res["group"] != null)
                {
                    groupOverride = res["group"].AsInt;
                }
                if (groupOverride != -1)
                {
                    groupIndex = groupOverride;
                }
                else
                {
                    // Otherwise the stored group is reused; a first-time key draws Random.Range(0,
                    // number), an int from 0 to number - 1, so number 3 gives 0, 1 or 2.
                    if (!instance.ABvalues.TryGetValue(key, out groupIndex))
                    {
                        groupIndex = Random.Range(0, number);
                        instance.ABvalues.Add(key, groupIndex);
                    }   
                }

                JSONObject config = null;
                // Looks for the entry named "config_" plus the group, so group 1 matches
                // "config_1".
                foreach (string groupKey in res.Keys)
                {
                    if (groupKey == "config_" + groupIndex)
                    {
                        config = res[groupKey]?.AsObject;
                        break;
                    }
                }
            
                if (config != null)
                {
                    // The promise resolves before the analytics event is sent and before the save
                    // runs.
                    prm.Resolve(config);
                    
                    Dictionary<string, object> abTestParameters = new Dictionary<string, object>();
                    abTestParameters.Add("GROUP", groupIndex);
                    abTestParameters.Add("CONFIG", config.ToString());
                    AnalyticsCenter.SendEvent("ABTEST_" + key, abTestParameters);
                    Save();
                }
                else
                {
                    // A group drawn in this call stays in ABvalues in memory but is not saved
                    // here; a later successful call saves it.
                    prm.Reject(new Exception("No configuration founded for group " + groupIndex));
                }
            }).Catch(err => prm.Reject(err));

            return prm;
        }
    }
}
