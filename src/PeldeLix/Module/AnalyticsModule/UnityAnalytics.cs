/*
 * Sends each event as a Unity Analytics custom event, and reports ready only while Unity Analytics
 * is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace PeldeLix.Module.AnalyticsModule
{
    public class UnityAnalytics : IAnalyticsProvider
    {
        public bool IsReady => Analytics.enabled;

        public void Init()
        {
        }

        public void SendEvent(string key, Dictionary<string, object> parameters = null)
        {
            Analytics.CustomEvent(key, parameters);
        }
    }
}
