// Stand-in for Unity Analytics: each custom event is reported on stderr.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        public static bool enabled { get { return true; } }

        /// <summary>
        /// Always returns Ok and sends nothing, unlike Unity, which can return errors such as a
        /// disabled or uninitialized service.
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            string data = eventData == null ? "" : string.Join(",", eventData.Select(kv => kv.Key + "=" + kv.Value));
            Console.Error.WriteLine("[analytics] " + customEventName + " {" + data + "}");
            return AnalyticsResult.Ok;
        }
    }
}
