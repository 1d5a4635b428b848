/*
 * Drives the whole game through ExampleRun.Run: each test gives a saved-data folder and a script
 * of clicks, taps and waits, optionally with remote settings, and checks the text the run prints.
 * Saves are prepared or edited between runs with WritePrefs and Prefs, so a later run on the same
 * folder shows what a launch restores. Splitting the output on "\n@ " gives one print per step,
 * index 0 before the first command and index i right after command i. The back end is emptied with
 * TestBackEnd.Fresh before a test reads the best score it received.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;
using static Game.Tests.ExampleRun;

namespace Game.Tests
{
    /// <summary>
    /// The game's jobs as a player meets them through the start command, then the rules they rest on.
    /// </summary>
    public class GameJobsTests
    {
        /// <summary>
        /// A fixed player id lets BestOnBackEnd look up the score sent for the returning save.
        /// </summary>
        const string Player = "0000aaaa-0000-4000-8000-000000000042";

        // A new player's first run: the tutorial holds the ball twice, then each tap is above a mushroom.
        const string FirstRun = "click Play\nwait 0.4666\ntap\nwait 0.1833\ntap\nwait 0.45\ntap\nwait 1\ntap\nwait 0.8166\ntap\n"
            + "wait 0.3333\ntap\nwait 0.8666\ntap\nwait 0.8\ntap\nwait 0.7166\ntap\nwait 2.2333\ntap";
        /// <summary>
        /// Lazy plays the long first run once and shares its output between the two tests that read
        /// it.
        /// </summary>
        static readonly Lazy<string> FirstRunOutput = new Lazy<string>(() => Run(NewData(), FirstRun));

        // A new player's run that falls after the tutorial: the continue panel shows at about 6.3 s.
        const string ToTheFall = "click Play\nwait 0.6\ntap\nwait 0.5\ntap\nwait 4.5\n";

        /// <summary>
        /// Puts every run that uses it in ads group 0 with zero time limits, min_game 1 and first
        /// ads enabled; the game-over test counts the interstitials this setting allows.
        /// </summary>
        static readonly string AdsEveryGame = Remote(
            "{\"ADS-BALANCING_GROUP\": 0, \"ADS-BALANCING_0\": {\"min_time\": 0, \"max_time\": 0, \"min_game\": 1, \"first_ads_enabled\": true}}");

        /// <summary>A returning player's save: a best score, coins, the vibration off and the lava skin owned and chosen.</summary>
        static string Returning(int coins = 250, int bestScore = 42)
        {
            string data = NewData();
            WritePrefs(data, new JsonObject
            {
                ["PeldeLix_player_id"] = Player,
                ["First_Launch"] = Cached("{\"value\": false}"),
                ["USER_DATA_score"] = Cached("{\"vibrate\": false, \"score\": 30, \"bestScore\": " + bestScore + ", \"coins\": " + coins + "}"),
                ["USER_DATA_shop"] = Cached("{\"currentID\": 1, \"shopElements\": [{\"id\": 1, \"unlock\": true, \"value\": 100}]}"),
            });
            return data;
        }

        [Fact]
        public void LaunchRestoresTheSavesAppliesTheRemoteTestsAndThePatchSendsTheBestScoreOnce()
        {
            string data = Returning();
            string remote = Remote("{\"ONBOARDING-PATTERN_GROUP\": 0, \"ONBOARDING-PATTERN_0\": {\"pattern\": 0}, "
                + "\"ADS-BALANCING_GROUP\": 1, \"ADS-BALANCING_1\": {\"min_time\": 5, \"max_time\": 9, \"min_game\": 2, \"first_ads_enabled\": false}}");
            TestBackEnd.Fresh();

            // Each click gives its own print; the remote settings put this player in group 1 of
            // the ads test.
            string o = Run(data, "click Settings\nclick Shop\nclick Play", "--remote", remote);

            Assert.Contains("BestScore: 42", o);
            Assert.Contains("Coins: 250", o);
            Assert.Contains("SettingsPanel | [Vibrate] <vibrate-off>", o);
            Assert.Contains("[Skin-Lava] | Picture <ball-lava> | Price: 100 | Selected", o);
            // The group 1 configuration is logged back as compact JSON.
            Assert.Contains("ABTEST_ADS-BALANCING {GROUP=1,CONFIG={\"min_time\":5,\"max_time\":9,\"min_game\":2,\"first_ads_enabled\":false}}", o);
            Assert.Contains("next Start (0.00, -2.00)", o);
            // The best score from the save reached the back end on this launch.
            Assert.Equal(42, BestOnBackEnd(Player));

            TestBackEnd.Fresh();
            Run(data, "wait 1");
            // A second launch of the same save, with the back end emptied again, sends nothing, so
            // the best score goes out only once.
            Assert.Null(BestOnBackEnd(Player));
        }

        [Fact]
        public void RunDivesBouncesAndScoresThroughTiersCoinsPatternsAndWorlds()
        {
            string o = FirstRunOutput.Value;

            // The dive starts at the origin, falling at 20 units per second downward.
            Assert.Contains("ball (0.00, 0.00) v (0.00, -20.00)", o);
            Assert.Contains("ComboMessage: NICE! | Combo: +3", o);
            Assert.Contains("ComboMessage: OK | Combo: +2", o);
            foreach (string tier in new[] { "X2", "X3", "X4", "X5" })
                Assert.Contains("Multiplier: " + tier, o);
            Assert.Contains("Coins: 6", o);
            foreach (string first in new[] { "P1-M1", "P2-M1" })
                Assert.True(Regex.Matches(o, first + @" \((\d+)").Select(m => m.Groups[1].Value).Distinct().Count() >= 2, first + " never moved ahead");
            Assert.Contains("world 1", o);
            Assert.Contains("BannerNewSkin | NewSkin <ball-star> | NewSkinText: SCORE 10 UNLOCK", o);
        }

        [Fact]
        public void GameOverOffersAContinueThenSavesSendsTheBestShowsAnAdAndReturnsToTheMenu()
        {
            string data = NewData();
            // After the fall the script waits for NoThanks, declines, then plays a second game
            // with no taps for 12 s.
            string o = Run(data, ToTheFall + "wait 1.2\nclick NoThanks\nwait 0.1\nwait 1\nclick Play\nwait 6\nwait 6", "--remote", AdsEveryGame);

            // At first the game-over panel offers only Continue, with nothing after it on the
            // line; NoThanks is added later in the countdown.
            Assert.Matches(@"EndGamePanel \| Countdown \d+% \| \[Continue\]\n", o);
            Assert.Matches(@"EndGamePanel \| Countdown \d+% \| \[Continue\] \| \[NoThanks\]", o);
            Assert.Contains("EndScore: 17", o);
            Assert.Contains("NewRecord: NEW BEST!", o);
            // One interstitial for each of the two games over.
            Assert.Equal(2, Regex.Matches(o, @"\[ads\] interstitial shown").Count);
            Assert.Contains("[Play]", Last(o));
            // A new save gets its player id during the run, so it is read back from the prefs.
            string player = (string)Prefs(data)["PeldeLix_player_id"];
            Assert.Equal(17, BestOnBackEnd(player));

            // An empty script only launches and prints the menu.
            string again = Run(data, "");
            Assert.Contains("BestScore: 17", again);
            // The coins shown at the end of the first run must be the ones restored.
            Assert.Contains(Regex.Match(Last(o), @"Coins: \d+").Value, again);
        }

        [Fact]
        public void PauseAndResumeTheSettingsPanelAndTheVibrationToggleKeptAcrossLaunches()
        {
            string data = NewData();
            string remote = Remote("{\"VIBRATION_GROUP\": 0, \"VIBRATION_0\": {\"enabled\": false}}");
            // Steps 1 to 9 map to prints 1 to 9: Settings opens, Vibrate twice, Settings closes,
            // Play, Pause, one second paused, Resume, then 0.1 s of play.
            string o = Run(data, "click Settings\nclick Vibrate\nclick Vibrate\nclick Settings\nclick Play\nclick Pause\nwait 1\nclick Resume\nwait 0.1", "--remote", remote);

            string[] prints = o.Split("\n@ ");
            // The remote setting starts vibration off; two toggles bring it back to off.
            Assert.Contains("SettingsPanel | [Vibrate] <vibrate-off>", prints[1]);
            Assert.Contains("SettingsPanel | [Vibrate] <vibrate-on>", prints[2]);
            Assert.Contains("SettingsPanel | [Vibrate] <vibrate-off>", prints[3]);
            Assert.DoesNotContain("SettingsPanel", prints[4]);
            Assert.Contains("PanelPause | [Resume]", prints[6]);
            // The ball does not move during the second spent paused.
            Assert.Equal(Ball(prints[6]), Ball(prints[7]));
            Assert.Contains("[Pause]", prints[8]);
            // After Resume the ball moves again within 0.1 s.
            Assert.NotEqual(Ball(prints[8]), Ball(prints[9]));

            // A relaunch on the same data still shows vibration off.
            Assert.Contains("SettingsPanel | [Vibrate] <vibrate-off>", Run(data, "click Settings", "--remote", remote));
        }

        static string Ball(string print) => Regex.Match(print, @"ball \(.*?\)").Value;

        [Fact]
        public void DailyGiftCountsDownGivesCoinsAndWaitsLongerEachTimeKeptAcrossLaunches()
        {
            string data = NewData();
            // The tap opens the chest; the two waits let the coins land and the timer start.
            string o = Run(data, "click Gift\ntap\nwait 1\nwait 1");

            Assert.Contains("[Gift] | GiftTimer: READY!", o);
            // The first gift is 110 coins.
            Assert.Contains("Chest (Open) | CoinsExplosion | CoinsWon: +110", o);
            Assert.Contains("Coins: 110", Last(o));
            // The next gift waits about 30 minutes.
            Assert.Matches(@"\[Gift\] \(off\) \| GiftTimer: 00:29:[0-5]\d", Last(o));

            string again = Run(data, "");
            Assert.Contains("Coins: 110", again);
            Assert.Matches(@"\[Gift\] \(off\) \| GiftTimer: 00:29:[0-5]\d", again);

            JsonObject prefs = Prefs(data);
            prefs["LastReward"] = "0";   // as if the wait were over
            WritePrefs(data, prefs);
            string later = Run(data, "click Gift\ntap\nwait 2");
            Assert.Contains("[Gift] | GiftTimer: READY!", later);
            // A second gift raises the 110 coins into the 200s.
            Assert.Matches(@"Coins: 2\d\d", Last(later));
            // The second wait is about 2 hours, longer than the first.
            Assert.Matches(@"\[Gift\] \(off\) \| GiftTimer: 01:59:[0-5]\d", Last(later));

            prefs = Prefs(data);
            prefs["TimerState"] = 5;   // saved by a build with more waits: the last one stands
            WritePrefs(data, prefs);
            Assert.Matches(@"\[Gift\] \(off\) \| GiftTimer: 01:59:[0-5]\d", Run(data, ""));
        }

        [Fact]
        public void SkinShopSelectsBuysUnlocksByAdsAnswersPremiumUnpaidAndShowsTheAvailableBadge()
        {
            string data = NewData();
            // The first gift's 110 coins pay for Lava below, leaving 10.
            Run(data, "click Gift\ntap\nwait 1");
            string o = Run(data, "click Shop\nclick Skin-Lava\nclick Skin-Ice\nwait 0.1\nclick Skin-Ice\nwait 0.1\n"
                + "click Skin-Ultra\nwait 0.1\nclick Skin-Lava\nclick Close\nclick Play");

            string[] prints = o.Split("\n@ ");
            // Prints 0 to 11 follow the steps: 2 buys Lava, 4 and 6 follow the two clicks on Ice,
            // 8 follows Ultra.
            Assert.Contains("[Shop] | SkinAvailable", prints[0]);
            Assert.Contains("[Skin-Classic] | Picture <ball-classic> | Selected", prints[1]);
            Assert.Contains("[Skin-Lava] | Picture <ball-lava> | Price: 100 | Selected", prints[2]);
            Assert.Contains("Coins: 10", prints[2]);
            // One rewarded ad moves Ice to 1 and keeps it locked; the second, at print 6, unlocks
            // and selects it.
            Assert.Contains("[Skin-Ice] | Picture <ball-ice> | Price: 1 | Lock", prints[4]);
            Assert.Contains("[Skin-Ice] | Picture <ball-ice> | Price: 2 | Selected", prints[6]);
            Assert.Equal(2, Regex.Matches(o, @"\[ads\] rewarded shown").Count);
            // The store declines payments that were not approved, so the premium skin stays
            // locked.
            Assert.Contains("[purchase] com.peldelix.mushroomdive.ultraball $0.99 unpaid", o);
            Assert.Contains("[Skin-Ultra] | Picture <ball-ultra> | Lock", prints[8]);
            // Lava, chosen again before Play, sets both the ball skin and its effect in the game.
            Assert.Contains("skin <ball-lava> fx FX_Lava(Clone)", Last(o));
        }

        [Fact]
        public void SlowMotionTutorialHoldsTheBallForANewPlayerUntilTheTap()
        {
            // Steps: Play, 0.6 s to the slow motion, 0.5 s more still held, the tap, then 0.1 s of
            // dive.
            string o = Run(NewData(), "click Play\nwait 0.6\nwait 0.5\ntap\nwait 0.1");

            string[] prints = o.Split("\n@ ");
            Assert.Contains("TutoSlowMo: TAP NOW TO DIVE ON THE MUSHROOM", prints[2]);
            // The ball is held in place with no speed until the tap.
            Assert.Contains("ball (3.02, 1.25) v (0.00, 0.00)", prints[2]);
            Assert.Contains("ball (3.02, 1.25) v (0.00, 0.00)", prints[3]);
            Assert.DoesNotContain("TutoSlowMo", prints[4]);
            // The tap sends the ball down at the normal dive speed.
            Assert.Contains("v (0.00, -20.00)", prints[4]);

            // The returning save has First_Launch false, so no slow motion appears.
            Assert.DoesNotContain("TutoSlowMo", Run(Returning(), "click Play\nwait 0.6\nwait 0.5"));
        }

        [Fact]
        public void ScoreTiersALandingScoresOneOrThreeWhenPerfectTimesTheTierOfTheDive()
        {
            foreach (Match landing in Regex.Matches(FirstRunOutput.Value, @"ComboMessage: (\S+) \| Combo: \+(\d+)"))
            {
                // OK is worth 1 point per tier and any other message 3, so +15 is 3 × tier 5 and
                // +12 is 3 × tier 4; every landing must be 1 to 5 times its base.
                int points = int.Parse(landing.Groups[2].Value), per = landing.Groups[1].Value == "OK" ? 1 : 3;
                Assert.True(points % per == 0 && points / per >= 1 && points / per <= 5, landing.Value);
            }
            Assert.Contains("Combo: +15", FirstRunOutput.Value);
            Assert.Contains("Combo: +12", FirstRunOutput.Value);
        }

        [Fact]
        public void RewardedContinueIsOfferedOnceAGame()
        {
            // Continue after the fall, tap to dive, then 6 s for the second fall.
            string o = Run(NewData(), ToTheFall + "click Continue\nwait 0.5\ntap\nwait 0.6\nwait 6");

            // Only the output from the continue command on is checked.
            string resumed = o.Substring(o.IndexOf("> click Continue", StringComparison.Ordinal));
            Assert.Contains("TutoContinue: TAP TO DIVE", resumed);
            // After the continue the ball waits, still, for the tap.
            Assert.Contains("ball (40.50, 47.00) v (0.00, 0.00)", resumed);
            Assert.Contains("Combo: +15", resumed);
            // The second fall offers no continue: no game-over panel after the tap, straight back
            // to the menu.
            Assert.DoesNotContain("EndGamePanel", resumed.Substring(resumed.IndexOf("> tap", StringComparison.Ordinal)));
            Assert.Contains("[Play]", Last(o));
            // Only the one continue used a rewarded ad.
            Assert.Single(Regex.Matches(o, @"\[ads\] rewarded shown"));
        }

        [Theory]
        [InlineData(99, "Coins: 99", "[Skin-Lava] | Picture <ball-lava> | Price: 100 | Lock")]
        [InlineData(100, "Coins: 0", "[Skin-Lava] | Picture <ball-lava> | Price: 100 | Selected")]
        public void CoinSkinIsBoughtOnlyWhenTheSavedCoinsCoverItsPrice(int coins, string shownCoins, string shownSkin)
        {
            string data = Returning(coins);
            JsonObject prefs = Prefs(data);
            // Without the shop save Lava is not owned, so the click has to buy it.
            prefs.Remove("USER_DATA_shop");
            WritePrefs(data, prefs);

            string o = Last(Run(data, "click Shop\nclick Skin-Lava"));

            // With 99 coins the skin stays locked and no coins are taken; with 100 it is bought,
            // leaving 0.
            Assert.Contains(shownCoins, o);
            Assert.Contains(shownSkin, o);
        }
    }
}
