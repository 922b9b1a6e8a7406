using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    /// <summary>A JSON string.</summary>
    public class JSONString : JSONNode
    {
        private readonly string _value;

        public JSONString(string value) => _value = value;

        public override string Value => _value;

        internal override void Write(StringBuilder sb) => WriteString(sb, _value);

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }

    /// <summary>A JSON number, kept as a double.</summary>
    public class JSONNumber : JSONNode
    {
        private readonly double _value;

        public JSONNumber(double value) => _value = value;

        public override string Value => _value.ToString("R", CultureInfo.InvariantCulture);
        public override double AsDouble => _value;

        internal override void Write(StringBuilder sb) => sb.Append(Value);
    }

    /// <summary>true or false.</summary>
    public class JSONBool : JSONNode
    {
        private readonly bool _value;

        public JSONBool(bool value) => _value = value;

        public override string Value => _value ? "true" : "false";
        public override double AsDouble => _value ? 1 : 0;
        public override bool AsBool => _value;

        internal override void Write(StringBuilder sb) => sb.Append(Value);
    }

    /// <summary>
    /// A JSON null, also what a missing key or index reads as: "", 0, false, equal to null.
    /// Assigning into it is ignored.
    /// </summary>
    public class JSONNull : JSONNode
    {
        internal override void Write(StringBuilder sb) => sb.Append("null");
    }
}
