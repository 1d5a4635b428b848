using AdNetwork;
using RSG;
using UnityEngine;

namespace PeldeLix.Module.AdsCenter
{
    /// <summary>
    /// Shows the ad network's ads. End-game interstitials are paced: one is shown when enough games
    /// and enough seconds (unscaled) have passed since the last one, or when the maximum time has
    /// passed whatever the game count. Both counters start at Init.
    /// </summary>
    public class AdsCenter
    {
        public static AdsCenter Instance { get; private set; }

        readonly float minTime;
        readonly float maxTime;
        readonly int minGame;
        bool skipNextAd;

        int gamesSinceLastAd;
        float lastAdTime;

        AdsCenter(float minTime, float maxTime, int minGame, bool firstAdsEnabled)
        {
            this.minTime = minTime;
            this.maxTime = maxTime;
            this.minGame = minGame;
            skipNextAd = !firstAdsEnabled;
            RestartPacing();
        }

        public static void Init(float minTime, float maxTime, int minGame, bool firstAdsEnabled, string appKey, string appSecret)
        {
            Instance = new AdsCenter(minTime, maxTime, minGame, firstAdsEnabled);
            AdNetworkSDK.Init(appKey, appSecret);
        }

        public bool IsRewardedReady
        {
            get { return AdNetworkSDK.IsRewardedReady; }
        }

        /// <summary>
        /// Resolves true when the ad was watched to the end, false when none was ready or it failed.
        /// </summary>
        public IPromise<bool> DisplayRewarded()
        {
            if (!AdNetworkSDK.IsRewardedReady)
            {
                return Promise<bool>.Resolved(false);
            }

            Promise<bool> promise = new Promise<bool>();
            AdNetworkSDK.ShowRewarded(watched => promise.Resolve(watched));
            return promise;
        }

        /// <summary>
        /// Counts the game just ended, then shows an interstitial if the pacing allows it. When the
        /// first ad is disabled, the first one allowed is skipped and the counters restart as if it
        /// had been shown. Resolves whether an ad was shown.
        /// </summary>
        public IPromise<bool> DisplayEndGameInterstitial()
        {
            gamesSinceLastAd++;
            float elapsed = Time.realtimeSinceStartup - lastAdTime;
            bool allowed = (gamesSinceLastAd >= minGame && elapsed >= minTime) || elapsed >= maxTime;

            if (!allowed || !AdNetworkSDK.IsInterstitialReady)
            {
                return Promise<bool>.Resolved(false);
            }

            if (skipNextAd)
            {
                skipNextAd = false;
                RestartPacing();
                return Promise<bool>.Resolved(false);
            }

            Promise<bool> promise = new Promise<bool>();
            AdNetworkSDK.ShowInterstitial(shown =>
            {
                if (shown)
                {
                    RestartPacing();
                }
                promise.Resolve(shown);
            });
            return promise;
        }

        void RestartPacing()
        {
            gamesSinceLastAd = 0;
            lastAdTime = Time.realtimeSinceStartup;
        }
    }
}
