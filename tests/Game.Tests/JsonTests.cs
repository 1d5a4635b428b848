/*
 * Tests the project's JSON library from the side its callers rely on. A missing key gives a node
 * that compares equal to null yet still converts to defaults, and text that does not parse to a
 * single complete value gives null. ToString must write compact text that parses back to the same
 * text, keep large longs and floats exact, and escape only what JSON needs. Conversions also
 * accept numbers and bools saved as strings, and the chained builders keep the order of keys.
 */
using PeldeLix.Libs.JSON;
using Xunit;

namespace Game.Tests
{
    public class JsonTests
    {
        [Fact]
        public void MissingKeyReadsAsNullNode()
        {
            JSONObject json = new JSONObject { { "a", 1 } };
            JSONNode missing = json["b"];
            string text = missing;
            int number = missing;
            bool flag = missing;

            // The missing node equals null, yet the conversions below are still called on it
            // without throwing.
            Assert.True(missing == null);
            Assert.True(json["a"] != null);
            Assert.True(missing.AsInt == 0 && missing.AsFloat == 0 && missing.AsLong == 0);
            Assert.False(missing.AsBool);
            Assert.Null(missing.AsString);
            Assert.Null(missing.AsObject);
            // AsArray gives an empty array rather than null.
            Assert.Equal(0, missing.AsArray.Count);
            // A number node is not an object, so AsObject gives null.
            Assert.Null(json["a"].AsObject);
            Assert.True(text == null && number == 0 && !flag);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("  ")]
        [InlineData("{")]
        [InlineData("{\"a\":}")]
        [InlineData("[1,]")]
        [InlineData("hello")]
        [InlineData("{\"a\":1} x")]
        public void ParseOfBadOrEmptyTextIsNull(string text)
        {
            Assert.True(JSON.Parse(text) is null);
        }

        [Fact]
        public void ToStringIsCompactAndRoundTrips()
        {
            JSONObject json = new JSONObject
            {
                { "z", "say \"hi\"\n\u00e9" },
                { "date", 1734567890123.0 },
                { "big", 9007199254740993L },
                { "f", 0.1f },
                { "d", 0.1 },
                { "list", new JSONArray { true, JSONNode.Parse("null") } }
            };
            string text = json.ToString();
            JSONNode back = JSON.Parse(text);

            // The double with no fraction is written as an integer, 0.1f as 0.1, and é is left
            // unescaped while the quotes and newline are escaped.
            Assert.Equal("{\"z\":\"say \\\"hi\\\"\\n\u00e9\",\"date\":1734567890123,\"big\":9007199254740993,\"f\":0.1,\"d\":0.1,\"list\":[true,null]}", text);
            Assert.Equal(text, back.ToString());
            Assert.Equal(1734567890123L, back["date"].AsLong);
            Assert.Equal(9007199254740993L, back["big"].AsLong);
            Assert.Equal(0.1, back["d"].AsDouble);
            Assert.Equal("say \"hi\"\n\u00e9", (string)back["z"]);
        }

        [Fact]
        public void NumbersAndBoolsStoredAsStringsStillRead()
        {
            JSONNode json = JSON.Parse("{\"n\":\"12\",\"b\":\"true\",\"i\":\"3.5\"}");

            Assert.Equal(12, (int)json["n"]);
            Assert.True(json["b"].AsBool);
            Assert.Equal(3.5f, json["i"].AsFloat);
        }

        [Fact]
        public void ChainedAddsKeepOrderAndStringify()
        {
            JSONObject json = new JSONObject().Adding("a", 1).Accumulate("b", "x");
            json.AddStringified("s", new JSONArray { "banner" });
            // Adding an existing key replaces its value but keeps its first position.
            json.Add("a", 2);

            Assert.Equal("{\"a\":2,\"b\":\"x\",\"s\":\"[\\\"banner\\\"]\"}", json.ToString());
            // AddStringified stores the array as its JSON text, which parses back into the array.
            Assert.Equal("banner", JSON.Parse(json["s"])[0].AsString);
            // A missing key gives the default; a stored false wins over a default of true.
            Assert.True(json.GetBool("none", true));
            Assert.False(new JSONObject { { "v", false } }.GetBool("v", true));
        }
    }
}
