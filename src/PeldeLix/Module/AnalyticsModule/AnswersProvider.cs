/*
 * Sends events to Fabric Answers as custom events; it reports ready at once, and Init starts the
 * Fabric runtime.
 */
using System.Collections.Generic;
using Fabric.Answers;

namespace PeldeLix.Module.AnalyticsModule
{
    public class AnswersProvider : IAnalyticsProvider
    {
        public bool IsReady => true;

        public void Init()
        {
            Fabric.Runtime.Fabric.Initialize();
        }

        public void SendEvent(string key, Dictionary<string, object> parameters = null)
        {
            Answers.LogCustom(key, parameters);
        }
    }
}
