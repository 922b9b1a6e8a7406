/*
 * Exercises the SimpleJSON library through xunit facts: parsing text into nodes, reading string
 * escapes and writing them back, compact round-tripping, how missing keys read, implicit
 * conversions and comparisons, and iterating over and building objects and arrays. Each fact
 * parses or builds its own nodes, so the facts share no state.
 */
using System.Collections.Generic;
using SimpleJSON;
using Xunit;

namespace Tests
{
    public class SimpleJsonTests
    {
        [Fact]
        public void ParsesObjectsArraysAndValues()
        {
            // Spaces around the text are accepted, and -2.5e1 checks exponent parsing, giving -25.
            JSONNode n = JSON.Parse(" {\"a\": [1, -2.5e1, \"x\"], \"b\": {\"c\": true, \"d\": false, \"e\": null}} ");
            Assert.True(n["a"].IsArray);
            Assert.Equal(3, n["a"].Count);
            Assert.Equal(1, n["a"][0].AsInt);
            Assert.Equal(-25.0, n["a"][1].AsDouble);
            Assert.Equal("x", n["a"][2].Value);
            Assert.True(n["b"]["c"].AsBool);
            Assert.False(n["b"]["d"]);
            // A JSON null compares equal to C# null, yet HasKey still reports the key as present.
            Assert.True(n["b"]["e"] == null);
            Assert.True(n["b"].HasKey("e"));
            // Keys come back in the order they were written: c, d, e.
            Assert.Equal(new[] { "c", "d", "e" }, n["b"].Keys);
            // A value missing after the colon throws FormatException.
            Assert.Throws<System.FormatException>(() => JSON.Parse("{\"a\":}"));
        }

        [Fact]
        public void StringEscapesReadAndWriteBack()
        {
            JSONNode n = JSON.Parse("{\"s\":\"q\\\"b\\\\n\\n\\t\\/\\u00e9\\u0001\"}");
            Assert.Equal("q\"b\\n\n\t/\u00e9\u0001", n["s"].Value);
            Assert.Equal("{\"s\":\"q\\\"b\\\\n\\n\\t/\u00e9\\u0001\"}", n.ToString());
        }

        [Fact]
        public void RoundTripsCompactText()
        {
            const string text = "{\"id\":5,\"f\":0.5,\"ok\":true,\"no\":null,\"list\":[{\"name\":\"A\"},[]],\"o\":{}}";
            Assert.Equal(text, JSON.Parse(text).ToString());
        }

        [Fact]
        public void MissingKeyReadsEmptyZeroFalseAndNull()
        {
            JSONNode n = JSON.Parse("{\"a\":1}");
            // Chaining through absent keys and an index does not throw, and the result reads as
            // empty.
            JSONNode missing = n["nope"]["deeper"][3];
            Assert.Equal("", missing.Value);
            Assert.Equal(0, missing.AsInt);
            Assert.False(missing);
            Assert.True(missing == null);
            Assert.True(missing == "");
            Assert.False(n.HasKey("nope"));
            Assert.Equal(0, missing.AsArray.Count);
            // Empty text parses to a node equal to null.
            Assert.True(JSON.Parse("") == null);
        }

        [Fact]
        public void ConversionsAndComparisons()
        {
            JSONNode n = JSON.Parse("{\"num\":\"1\",\"id\":7,\"success\":true,\"flag\":\"true\"}");
            Assert.Equal(1, n["num"].AsInt);
            // The string "1" equals the number 1, and true equals 1.
            Assert.True(n["num"] == "1" && n["num"] == 1 && n["id"] == 7 && n["success"] == 1);
            Assert.True(n["id"] != "8" && n["id"] != null);
            Assert.Equal("7", (string)n["id"]);
            Assert.Equal("7", n["id"].ToString());
            // A string value's ToString keeps its quotes, unlike the numeric id.
            Assert.Equal("\"1\"", n["num"].ToString());
            Assert.Equal("7/100", n["id"] + "/100");
            int id = n["id"];
            Assert.Equal(7, id);
            // The string "true" reads as true in a boolean context.
            Assert.True(n["success"] && n["flag"]);
            string token = n["token"] ?? "";
            Assert.True(string.IsNullOrEmpty(token));
        }

        [Fact]
        public void IteratesPairsAndBuildsObjectsAndArrays()
        {
            var keys = new List<string>();
            foreach (KeyValuePair<string, JSONNode> pair in JSON.Parse("{\"x\":{\"v\":1},\"y\":{\"v\":2}}"))
            {
                // Each pair converts implicitly to its value node.
                JSONNode item = pair;
                keys.Add(pair.Key + item["v"].Value);
            }
            Assert.Equal(new[] { "x1", "y2" }, keys);

            var array = new JSONArray();
            array.Add(2);
            array.Add("s");
            // Casting null to string stores a JSON null, which is written as null.
            var obj = new JSONObject { ["n"] = 1, ["s"] = "a", ["b"] = false, ["z"] = (string)null, ["arr"] = array };
            Assert.Equal("{\"n\":1,\"s\":\"a\",\"b\":false,\"z\":null,\"arr\":[2,\"s\"]}", obj.ToString());
        }
    }
}
