/*
 * Checks that DataCache keeps values in memory, writes them to PlayerPrefs a frame later as JSON
 * with the value, its date and its lifetime in milliseconds, and treats them as missing once that
 * lifetime has passed. Flush and NewProcess drop the memory copy, so a read after them must come
 * back from PlayerPrefs. Expiry is tested both on the stored date, edited directly in PlayerPrefs,
 * and on the copy still in memory. The last test relaunches twice so that RemoveAll has to work
 * from what an earlier process saved.
 */
using System.Linq;
using System.Threading;
using PeldeLix.Libs.JSON;
using PeldeLix.Module.Cache;
using StandIn.Engine;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DataCacheTests
    {
        public DataCacheTests()
        {
            // xUnit builds a new instance for each test, so every test starts after this launch.
            SdkTests.Launch();
        }

        // Forgets what the data cache holds in memory, as a new process would.
        internal static void NewProcess() => SdkTests.FreshStatics(typeof(DataCache), "keysToRemove", "lists", "arrays", "IsInitiliazed");

        // Writes to PlayerPrefs in the next frame, then forgets the copy kept in memory.
        private static void Flush()
        {
            Host.Frames(1);
            DataCache.ClearLists();
        }

        [Fact]
        public void ValuesComeBackFromPlayerPrefsWithTheirDateAndLifetime()
        {
            double before = DataCache.GetTimeStamp();
            DataCache.CacheValue(42, "int", 2, TIME_UNIT.Hours);
            DataCache.CacheValue(2.5f, "float", -1, TIME_UNIT.Days);
            DataCache.CacheValue("text", "string", 3, TIME_UNIT.Minutes);
            Flush();
            Host.Reset();
            JSONNode stored = JSON.Parse(PlayerPrefs.GetString("int"));

            Assert.Equal(42, DataCache.GetInt("int"));
            Assert.Equal(2.5f, DataCache.GetFloat("float"));
            Assert.Equal("text", DataCache.GetString("string"));
            // A lifetime of 2 hours is stored as 2 × 3600000 = 7200000 milliseconds.
            Assert.Equal(7200000L, stored["lifetime"].AsLong);
            // The date is stored in the same units as GetTimeStamp, so it falls between the
            // readings taken before caching and now.
            Assert.InRange(stored["date"].AsLong, (long)before, (long)DataCache.GetTimeStamp());
        }

        [Theory]
        [InlineData(1, TIME_UNIT.Hours, false)]
        [InlineData(7000, TIME_UNIT.Seconds, false)]
        [InlineData(150, TIME_UNIT.Minutes, true)]
        [InlineData(1, TIME_UNIT.Days, true)]
        [InlineData(-1, TIME_UNIT.Milliseconds, true)]
        public void ValueTwoHoursOldReadsAsMissingPastItsLifetime(long time, TIME_UNIT unit, bool alive)
        {
            DataCache.CacheValue(7, "aged", time, unit);
            Flush();
            JSONObject stored = JSON.Parse(PlayerPrefs.GetString("aged")).AsObject;
            // Moving the date back 7200000 ms makes the value two hours old: 1 hour (3600000 ms)
            // and 7000 s (7000000 ms) have passed, while 150 minutes (9000000 ms) and 1 day have
            // not, and a negative lifetime never runs out.
            stored.Add("date", stored["date"].AsLong - 2 * 3600000L);
            PlayerPrefs.SetString("aged", stored.ToString());

            // An expired value reads exactly as a missing key, -1 here.
            Assert.Equal(alive ? 7 : -1, DataCache.GetInt("aged"));
        }

        [Fact]
        public void CopyInMemoryEndsWithItsLifetimeOrAReset()
        {
            DataCache.CacheValue(7, "short", 20, TIME_UNIT.Milliseconds);
            DataCache.CacheValue(8, "reset", -1, TIME_UNIT.Days);
            Host.Frames(1);
            // Sleeping 50 ms outlasts the 20 ms lifetime, so "short" must expire from memory
            // without any flush.
            Thread.Sleep(50);

            Assert.Equal(-1, DataCache.GetInt("short"));
            // After this read with true as its third argument, even the value that never expires
            // reads as -1, now and on the next plain read.
            Assert.Equal(-1, DataCache.GetInt("reset", -1, true));
            Assert.Equal(-1, DataCache.GetInt("reset"));
        }

        [Fact]
        public void RemoveAllClearsEveryKeyNotKeptOnLogoutAfterARelaunch()
        {
            NewProcess();
            DataCache.Initialize();
            // "a" is cached twice, so one RemoveAll must still clear a key written more than once.
            foreach (string key in new[] { "a", "a", "b", "c" })
                DataCache.CacheValue(1, key, -1, TIME_UNIT.Days);
            DataCache.CacheValue(5, "kept", -1, TIME_UNIT.Days, true);
            Flush();
            // Forgetting memory again means RemoveAll can only learn which keys exist from what
            // the first process saved.
            NewProcess();
            DataCache.Initialize();
            DataCache.RemoveAll();

            Assert.Equal(new[] { -1, -1, -1, 5 }, new[] { "a", "b", "c", "kept" }.Select(k => DataCache.GetInt(k)));
            // The saved key list ends empty even though "kept" survives the removal.
            Assert.Equal("[]", PlayerPrefs.GetString("key_for_keys"));
        }
    }
}
