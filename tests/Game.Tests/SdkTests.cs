/*
 * Holds the launch helpers that every test class uses, and tests the SDK's local modules:
 * purchases, the rating popup, remote settings with LiveOps and A/B groups, translations, save
 * modules, the data cache and notification pools. Launch starts a new engine with a PlayerPrefs
 * file at a random temp path. Relaunch runs one frame so queued writes land, then resets the
 * engine on that same file, so a test can check what survives. FreshStatics nulls named static
 * fields through reflection, so classes that keep state in statics act as in a new process. Stderr
 * captures what providers print, so tests can assert on it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using PeldeLix.Libs.JSON;
using PeldeLix.Module.AnalyticsModule;
using PeldeLix.Module.Cache;
using PeldeLix.Module.IAPModule;
using PeldeLix.Module.Language;
using PeldeLix.Module.LiveOps;
using PeldeLix.Module.Notification;
using PeldeLix.Module.Rating;
using PeldeLix.Module.SaveModule;
using PeldeLix.Module.ShopLocal;
using RSG;
using StandIn.Engine;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class SdkTests
    {
        // A fresh launch on empty saves.
        internal static void Launch()
        {
            Host.Reset();
            // A random file name under the temp folder means each launch starts with no saved
            // prefs.
            Host.UsePlayerPrefs(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            DataCache.Initialize();
            DataCache.ClearLists();
        }

        // The next launch: what was queued is written, then the engine and the cache start again from the saves.
        internal static void Relaunch()
        {
            Host.Frames(1);
            // Reset keeps the PlayerPrefs file, and ClearLists drops the cache's in-memory copies,
            // so later reads must come from the saves.
            Host.Reset();
            DataCache.ClearLists();
        }

        // What the providers and outside services report on stderr while run runs.
        internal static string Stderr(Action run)
        {
            // The previous writer is put back in finally, so stderr is restored even if run
            // throws; the captured text is returned only when run returns normally.
            TextWriter was = Console.Error;
            StringWriter captured = new StringWriter();
            Console.SetError(captured);
            try { run(); }
            finally { Console.SetError(was); }
            return captured.ToString();
        }

        // A fresh launch for an SDK class that keeps its state in statics for the life of the process.
        internal static void FreshStatics(Type type, params string[] fields)
        {
            // Each name is looked up as a public or non-public static field and set to null. An
            // unknown name makes GetField return null, and the SetValue call then throws.
            foreach (string field in fields)
                type.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// Nulls the IAP singleton together with its store controller and extension provider, so
        /// the next Init opens a new store session.
        /// </summary>
        static void NewStoreSession() => FreshStatics(typeof(IAPManager), "instance", "m_StoreController", "m_StoreExtensionProvider");

        [Fact]
        public void IapSellsOnlyPaidPurchasesAndReportsThem()
        {
            Launch();
            NewStoreSession();
            FreshStatics(typeof(AnalyticsCenter), "Instance");   // the purchase is the launch's first analytics
            // The subscription gets a separate store id for each platform; the captured output
            // shows the attempt logged under google.pass.
            IAPProduct pass = new IAPProduct("sdk.pass", ProductType.Subscription);
            pass.SetSubscription("apple.pass", "google.pass");
            Product posted = null;
            // Records the product posted on the purchase notification, for as long as the new
            // GameObject lives.
            NotificationCenter.Default.SubscribeUntilDestroy<Product>(IAPManager.ProductPurchasedNotification, new GameObject(), p => posted = p);
            try
            {
                string err = Stderr(() =>
                {
                    Wait.For(IAPManager.Init(new List<IAPProduct> { new IAPProduct("sdk.gems", ProductType.Consumable), pass }));
                    // With payments not approved, buying the pass rejects and nothing is posted.
                    Assert.NotNull(Wait.Error(IAPManager.Instance.BuyProductID("sdk.pass"), out _));
                    Assert.Null(posted);
                    // Approval is switched off again in finally, so later tests start unapproved.
                    UnityPurchasing.ApprovePaymentsForTests(true);
                    try { Assert.Equal(PurchaseProcessingResult.Complete, Wait.For(IAPManager.Instance.BuyProductID("sdk.gems"))); }
                    finally { UnityPurchasing.ApprovePaymentsForTests(false); }
                });

                // Only the consumable is posted, and the tracking and analytics lines show that it
                // reached both.
                Assert.Equal("sdk.gems", posted.definition.id);
                Assert.Contains("[purchase] google.pass $0.99 unpaid", err);
                Assert.Contains("[tenjin] transaction sdk.gems x1 0.99 USD", err);
                Assert.Contains("[analytics] IAP {ID=sdk.gems,CurrencyCode=USD}", err);
                // Localized price and currency can still be read for the pass after its failed
                // purchase.
                JSONObject infos = IAPManager.Instance.GetLocalizedInfos("sdk.pass");
                Assert.Equal("$0.99", infos["localizedPriceString"].AsString);
                Assert.Equal("USD", infos["isoCurrencyCode"].AsString);
            }
            finally { NewStoreSession(); }
        }

        // A new process: the cache starts unread, and the rating is set up first.
        static void RelaunchRating()
        {
            Relaunch();
            // Nulls the data cache's statics so it must read from the saves again, then runs
            // Init(2) before anything else, in the same order as on a real start.
            FreshStatics(typeof(DataCache), "keysToRemove", "lists", "arrays", "IsInitiliazed");
            RatingPopUp.Init(2);
        }

        [Fact]
        public void RatePopUpShowsOnceAfterTheGivenCallsEvenAcrossLaunches()
        {
            Launch();
            RatingPopUp.Init(2);
            // With Init(2), the first two calls reject and the third shows the popup, which
            // answers LATER. Later calls reject again, even after another relaunch, so the count
            // is kept in the saves.
            Assert.NotNull(Wait.Error(RatingPopUp.ShowRatePopUp("Rate", "Like it?"), out _));
            RelaunchRating();
            Assert.NotNull(Wait.Error(RatingPopUp.ShowRatePopUp("Rate", "Like it?"), out _));
            string err = Stderr(() => Assert.Equal(MESSAGE_STATE.LATER, Wait.For(RatingPopUp.ShowRatePopUp("Rate", "Like it?"))));
            RelaunchRating();

            Assert.Contains("[rate] \"Rate\" \"Like it?\"", err);
            Assert.NotNull(Wait.Error(RatingPopUp.ShowRatePopUp("Rate", "Like it?"), out _));
        }

        [Fact]
        public void RemoteSettingsFeedLiveOpsAndAbTestGroups()
        {
            Launch();
            // The remote values cover each typed getter, three A/B variants for sdk_ab, a group
            // fixed at 1 for sdk_fixed, and sdk_lost, which has a group but no variants.
            Host.UseRemoteSettings(ExampleRun.Remote("{\"sdk_int\": 7, \"sdk_float\": 1.5, \"sdk_on\": true, \"sdk_text\": \"hi\", \"sdk_json\": {\"a\": 2},"
                + " \"sdk_ab_0\": {\"v\": 0}, \"sdk_ab_1\": {\"v\": 1}, \"sdk_ab_2\": {\"v\": 2},"
                + " \"sdk_fixed_GROUP\": 1, \"sdk_fixed_0\": {\"v\": 0}, \"sdk_fixed_1\": {\"v\": 1}, \"sdk_lost_GROUP\": 1}"));
            RemoteSettings.Updated += delegate { };   // the session's first update comes before LiveOps listens
            Host.Frames(1);
            // LiveOps' statics are cleared after that first update, so its next start has to wait
            // for RemoteSettings.
            FreshStatics(typeof(LiveOpsHandler), "Initialized", "IsInitilizing", "provider");
            bool read = false;
            // Then sets read only once the value arrives.
            IPromise<int> first = LiveOpsHandler.GetInt("sdk_int", 0).Then(v => { read = true; return v; });

            Assert.False(read);   // RemoteSettings has not answered yet
            Assert.Equal(7, Wait.For(first));
            // A key missing from the remote settings gives back the default.
            Assert.Equal(3, Wait.For(LiveOpsHandler.GetInt("sdk_missing", 3)));
            Assert.Equal(1.5f, Wait.For(LiveOpsHandler.GetFloat("sdk_float", 0)));
            Assert.True(Wait.For(LiveOpsHandler.GetBool("sdk_on", false)));
            Assert.Equal("hi", Wait.For(LiveOpsHandler.GetString("sdk_text", "")));
            Assert.Equal(2, Wait.For(LiveOpsHandler.GetJSON("sdk_json"))["a"].AsInt);

            // Asking twice gives the same group; after a relaunch, that group is found saved under
            // ABTestGroup.
            int group = Wait.For(ABTesting.GetGroupWithParameters("sdk_ab", 3))["v"].AsInt;
            Assert.Equal(group, Wait.For(ABTesting.GetGroupWithParameters("sdk_ab", 3))["v"].AsInt);
            Relaunch();
            JSONObject saved = ((JSONBasedClass)DataCache.GetOne<ABTesting>("ABTestGroup")).ToJSON();
            Assert.Equal(group, saved["ABValues"]["sdk_ab"].AsInt);
            // sdk_fixed_GROUP pins sdk_fixed to group 1.
            Assert.Equal(1, Wait.For(ABTesting.GetGroupWithParameters("sdk_fixed", 2))["v"].AsInt);
            // sdk_none has no entries and sdk_lost has a group but no variants, so both reject.
            Assert.NotNull(Wait.Error(ABTesting.GetGroupWithParameters("sdk_none", 2), out _));
            Assert.NotNull(Wait.Error(ABTesting.GetGroupWithParameters("sdk_lost", 2), out _));
        }

        [Fact]
        public void TextsFollowTheSystemLanguageWithEnglishAsFallback()
        {
            Launch();
            // The culture is put back in finally so that later tests see the original one.
            CultureInfo culture = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
                FreshStatics(typeof(LocalizedTranslate), "_instance");
                // Init with a missing file throws and leaves the module uninitialized; the next
                // Init, with the real file, then works.
                Assert.ThrowsAny<Exception>(() => LocalizedTranslate.Init(null, "Missing.json"));
                Assert.False(LocalizedTranslate.isInitialized());
                LocalizedTranslate.Init(null, "Translation.json");
                Text text = new GameObject("title").AddComponent<Text>();
                text.gameObject.AddComponent<LocalizedTextBehaviour>().LocalizedKey = "HUB_TITLE";
                TextMesh mesh = new GameObject("count").AddComponent<TextMesh>();
                LocalizedTextBehaviour counted = mesh.gameObject.AddComponent<LocalizedTextBehaviour>();
                counted.LocalizedKey = "{0} SDK";   // unknown: shown as itself, with the value
                counted.usesValue = true;
                counted.defaultValue = "1";
                TextMesh earlyMesh = new GameObject("early").AddComponent<TextMesh>();
                LocalizedTextBehaviour early = earlyMesh.gameObject.AddComponent<LocalizedTextBehaviour>();
                early.LocalizedKey = "{0} SDK";
                early.usesValue = true;
                // A value set before Start must be kept and shown once Start runs.
                early.setValue(3);   // before its Start
                Host.Frames(1);
                Assert.Equal("Plus de jeux", text.text);
                Assert.Equal("1 SDK", mesh.text);
                counted.setValue(5);
                Assert.Equal("5 SDK", mesh.text);
                Assert.Equal("3 SDK", earlyMesh.text);

                CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
                // German has no translation, so the English text is returned.
                Assert.Equal("More Games", LocalizedTranslate.GetLocalized("HUB_TITLE"));
                CultureInfo.CurrentUICulture = new CultureInfo("zh-TW");
                // zh-TW is reported as plain zh.
                Assert.Equal("zh", LanguageConverter.GetSystemLanguageFormated());
            }
            finally { CultureInfo.CurrentUICulture = culture; }
        }

        class LocalSkin : ILocalProduct { }

        static LocalSkin LocalProduct(string id, bool byDefault)
        {
            // DefaultActivation is set before Init runs, so Init already sees it; the free skin is
            // the only one built with it set to true.
            LocalSkin skin = Host.Set(ScriptableObject.CreateInstance<LocalSkin>(), "DefaultActivation", byDefault);
            skin.Id = id;
            skin.Init();
            return skin;
        }

        [Fact]
        public void SaveModulesAndLocalProductsComeBackAfterARelaunch()
        {
            Launch();
            // The game's own launch: PlayerSaves.Init takes effect once per process.
            PlayerSaves.Init(new Dictionary<string, SaveModule> { { "score", new ScoreManager() }, { "shop", new ShopSave() }, { "iap", new IAPSave() } });
            PlayerSaves saves = PlayerSaves.Instance;
            ScoreModule score = new ScoreModule();
            // A module the test adds joins the saves under sdk_score.
            saves.AddModule("sdk_score", score);
            ShopModule shop = saves.GetModule<ShopModule>(PlayerSaves.SHOPMODULE_KEY);
            score.Score = 12;
            score.BestScore = 40;
            LocalSkin bought = LocalProduct("sdk_bought", false), free = LocalProduct("sdk_free", true), locked = LocalProduct("sdk_locked", false);
            bought.Unlock();
            bought.Activate();
            // locked was never unlocked, so activating it must not last.
            locked.Activate();
            Assert.True(free.IsUnlocked);
            // Cache writes every module before the relaunch.
            saves.Cache();
            Relaunch();
            // Reset clears these two modules in memory, so the values checked after Restore can
            // only come from the saves.
            saves.Reset("sdk_score");
            saves.Reset(PlayerSaves.SHOPMODULE_KEY);
            saves.Restore();

            Assert.Equal((12, 40), (score.Score, score.BestScore));
            Assert.True(bought.IsActivated);
            Assert.True(shop.IsUnlocked("sdk_free"));
            Assert.False(locked.IsUnlocked || locked.IsActivated);
        }

        class Item : JSONBasedClass
        {
            public int N;
            /// <summary>
            /// Item round-trips through a JSON object with the single key n.
            /// </summary>
            public void Init(JSONObject json) => N = json["n"].AsInt;
            public JSONObject ToJSON() => new JSONObject { { "n", N } };
        }

        [Fact]
        public void CachedListsAndDictionariesReadBackAtOnceAndAfterARelaunch()
        {
            Launch();
            // The list is cached with a lifetime of -1 in days; the two dictionaries are kept for
            // one hour.
            DataCache.CacheList(new List<JSONBasedClass> { new Item { N = 1 }, new Item { N = 2 } }, "sdk_list", -1, TIME_UNIT.Days);
            DataCache.CacheDictionary(new Dictionary<string, Item> { { "a", new Item { N = 3 } } }, "sdk_dict", 1, TIME_UNIT.Hours);
            DataCache.CacheListedDictionary(new Dictionary<string, List<Item>> { { "b", new List<Item> { new Item { N = 4 }, new Item { N = 5 } } } },
                "sdk_listed", 1, TIME_UNIT.Hours);
            // The same reads run once on the live cache and once more after a relaunch, because
            // the loop's step runs Relaunch after each pass.
            for (int launch = 0; launch < 2; launch++, Relaunch())
            {
                Assert.Equal(new[] { 1, 2 }, DataCache.GetList<Item>("sdk_list").Select(i => i.N));
                // GetOne returns the list's first item.
                Assert.Equal(1, DataCache.GetOne<Item>("sdk_list").N);
                Assert.Equal(3, DataCache.GetDictionary<Item>("sdk_dict")["a"].N);
                Assert.Equal(new[] { 4, 5 }, DataCache.GetListedDictionary<Item>("sdk_listed")["b"].Select(i => i.N));
            }
        }

        [Fact]
        public void NotificationPoolsAreTypedAndSubscriptionsEndWithTheirTarget()
        {
            Launch();
            NotificationPool pool = NotificationCenter.GetPool("sdk_pool");
            // GetPool returns the same pool for a name until that pool is destroyed.
            Assert.Same(pool, NotificationCenter.GetPool("sdk_pool"));
            Assert.NotSame(pool, NotificationCenter.Default);
            List<int> seen = new List<int>();
            GameObject target = new GameObject("listener");
            pool.SubscribeUntilDestroy<int>("n", target, seen.Add);
            pool.SetValueAndForceNotify("n", 1);
            Object.Destroy(target);
            // Destroy only takes effect at the end of the frame, so this call still delivers 1 a
            // second time. After the frame the listener is gone, so 2 is never seen.
            pool.ForceNotify<int>("n");   // the object goes at the end of the frame
            Host.Frames(1);
            pool.SetValueAndForceNotify("n", 2);

            Assert.Equal(new[] { 1, 1 }, seen);
            // A notification created for int can't be read as string.
            Assert.ThrowsAny<Exception>(() => pool.GetNotification<string>("n"));
            NotificationCenter.DestroyPool("sdk_pool");
            Assert.NotSame(pool, NotificationCenter.GetPool("sdk_pool"));
        }
    }
}
