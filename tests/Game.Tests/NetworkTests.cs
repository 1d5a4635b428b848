/*
 * Exercises the SDK's networked features against a locally running back end: rank boards, score
 * sending, cross-promotion and hub apps, the online shop, and failures when the server is gone.
 * Before each test, the constructor gives it a launch on empty saves, points the SDK at the
 * running back end and drops the rank boards kept in statics. Every call returns a promise that
 * Wait.For blocks on, so each answer is read before the next call starts. Several tests stop or
 * restart the back end, or relaunch the SDK, partway through, and they rely on that strict order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PeldeLix.API;
using PeldeLix.API.NET;
using PeldeLix.Hub.Apps;
using PeldeLix.Libs.JSON;
using PeldeLix.Module.Cache;
using PeldeLix.Module.CrossPromotion;
using PeldeLix.Module.Rank;
using PeldeLix.Module.ShopOnline;
using PeldeLix.Tools.Unity;
using RSG;
using StandIn.Engine;
using StandIn.Server;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class NetworkTests
    {
        // A fresh player (new PlayerPrefs file) and no cached lists or boards from earlier tests.
        public NetworkTests()
        {
            SdkTests.Launch();
            TestBackEnd.Use();
            Ranks.ClearCache();
        }

        /// <summary>
        /// Each entry's position must equal its pageIndex parsed as an int, plus one; for example,
        /// pageIndex "10" must have position 11. A pageIndex that is not a number makes int.Parse
        /// throw, which also fails the test.
        /// </summary>
        static void AssertPositions(IEnumerable<PeldeLixRank> ranks) =>
            Assert.All(ranks, r => Assert.Equal(int.Parse(r.pageIndex) + 1, r.position));

        // ---- Ranks ----

        [Fact]
        public void LaterRankPageAppendsWithContinuedPositionsAndFirstPageComesFromCache()
        {
            // The first plain call yields the top page, and its LastPageIndex is handed to the
            // second call to fetch the page after it.
            RankResponse first = Wait.For(Ranks.GetRanks());
            RankResponse next = Wait.For(Ranks.GetRanks(-1, first.LastPageIndex));
            // The third plain call must return both pages joined rather than a new top page, which
            // shows the later page was appended to the cached board.
            RankResponse cached = Wait.For(Ranks.GetRanks());

            Assert.Equal(Enumerable.Range(1, 10), first.RankList.Select(r => r.position));
            // Positions carry on across pages: the first page holds 1 to 10, so the next page
            // starts at 11.
            Assert.Equal(11, next.RankList[0].position);
            AssertPositions(next.RankList);
            // No score has been sent on this launch, so the player has no rank yet.
            Assert.Null(first.MyRank);
            Assert.Equal(first.RankList.Concat(next.RankList).Select(r => r.userId), cached.RankList.Select(r => r.userId));
        }

        // The SDK makes its main-thread executor when the call starts, before any answer can queue to it.
        [Fact]
        public void RankBoardRestoredFromDiskIsSavedBackWholeAcrossLaunches()
        {
            // The promise is not awaited yet, so the executor count is taken while the request is
            // still in flight; exactly one executor must exist.
            IPromise<RankResponse> fetching = Ranks.GetRanks();
            Assert.Single(Object.FindObjectsOfType<MainThreadExecutor>());
            RankResponse first = Wait.For(fetching);
            // Each relaunch flushes queued saves and clears the in-memory board, so the next fetch
            // can only rely on what was written to disk.
            Relaunch();
            // Appending the next page to a board restored from disk must save the restored first
            // page along with it; after a second relaunch, the first ten ids must still be there.
            Wait.For(Ranks.GetRanks(-1, first.LastPageIndex));
            Relaunch();
            RankResponse cached = Wait.For(Ranks.GetRanks());

            Assert.Equal(first.RankList.Select(r => r.userId), cached.RankList.Take(10).Select(r => r.userId));
        }

        /// <summary>
        /// Besides relaunching the engine, this nulls Ranks' static _dict so Ranks behaves as in a
        /// new process.
        /// </summary>
        static void Relaunch()
        {
            SdkTests.Relaunch();
            SdkTests.FreshStatics(typeof(Ranks), "_dict");
        }

        [Fact]
        public void SentScoreIsRankedAndClearsTheCachedBoard()
        {
            RankResponse before = Wait.For(Ranks.GetGlobalRanks());
            // Beating the tenth entry by one point puts the score in the top ten; for example, if
            // the tenth entry has 500, the sent score is 501.
            int score = before.RankList[9].score + 1;
            RankResponse sent = Wait.For(Ranks.Send(score));
            // This fetch must reach the server because Send cleared the cached board; a stale
            // board would not hold the player.
            RankResponse after = Wait.For(Ranks.GetGlobalRanks());

            Assert.Equal(score, sent.MyRank.score);
            Assert.Equal(PlayerPrefs.GetString("PeldeLix_player_id"), after.MyRank.userId);
            Assert.InRange(after.MyRank.position, 1, 10);
            // MyRank's position counts from one, so position 3 must match RankList[2].
            Assert.Equal(after.MyRank.userId, after.RankList[after.MyRank.position - 1].userId);
            AssertPositions(after.RankList.Append(after.MyRank));
        }

        [Fact]
        public void FriendsBoardHoldsThePlayerAndTheirFriends()
        {
            // Fixes the player id to one whose friends the back end knows, so the friends board is
            // fixed in advance.
            PlayerPrefs.SetString("PeldeLix_player_id", "5eed0001-0000-4000-8000-000000000001");
            RankResponse friends = Wait.For(Ranks.GetFriendsRanks());

            Assert.Equal(new[] { "Mia", "Hugo", "Ines" }, friends.RankList.Select(r => r.userName));
            Assert.Equal(new[] { 1, 2, 3 }, friends.RankList.Select(r => r.position));
            Assert.Equal("Mia", friends.MyRank.userName);
            Assert.Equal(1, friends.MyRank.position);
        }

        [Fact]
        public void ScoreWithWrongKeyIsRefused()
        {
            // Posts straight through Request instead of Ranks.Send so that a scoreKey which does
            // not match can be sent; the failed answer's error must name the key.
            JSONObject data = new JSONObject { { "score", 999999 }, { "timestamp", DataCache.GetTimeStamp() }, { "scoreKey", "0badc0de" } };
            APIResponse answer = Wait.For(Request.Post("/score/send", data, true));

            Assert.False(answer.IsSuccess);
            Assert.Contains("scoreKey", answer.JSON["error"].AsString);
        }

        // ---- Cross-promotion and hub ----

        [Fact]
        public void PromotionOfEachTypeShowsAnotherAppWithItsDownloadedMedia()
        {
            // Each promotion type in the enum is requested in turn. For each one, the app shown
            // must not be the one with slug mushroom-dive, and the media size must match the
            // downloaded sprite's texture.
            foreach (CROSSPROMOTION_TYPE type in Enum.GetValues<CROSSPROMOTION_TYPE>())
            {
                CrossPromotionModel promo = Wait.For(CrossPromotionManager.GetPromotion(type));
                Sprite sprite = Wait.For(promo.Media.GetSprite());

                Assert.NotEqual("mushroom-dive", promo.Slug);
                Assert.NotNull(promo.Links.GetURL());
                Assert.True(promo.Media.Width > 0 && promo.Media.Height > 0);
                Assert.Equal((promo.Media.Width, promo.Media.Height), (sprite.texture.width, sprite.texture.height));
            }
        }

        [Fact]
        public void PromotionIsKeptOnceForOverlappingCallsAndAskedAgainWhenItCantBeShown()
        {
            // Clears the static promotions store so that the two overlapping calls start from
            // nothing.
            SdkTests.FreshStatics(typeof(CrossPromotionManager), "promotions");
            // Both calls start before either is awaited, so the second arrives while the first is
            // still loading, and both must resolve.
            IPromise<CrossPromotionModel> first = CrossPromotionManager.GetPromotion(CROSSPROMOTION_TYPE.BANNER),
                second = CrossPromotionManager.GetPromotion(CROSSPROMOTION_TYPE.BANNER);
            Assert.NotNull(Wait.For(first));
            Assert.NotNull(Wait.For(second));

            // Builds a data folder in which every "links" key in apps.json is renamed, so no app
            // has links and a popup can't be shown; products.json is copied unchanged.
            string data = Directory.CreateTempSubdirectory("backend-data").FullName;
            File.Copy(Path.Combine(BackEnd.DefaultDataDir, "products.json"), Path.Combine(data, "products.json"));
            File.WriteAllText(Path.Combine(data, "apps.json"), File.ReadAllText(Path.Combine(BackEnd.DefaultDataDir, "apps.json")).Replace("\"links\"", "\"no_links\""));
            TestBackEnd.Stop();
            // A back end at the same URL serves that data; the using block disposes of it before
            // the normal back end restarts.
            using (BackEnd noLinks = new BackEnd(TestBackEnd.Url + "/", data))
            {
                noLinks.Start();
                Assert.NotNull(Wait.Error(CrossPromotionManager.GetPromotion(CROSSPROMOTION_TYPE.POPUP), out _));
            }
            TestBackEnd.Restart();
            // After the restart, the popup is asked for again rather than kept from the failed
            // attempt, and it now has a URL.
            Assert.NotNull(Wait.For(CrossPromotionManager.GetPromotion(CROSSPROMOTION_TYPE.POPUP)).Links.GetURL());
        }

        [Fact]
        public void HubListsOtherAppsAndKeepsThisAppApartWithIcons()
        {
            // The other-apps list must hold exactly two slugs and leave this app out. Every icon,
            // this app's included, must decode to a texture 96 pixels wide.
            List<CrossPromotionModel> others = Wait.For(GlobalAppManager.GetOtherApps());
            CrossPromotionModel me = Wait.For(GlobalAppManager.GetThisApp());

            Assert.Equal(new[] { "sky-hopper", "pixel-garden" }, others.Select(a => a.Slug));
            Assert.Equal("Mushroom Dive", me.Name);
            foreach (CrossPromotionModel app in others.Append(me))
                Assert.Equal(96, Wait.For(app.GetIcon()).texture.width);
        }

        // ---- Online shop ----

        static string Ids<T>(IEnumerable<T> products) where T : Product => string.Join(",", products.Select(p => p.ProductId));

        [Fact]
        public void AllProductsAreKeptForThreeHours()
        {
            Dictionary<string, List<Product>> all = Wait.For(ShopAPI.GetAllProducts<Product>(false));
            Dictionary<string, List<Product>> owned = Wait.For(ShopAPI.GetAllProducts<Product>(true));
            // The purchase happens after the ownership list is cached, so the cached copy, kept
            // for three hours, still shows quantity 0.
            Wait.For(ShopAPI.BuyProduct(owned["trails"][0], TRANSACTION_TYPE.PRODUCT_COINS));
            Dictionary<string, List<Product>> again = Wait.For(ShopAPI.GetAllProducts<Product>(true));
            // One frame lets queued writes reach PlayerPrefs before the stored lifetimes are read.
            Host.Frames(1);

            // Categories are joined with | and ids with commas, so balls holds classic, lava and
            // ice, and trails holds sparkle.
            Assert.Equal("classic,lava,ice|sparkle", string.Join("|", all.Values.Select(Ids)));
            Assert.Equal(all.Values.Select(Ids), owned.Values.Select(Ids));
            Assert.Equal(0, again["trails"][0].Quantity);   // the bought one is not seen before 3 hours
            foreach (string key in new[] { "SHOP_ALLPRODUCT", "SHOP_ALLPRODUCT_OWNERSHIP" })
                Assert.Equal(3 * 3600000L, JSON.Parse(PlayerPrefs.GetString(key))["lifetime"].AsLong);
        }

        [Fact]
        public void ProductsAreQueriedBoughtActivatedAndUsed()
        {
            Product lava = Wait.For(ShopAPI.GetOneProduct<Product>("balls", "lava"));
            // Level 2 of balls holds a single product, ice.
            Product ice = Wait.For(ShopAPI.GetCategoryLevel<Product>("balls", 2)).Single();
            APIResponse bought = Wait.For(ShopAPI.BuyProduct(lava, TRANSACTION_TYPE.PRODUCT_COINS));
            // The coin purchase succeeds and reports coins of 300, while the premium purchase
            // fails with "payment required".
            APIResponse premium = Wait.For(ShopAPI.BuyProduct(ice, TRANSACTION_TYPE.PRODUCT_PREMIUM));
            Dictionary<string, List<Product>> mine = Wait.For(ShopAPI.GetMine<Product>());
            // Lava is owned but not activated yet, so the activated list starts out empty.
            List<Product> activeBefore = Wait.For(ShopAPI.GetMineCategoryActivated<Product>("balls"));
            Wait.For(ShopAPI.ActivateProduct(lava));
            List<Product> active = Wait.For(ShopAPI.GetMineCategoryActivated<Product>("balls"));
            Wait.For(ShopAPI.UseProduct(lava));

            Assert.Equal(("Lava ball", 200), (lava.Name, lava.PriceCoins));
            Assert.Equal("ice", ice.ProductId);
            Assert.Equal("classic,lava,ice", Ids(Wait.For(ShopAPI.GetCategory<Product>("balls"))));
            Assert.Equal(300, bought.Data["coins"].AsInt);
            Assert.False(premium.IsSuccess);
            Assert.Equal("payment required", premium.JSON["error"].AsString);
            Assert.Equal("balls:lava", string.Join("|", mine.Select(kv => kv.Key + ":" + Ids(kv.Value))));
            Assert.Empty(activeBefore);
            Assert.True(active.Single().Activated);
            Assert.Empty(Wait.For(ShopAPI.GetMineCategory<Product>("balls")));   // used up
        }

        [Fact]
        public void ShopManagerLoadsProductsAndPreloadsEveryBundle()
        {
            // Nulls the singleton and gives the data cache a new process, so Init builds a new
            // manager that has to wait for the cache.
            SdkTests.FreshStatics(typeof(ShopManager<Product>), "_instance");
            DataCacheTests.NewProcess();
            ShopManager<Product>.Init();
            // Two frames run while the data cache is still down.
            Host.Frames(2);
            DataCache.Initialize();   // the shop waits for the data cache
            // Wait.Until keeps polling until isReady turns true.
            Wait.Until(() => ShopManager<Product>.Instance.isReady);
            AssetBundle[] bundles = Wait.For(ShopManager<Product>.Instance.PreloadAllAssetBundles()).ToArray();

            Assert.Equal(new[] { "balls", "trails" }, ShopManager<Product>.Instance.CategorizedProducts.Keys);
            // Four bundles must be preloaded, matching the four products across both categories,
            // and none may be empty.
            Assert.Equal(4, bundles.Length);
            Assert.All(bundles, b => Assert.NotEmpty(b.GetAllAssetNames()));
            // Loading must record the app version under AssetVersion in the data cache.
            Assert.Equal(Application.version, DataCache.GetString("AssetVersion"));
        }

        // ---- Server down ----

        [Fact]
        public void ClosedPortRejectsWithNetworkErrorAndNothingThrows()
        {
            // With the port closed, a raw post, a rank page, a shop category and a media download
            // must each reject with a PeldeLixError of status NETWORK_ERROR rather than throw.
            TestBackEnd.Stop();
            try
            {
                Exception[] errors =
                {
                    Wait.Error(Request.Post("/score/get/ranks"), out _),
                    Wait.Error(Ranks.GetGlobalRanks(-1, "9"), out _),
                    Wait.Error(ShopAPI.GetCategory<Product>("balls"), out _),
                    Wait.Error(SDK.Instance.Media.DownloadSprite(TestBackEnd.Url + "/media/icon-sky-hopper.png"), out _)
                };
                Assert.All(errors, e => Assert.Equal(ERROR_STATUS.NETWORK_ERROR, Assert.IsType<PeldeLixError>(e).Status));
            }
            finally
            {
                // Restarting in finally means later tests find the server up even if an assertion
                // here fails.
                TestBackEnd.Restart();
            }
        }
    }
}
