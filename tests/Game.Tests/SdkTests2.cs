/*
 * Tests the engine-driven SDK helpers, each on a fresh launch: timed sequences, object pooling,
 * the first-law pattern spawner, version patches, sprites animated from a shop bundle, and
 * analytics sent to every provider. Host advances simulated time and frames, so each assertion
 * reads state at a known moment. The spawner tests build its serialized setup through reflection,
 * creating the module's internal types by name and setting their fields as Unity's serializer
 * would.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PeldeLix.Module.AnalyticsModule;
using PeldeLix.Module.Invoke;
using PeldeLix.Module.Patching;
using PeldeLix.Module.PatternSpawner;
using PeldeLix.Module.Pooling;
using PeldeLix.Module.ShopOnline;
using PeldeLix.Tools.Unity;
using RSG;
using StandIn.Engine;
using UnityEngine;
using Xunit;
using static Game.Tests.SdkTests;

namespace Game.Tests
{
    public class SdkTests2
    {
        [Fact]
        public void SequenceRunsItsStepsWithDelaysRepeatsAndStops()
        {
            Launch();
            List<string> log = new List<string>();
            Sequence seq = Sequence.Create().AddMethod(() => log.Add("a")).AddDelay(1)
                .AddSequence(Sequence.Create().AddMethod(() => log.Add("b")));
            // Traced: nothing has run by 0.25 s, a has run by 1.25 s, ab by 2.25 s and aba by 4 s,
            // since the second pass starts at 3.5 s.
            seq.RunRepeat(3, 0.5f, 2);   // a at 0.5 s, b at 1.5 s, then again 2 s later
            Host.Seconds(0.25f);
            Assert.Empty(log);
            Host.Seconds(1);
            Assert.Equal("a", string.Concat(log));
            Host.Seconds(1);
            Assert.Equal("ab", string.Concat(log));
            Host.Seconds(1.75f);
            Assert.Equal("aba", string.Concat(log));
            // Stop lets the pass already under way finish, so its b still comes at 4.5 s, but the
            // third pass never starts.
            seq.Stop();   // the pass under way ends
            Host.Seconds(6);
            Assert.Equal("abab", string.Concat(log));
            Assert.False(seq.IsRunning);

            Sequence cut = Sequence.Create().AddDelay(1).AddMethod(() => log.Add("c"));
            cut.Run();
            Host.Seconds(0.5f);
            // Unlike Stop, StopNow drops c before its delay has passed.
            cut.StopNow();
            // Run with a delay of 1 runs d once; it has not run by 0.9 s but has by 2.9 s.
            Sequence.Run(() => log.Add("d"), 1);
            Host.Seconds(0.9f);
            Assert.Equal("abab", string.Concat(log));
            Host.Seconds(2);
            Assert.Equal("ababd", string.Concat(log));
        }

        class Ball : PoolObject
        {
            /// <summary>
            /// Made counts Awake calls across every Ball, prefabs and BigBalls included, so tests
            /// compare it with a count taken beforehand.
            /// </summary>
            public static int Made;
            void Awake() => Made++;
            public override void AfterSpawn() => gameObject.SetActive(true);
            public override void BeforeDespawn() => gameObject.SetActive(false);
        }

        class BigBall : Ball { }

        [Fact]
        public void PoolPrewarmsAndHandsDespawnedObjectsOutAgain()
        {
            Launch();
            Ball ball = Host.Prefab(() => new GameObject("ball").AddComponent<Ball>());
            BigBall big = Host.Prefab(() => new GameObject("big").AddComponent<BigBall>());
            int made = Ball.Made;
            PoolingManager pool = null;
            Host.Build(() =>
            {
                pool = new GameObject("pool").AddComponent<PoolingManager>();
                // The prefabs and their counts are set inside Host.Build, before the pool starts:
                // two Balls and no BigBalls.
                Host.Set(pool, "prefabs", new List<PoolObject> { ball, big });
                Host.Set(pool, "numberNeeded", new List<int> { 2, 0 });
            });
            Host.Frames(2);
            // Two frames later, prewarming has made exactly two Balls.
            Assert.Equal(made + 2, Ball.Made);

            Ball first = pool.Spawn<Ball>(new Vector3(1, 2, 0)), second = pool.Spawn<Ball>();
            Assert.Equal(made + 2, Ball.Made);
            Assert.NotSame(first, second);
            Assert.Equal(new Vector3(1, 2, 0), first.transform.position);
            Assert.True(first.gameObject.activeSelf);
            // With both prewarmed Balls out, a third spawn makes a new one.
            pool.Spawn(ball);
            Assert.Equal(made + 3, Ball.Made);
            second.Despawn();
            Assert.False(second.gameObject.activeSelf);
            // The despawned Ball is the one handed out next.
            Assert.Same(second, pool.Spawn(ball));
            // BigBall has no prewarmed copies, yet one is still made on request.
            Assert.IsType<BigBall>(pool.Spawn<BigBall>());
        }

        // Unity's serializer: an object of one of the spawner's internal serialized types, its fields set.
        static object Serialized(string type, params object[] fields)
        {
            // Non-public constructors are allowed; fields come as name and value pairs, so fields
            // must have an even length.
            object o = Activator.CreateInstance(SpawnerType(type), true);
            for (int i = 0; i < fields.Length; i += 2)
                Host.Set(o, (string)fields[i], fields[i + 1]);
            return o;
        }

        static Type SpawnerType(string name) => typeof(FirstLaw).Assembly.GetType("PeldeLix.Module.PatternSpawner." + name);

        static IList ListOf(string type, IEnumerable<object> items)
        {
            // A List of the internal type is built through reflection, so the field it is stored
            // in gets its exact list type.
            IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(SpawnerType(type)));
            foreach (object item in items)
                list.Add(item);
            return list;
        }

        // A level of the law: below max, difficulty/weight pairs.
        static object Level(float max, params int[] pairs) => Serialized("ProbabilitiesDefinition", "MaxValue", max, "Probabilities",
            ListOf("ProbabiltyDefinition", Enumerable.Range(0, pairs.Length / 2)
                .Select(i => Serialized("ProbabiltyDefinition", "Difficulty", pairs[2 * i], "Weight", pairs[2 * i + 1]))));

        // Below 10: difficulty 0 (weight 0), 1 or 2 (weight 1 each); from 10 to 20: difficulty 3. Difficulty d's scene is "P<d>".
        static PatternSpawerManager Spawner()
        {
            PatternLister lister = Host.Set(ScriptableObject.CreateInstance<PatternLister>(), "Levels", ListOf("PatternLevelList",
                Enumerable.Range(0, 4).Select(d => Serialized("PatternLevelList", "Difficulty", d, "Patterns",
                    new List<SceneField> { Host.Set(new SceneField(), "sceneName", "P" + d) }))));
            PatternSpawerManager spawner = new GameObject("spawner").AddComponent<PatternSpawerManager>();
            Host.Set(spawner, "patterns", lister);
            return Host.Set(spawner, "firstLaw", Host.Set(new FirstLaw(), "DifficultyLevels",
                ListOf("ProbabilitiesDefinition", new[] { Level(10, 0, 0, 1, 1, 2, 1), Level(20, 3, 1) })));
        }

        [Fact]
        public void FirstLawPatternLoadsAtTheEndMarker()
        {
            Launch();
            GameObject made = null;
            Host.RegisterScene(3, "P3", () => (made = new GameObject("pattern")).transform.position = Vector3.right);
            GameObject end = new GameObject("end") { tag = "End" };
            end.transform.position = new Vector3(0, 5, 0);

            // 15 falls in the second level, so P3 loads. The pattern ends at (1, 5, 0), which
            // combines its own position with the marker's, and the marker is destroyed.
            Assert.True(Wait.For(Spawner().SpawnFirstLawPattern(15)));
            Assert.Equal(new Vector3(1, 5, 0), made.transform.position);
            // Unity's overloaded == reports a destroyed object as null.
            Assert.True(end == null);
        }

        [Fact]
        public void FirstLawDrawsByWeightInTheFirstLevelAboveTheValue()
        {
            Launch();
            PatternSpawerManager spawner = Spawner();
            // 5 is below the first level's 10, so draws come from difficulties 0, 1 and 2 with
            // weights 0, 1 and 1. All 300 draws must be P1 or P2, with P1 near half, between 120
            // and 180.
            List<string> low = Enumerable.Range(0, 300).Select(_ => (string)spawner.GetFristLawPattern(5)).ToList();

            Assert.Equal(300, low.Count(s => s == "P1" || s == "P2"));
            Assert.InRange(low.Count(s => s == "P1"), 120, 180);
        }

        [Fact]
        public void PatchesNewerThanTheSavedVersionRunOnceInVersionOrder()
        {
            Launch();
            List<string> ran = new List<string>();
            // Versions are compared by number, not as text, so 1.2.10 follows 1.2.9 and 1.10.0
            // follows 1.9.5.
            Dictionary<string, Action> patches = new[] { "1.10.0", "1.0.0", "1.9.5", "1.2.10", "1.2.9" }
                .ToDictionary(v => v, v => (Action)(() => ran.Add(v)));
            string version = Application.version, id = Application.identifier;
            try
            {
                Host.SetVersion("1.2.0", id);
                PatchingApplier.RegisterPatches(patches);
                // On the first launch at 1.2.0, nothing runs, 1.0.0 included.
                Assert.Empty(ran);
                Relaunch();
                Host.SetVersion("1.10.0", id);
                PatchingApplier.RegisterPatches(patches);
                Relaunch();
                // The second launch, at 1.10.0, runs the four newer patches in order; a third
                // launch at the same version runs nothing more.
                PatchingApplier.RegisterPatches(patches);
            }
            finally { Host.SetVersion(version, id); }

            Assert.Equal(new[] { "1.2.9", "1.2.10", "1.9.5", "1.10.0" }, ran);
        }

        class LavaBall : AnimatedSpriteRenderer
        {
            /// <summary>
            /// The animations come from the lava product's asset bundle.
            /// </summary>
            protected override IPromise<AssetBundle> InitAnimations() =>
                ShopAPI.GetOneProduct<Product>("balls", "lava").Then(p => p.GetAsset<ShopAsset>().AssetBundle);

            public IPromise<bool> Load() => LoadAnimations();
            public Sprite Sprite(string name) => GetAsset<Sprite>(name);
            public List<string> Names => GetAssetsName();
        }

        [Fact]
        public void AnimatedSpriteRendererReadsItsProductBundle()
        {
            Launch();
            TestBackEnd.Use();
            LavaBall lava = new GameObject("lava").AddComponent<LavaBall>();

            Assert.True(Wait.For(lava.Load()));
            Assert.True(lava.isReady);
            Assert.Contains("idle.png", lava.Names);
            Assert.Equal("idle", lava.Sprite("idle").name);
            // The bundle holds idle.png, read as the sprite idle, while config gives no sprite.
            Assert.Null(lava.Sprite("config"));
        }

        [Fact]
        public void AnalyticsEventsReachEveryProviderWithTheirParameters()
        {
            Launch();
            string err = Stderr(() =>
            {
                AnalyticsCenter.PrintAds(AnalyticsCenter.ADS_TYPE.Rewarded, "Continue", new Dictionary<string, object> { { "Score", 12 } });
                AnalyticsCenter.SendShowPage("Shop");
                // One frame runs before the captured output is read.
                Host.Frames(1);
            });

            // Each provider must log both events, with their parameters in the order shown.
            foreach (string provider in new[] { "analytics", "facebook", "answers" })
            {
                Assert.Contains("[" + provider + "] PRINT_ADS {Type=Rewarded,Location=Continue,Score=12}", err);
                Assert.Contains("[" + provider + "] SHOW_PAGE {Page=Shop}", err);
            }
        }
    }
}
