using System;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The hub scene (reached with the menu's Hub button) and the cross-promotion components, played
    /// through the example against the back end stand-in (three PeldeLix hub apps, this one included).
    /// </summary>
    public class HubTests
    {
        const string OpenHub = "wait 1\nclick Hub\nwait 2";
        const string SkyHopperBranch = "[url] https://peldelix.example/go/sky-hopper";
        const string Selected = "#FFCC33", NotSelected = "#4D4D4D";

        /// <summary>The example with the system language given, on a new player's data.</summary>
        static string Play(string script, string language = "en_US.UTF-8", params string[] args)
        {
            string old = Environment.GetEnvironmentVariable("LC_ALL");
            Environment.SetEnvironmentVariable("LC_ALL", language);
            try { return ExampleRun.Run(ExampleRun.NewData(), script, args); }
            finally { Environment.SetEnvironmentVariable("LC_ALL", old); }
        }

        /// <summary>What was shown after the command (up to the next one).</summary>
        static string After(string output, string command)
        {
            int start = output.IndexOf("> " + command + "\n", StringComparison.Ordinal);
            Assert.True(start >= 0, "no command " + command);
            int end = output.IndexOf("\n> ", start + 2, StringComparison.Ordinal);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
        }

        static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

        [Fact]
        public void HubOpensInTheSystemLanguageThenFillsTheOtherApps()
        {
            string french = After(Play(OpenHub, "fr_FR.UTF-8"), "wait 2");
            Assert.Contains("HubTitle: Plus de jeux", french);
            Assert.Contains("HubFeaturedTitle: À la une", french);
            Assert.Contains("HubAppsLabel: Nos applis", french);
            Assert.Contains("HubProfileLabel: Profil", french);

            string english = After(Play(OpenHub), "wait 2");
            Assert.Contains("HubTitle: More Games", english);
            Assert.Contains("HubFeaturedTitle: Featured", english);
            Assert.Contains("[HubFeature] <512x250>", english);
            // Sky Hopper and Pixel Garden; Mushroom Dive itself and the partners' app are left out.
            Assert.Equal(2, Count(english, "[AppLine(Clone)] <96x96>"));
            Assert.DoesNotContain("HubLoader", english);
        }

        [Fact]
        public void HubButtonsSwitchPagesAndColours()
        {
            string output = Play(OpenHub + "\nclick HubProfile\nwait 0.1\nclick HubApps\nwait 0.2");

            string profile = After(output, "wait 0.1");
            Assert.Contains("HubLoginSoon: Login coming soon", profile);
            Assert.DoesNotContain("AppsPage", profile);
            Assert.Contains("[HubApps] " + NotSelected, profile);
            Assert.Contains("[HubProfile] " + Selected, profile);

            string apps = After(output, "wait 0.2");
            Assert.DoesNotContain("LoginPage", apps);
            Assert.Equal(2, Count(apps, "[AppLine(Clone)]"));
            Assert.Contains("[HubApps] " + Selected, apps);
            Assert.Contains("[HubProfile] " + NotSelected, apps);
        }

        [Fact]
        public void AppLineAndFeatureOpenTheirStoreLink()
        {
            TestBackEnd.Fresh();
            // The first line and the first feature are Sky Hopper: its branch link before android and ios.
            string first = Play(OpenHub + "\nclick AppLine(Clone)\nclick HubFeature");
            Assert.Equal(2, Count(first, SkyHopperBranch));
            Assert.Contains("[analytics] CLICK_ON_POPUP_CROSSPROMO", first);

            // The next feature is Pixel Garden: its android link before web.
            string second = Play(OpenHub + "\nclick HubFeature");
            Assert.Contains("[url] market://details?id=com.peldelix.pixelgarden", second);
        }

        [Fact]
        public void MenuPromotionsShowAndOpenTheAppOrHideWhenTheBackEndIsDown()
        {
            TestBackEnd.Fresh();
            string output = Play("wait 1\nclick CrossPromoBanner\nclick CrossPromoPopUp");
            string menu = After(output, "wait 1");
            Assert.Contains("[CrossPromoBanner] <320x50>", menu);
            Assert.Contains("[CrossPromoPopUp] <300x400>", menu);
            Assert.Contains("PromoPanel", menu);
            Assert.Equal(2, Count(output, SkyHopperBranch));
            Assert.Equal(2, Count(output, "[analytics] CLICK_ON_POPUP_CROSSPROMO"));

            TestBackEnd.Stop();
            try { output = Play(OpenHub); }
            finally { TestBackEnd.Restart(); }
            menu = After(output, "wait 1");
            Assert.DoesNotContain("CrossPromo", menu);
            Assert.DoesNotContain("PromoPanel", menu);
            string hub = After(output, "wait 2");
            Assert.DoesNotContain("FeatureField", hub);
            Assert.DoesNotContain("AppLine", hub);
            Assert.Contains("HubLoader: Loading...", hub);
        }
    }
}
