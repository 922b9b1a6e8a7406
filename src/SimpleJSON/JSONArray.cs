using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
    /// <summary>A JSON array; iterating gives each item with its index as the key.</summary>
    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> _items = new();

        public override JSONNode this[int index]
        {
            get => index >= 0 && index < _items.Count ? _items[index] : new JSONNull();
            set
            {
                if (index >= 0 && index < _items.Count) _items[index] = value ?? new JSONNull();
                else Add(value);
            }
        }

        public override int Count => _items.Count;

        public void Add(JSONNode item) => _items.Add(item ?? new JSONNull());

        public override IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            for (int i = 0; i < _items.Count; i++)
                yield return new KeyValuePair<string, JSONNode>(i.ToString(), _items[i]);
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < _items.Count; i++)
            {
                if (i > 0) sb.Append(',');
                _items[i].Write(sb);
            }
            sb.Append(']');
        }
    }
}
