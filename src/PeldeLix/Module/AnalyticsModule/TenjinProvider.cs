/*
 * Keeps a Tenjin connection for the app: Awake fetches the Tenjin instance and connects, and each
 * return from pause connects again. AnalyticsCenter uses TenjinInstance for purchase transactions
 * and creates this component itself rather than through IAnalyticsProvider.Init.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeldeLix.Module.AnalyticsModule
{
    public class TenjinProvider : MonoBehaviour, IAnalyticsProvider
    {
        static readonly string API_KEY = "YOUR_TENJIN_API_KEY";
        public BaseTenjin TenjinInstance;
        public bool IsReady => true;

        void Awake() {
            TenjinInstance = Tenjin.getInstance (API_KEY);
            TenjinInstance.Connect ();
        }

        void IAnalyticsProvider.Init()
        {
            
        }

        public void SendEvent(string key, Dictionary<string, object> parameters = null)
        {
            
        }

        void OnApplicationPause(bool pause) {
            if (!pause) {
                TenjinInstance = Tenjin.getInstance (API_KEY);
                TenjinInstance.Connect ();
            }
        }
    }
}
