using PeldeLix.Module.AdsCenter;
using StandIn.Engine;
using Xunit;

namespace Game.Tests
{
    public class AdsCenterTests
    {
        static void Start(float minTime, float maxTime, int minGame, bool firstAdsEnabled)
        {
            Host.Reset();
            AdsCenter.Init(minTime, maxTime, minGame, firstAdsEnabled, "key", "secret");
        }

        // Ends a game and reports whether the interstitial was shown.
        static bool EndGame()
        {
            bool? shown = null;
            AdsCenter.Instance.DisplayEndGameInterstitial().Then(v => { shown = v; });
            Host.Frames(2);
            Assert.NotNull(shown);
            return shown.Value;
        }

        [Fact]
        public void InterstitialNeedsBothMinimumGamesAndMinimumTime()
        {
            Start(30, 1000, 3, true);
            Host.Seconds(31);
            Assert.False(EndGame());   // time reached, 1 game of 3
            Assert.False(EndGame());
            Assert.True(EndGame());    // 3 games and 31 s

            Assert.False(EndGame());   // counters restart after an ad
            Assert.False(EndGame());
            Assert.False(EndGame());   // 3 games, but only a few frames
            Host.Seconds(31);
            Assert.True(EndGame());
        }

        [Fact]
        public void MaximumTimeAloneIsEnough()
        {
            Start(30, 60, 10, true);
            Host.Seconds(45);
            Assert.False(EndGame());
            Host.Seconds(16);
            Assert.True(EndGame());    // 2 games of 10, but past 60 s
        }

        [Fact]
        public void FirstAllowedAdIsSkippedWhenDisabled()
        {
            Start(10, 1000, 2, false);
            Host.Seconds(11);
            Assert.False(EndGame());
            Assert.False(EndGame());   // allowed, but skipped as the first ad
            Host.Seconds(11);
            Assert.False(EndGame());   // counters restarted: 1 game of 2
            Assert.True(EndGame());
        }
    }
}
