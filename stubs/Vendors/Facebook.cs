// Stand-in for the Facebook SDK for Unity: app events are reported on stderr.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Action onInitComplete = null)
        {
            // Succeeds at once and calls back before returning; the SDK initializes
            // asynchronously.
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp()
        {
            Console.Error.WriteLine("[facebook] activate app");
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            string data = parameters == null ? "" : string.Join(",", parameters.Select(kv => kv.Key + "=" + kv.Value));
            Console.Error.WriteLine("[facebook] " + logEvent + (valueToSum.HasValue ? " " + valueToSum.Value : "") + " {" + data + "}");
        }
    }
}
