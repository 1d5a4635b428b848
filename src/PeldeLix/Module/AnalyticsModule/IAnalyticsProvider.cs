/*
 * Contract for an analytics back end: initialize, check readiness, send keyed events.
 */
using System.Collections.Generic;

namespace PeldeLix.Module.AnalyticsModule
{
    public interface IAnalyticsProvider
    {
        bool IsReady { get; }

        void Init();

        void SendEvent(string key, Dictionary<string, object> parameters = null);
    }
}
