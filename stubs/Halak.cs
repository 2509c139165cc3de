// Stand-in for the Halak JSON library's JValue: a small replacement that hands parsing and writing
// to System.Text.Json, with only the members that ModManagement calls.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Halak
{
    public struct JValue
    {
        private readonly JsonNode _node;

        private JValue(JsonNode node)
        {
            _node = node;
        }

        public static readonly JValue Null;

        public static JValue Parse(string json) => new JValue(JsonNode.Parse(json));

        /// <summary>Null for a missing key or a value that is no object.</summary>
        public JValue this[string key] => _node is JsonObject o && o.TryGetPropertyValue(key, out var v) ? new JValue(v) : Null;

        public IEnumerable<JValue> Array() => _node is JsonArray a ? a.Select(x => new JValue(x)) : Enumerable.Empty<JValue>();

        public string ToUnescapedString(string defaultValue) => Get(defaultValue);
        public float ToSingle(float defaultValue) => Get(defaultValue);
        public int ToInt32(int defaultValue) => Get(defaultValue);

        private T Get<T>(T defaultValue) => _node is JsonValue v && v.TryGetValue(out T value) ? value : defaultValue;

        public string Serialize(int indent)
        {
            return _node == null ? "null" : _node.ToJsonString(new JsonSerializerOptions { WriteIndented = indent > 0, IndentSize = System.Math.Max(indent, 1) });
        }

        public static bool operator ==(JValue a, JValue b) => JsonNode.DeepEquals(a._node, b._node);
        public static bool operator !=(JValue a, JValue b) => !(a == b);
        public override bool Equals(object obj) => obj is JValue other && this == other;
        public override int GetHashCode() => _node?.ToJsonString().GetHashCode() ?? 0;
    }
}
