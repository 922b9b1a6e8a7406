using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
    /// <summary>A JSON object: keys in the order they were first set.</summary>
    public class JSONObject : JSONNode
    {
        private readonly Dictionary<string, JSONNode> _items = new();

        public override JSONNode this[string key]
        {
            get => _items.TryGetValue(key, out JSONNode node) ? node : new JSONNull();
            set => _items[key] = value ?? new JSONNull();
        }

        public override int Count => _items.Count;
        public override IEnumerable<string> Keys => _items.Keys;
        public override bool HasKey(string key) => _items.ContainsKey(key);

        public override IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() => _items.GetEnumerator();

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            bool first = true;
            foreach (KeyValuePair<string, JSONNode> pair in _items)
            {
                if (!first) sb.Append(',');
                first = false;
                JSONString.WriteString(sb, pair.Key);
                sb.Append(':');
                pair.Value.Write(sb);
            }
            sb.Append('}');
        }
    }
}
