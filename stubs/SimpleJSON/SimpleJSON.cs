// Stands in for SimpleJSON: JSON.Parse and JSONNode read through Newtonsoft.Json's JToken.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        // Text that does not parse gives a missing node, as a missing key does.
        public static JSONNode Parse(string aJSON)
        {
            try
            {
                return new JSONNode(JToken.ReadFrom(new JsonTextReader(new StringReader(aJSON ?? "")) { DateParseHandling = DateParseHandling.None }));
            }
            catch (JsonException)
            {
                return new JSONNode(null);
            }
        }
    }

    public class JSONNode
    {
        readonly JToken token;

        internal JSONNode(JToken token) => this.token = token;

        public JSONNode this[string aKey] => new JSONNode((token as JObject)?[aKey]);

        public JSONNode this[int aIndex] => new JSONNode(token is JArray a && aIndex >= 0 && aIndex < a.Count ? a[aIndex] : null);

        public int Count => token is JContainer c ? c.Count : 0;

        public string Value => token == null ? null : token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);

        public static implicit operator string(JSONNode d) => d?.Value;

        public override string ToString() => token?.ToString(Formatting.None) ?? "";

        // A missing node equals null; a string node equals its text.
        public override bool Equals(object obj) =>
            obj == null ? token == null : obj is string s ? token?.Type == JTokenType.String && (string)token == s : ReferenceEquals(this, obj);

        public override int GetHashCode() => token?.GetHashCode() ?? 0;
    }
}
