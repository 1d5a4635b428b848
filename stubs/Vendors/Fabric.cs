// Stand-in for the Fabric SDK and its Answers analytics: events are reported on stderr.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fabric.Runtime
{
    public static class Fabric
    {
        public static void Initialize()
        {
            Console.Error.WriteLine("[fabric] initialize");
        }
    }
}

namespace Fabric.Answers
{
    public static class Answers
    {
        public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null)
        {
            string data = customAttributes == null ? "" : string.Join(",", customAttributes.Select(kv => kv.Key + "=" + kv.Value));
            Console.Error.WriteLine("[answers] " + eventName + " {" + data + "}");
        }
    }
}
