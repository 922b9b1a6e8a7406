using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    /// <summary>
    /// A parsed JSON value. Reading a key or index that is not there gives a JSONNull, which reads
    /// as "", 0 or false and compares equal to null, so chained lookups never throw.
    /// </summary>
    public abstract class JSONNode
    {
        public virtual JSONNode this[string key] { get => new JSONNull(); set { } }
        public virtual JSONNode this[int index] { get => new JSONNull(); set { } }
        public virtual string Value => "";
        public virtual int Count => 0;
        public virtual IEnumerable<string> Keys => new string[0];
        public virtual bool HasKey(string key) => false;
        public bool IsArray => this is JSONArray;

        public virtual double AsDouble =>
            double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
        public int AsInt => (int)AsDouble;
        public virtual bool AsBool => bool.TryParse(Value, out bool b) ? b : AsDouble != 0;
        public JSONArray AsArray => this as JSONArray ?? new JSONArray();

        public virtual IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            yield break;
        }

        internal abstract void Write(StringBuilder sb);

        /// <summary>Compact JSON text.</summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        public static JSONNode Parse(string text) => JSONParser.Parse(text);

        public static implicit operator JSONNode(string s) => s == null ? new JSONNull() : new JSONString(s);
        public static implicit operator JSONNode(int n) => new JSONNumber(n);
        public static implicit operator JSONNode(double n) => new JSONNumber(n);
        public static implicit operator JSONNode(bool b) => new JSONBool(b);
        public static implicit operator JSONNode(KeyValuePair<string, JSONNode> pair) => pair.Value;
        public static implicit operator string(JSONNode d) => d?.Value;
        public static implicit operator int(JSONNode d) => d?.AsInt ?? 0;
        public static implicit operator double(JSONNode d) => d?.AsDouble ?? 0;
        public static implicit operator bool(JSONNode d) => d?.AsBool ?? false;

        /// <summary>
        /// null matches a JSON null or a missing node; a string compares with Value; a number with
        /// the node's numeric value (true is 1); other nodes by reference.
        /// </summary>
        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (b is null || b is JSONNull) return a is null || a is JSONNull;
            return a is not null && a.Equals(b);
        }

        public static bool operator !=(JSONNode a, object b) => !(a == b);

        public override bool Equals(object obj)
        {
            switch (obj)
            {
                case string s:
                    return this is not JSONObject && this is not JSONArray && Value == s;
                case int or long or float or double:
                    return IsNumber() && AsDouble == System.Convert.ToDouble(obj, CultureInfo.InvariantCulture);
                case bool b:
                    return this is not JSONNull && AsBool == b;
                default:
                    return ReferenceEquals(this, obj);
            }
        }

        public override int GetHashCode() => base.GetHashCode();

        private bool IsNumber() => this is JSONNumber || this is JSONBool ||
            double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
    }
}
