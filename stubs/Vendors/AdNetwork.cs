// Stand-in for the ad network SDK behind AdsCenter: showing an ad is reported on stderr and ends on a later frame.
using System;

namespace AdNetwork
{
    public static class AdNetworkSDK
    {
        /// <summary>A test may set it: no ad is ready.</summary>
        public static bool NotReady;

        /// <summary>A test may set it: showing an ad fails and calls back false.</summary>
        public static bool Fail;

        private static bool initialized;

        public static void Init(string appKey, string appSecret)
        {
            initialized = true;
            Console.Error.WriteLine("[ads] init " + appKey);
        }

        public static bool IsInterstitialReady { get { return initialized && !NotReady; } }

        public static bool IsRewardedReady { get { return initialized && !NotReady; } }

        public static void ShowInterstitial(Action<bool> onClosed) { Show("interstitial", IsInterstitialReady, onClosed); }

        public static void ShowRewarded(Action<bool> onClosed) { Show("rewarded", IsRewardedReady, onClosed); }

        private static void Show(string kind, bool ready, Action<bool> onClosed)
        {
            bool shown = ready && !Fail;
            Console.Error.WriteLine("[ads] " + kind + (shown ? " shown" : " failed"));
            LaterFrame.Run(() => onClosed?.Invoke(shown));
        }

        internal static void ResetForRun()
        {
            initialized = false;
            NotReady = false;
            Fail = false;
        }
    }
}
