/*
 * Logs events as Facebook app events with no value to sum; it reports ready only once the Facebook
 * SDK is initialized, which Init starts through FbWraper.
 */
using System.Collections.Generic;
using Facebook.Unity;
using PeldeLix.Tools.Facebook;

namespace PeldeLix.Module.AnalyticsModule
{
    public class FacebookAnalytics : IAnalyticsProvider
    {
        public bool IsReady => FB.IsInitialized;

        public void Init()
        {
            FbWraper.Init();
        }

        public void SendEvent(string key, Dictionary<string, object> parameters = null)
        {
            FB.LogAppEvent(key, null, parameters);
        }
    }
}
