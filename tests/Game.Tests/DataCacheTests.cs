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
            SdkTests.Launch();
        }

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
            Assert.Equal(7200000L, stored["lifetime"].AsLong);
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
            stored.Add("date", stored["date"].AsLong - 2 * 3600000L);
            PlayerPrefs.SetString("aged", stored.ToString());

            Assert.Equal(alive ? 7 : -1, DataCache.GetInt("aged"));
        }
    }
}
