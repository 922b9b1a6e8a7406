// Stand-in for UnityEngine.JsonUtility: public and [SerializeField] fields of [Serializable] types, read with System.Text.Json's JsonDocument.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            WriteObject(sb, obj, prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            using var doc = Parse(json);
            var target = NewInstance(type);
            Fill(target, doc.RootElement);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite.GetType().IsValueType)
                throw new ArgumentException("Cannot overwrite a value type; box it as an object first.");
            using var doc = Parse(json);
            Fill(objectToOverwrite, doc.RootElement);
        }

        private static JsonDocument Parse(string json)
        {
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            if (doc.RootElement.ValueKind != JsonValueKind.Object)
            {
                doc.Dispose();
                throw new ArgumentException("JSON must represent an object type.");
            }
            return doc;
        }

        // Unity runs the parameterless constructor when there is one, so field initializers apply.
        private static object NewInstance(Type type) =>
            type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);

        // ---- which fields ----
        private static readonly Dictionary<Type, List<FieldInfo>> FieldCache = new();

        private static List<FieldInfo> Fields(Type type)
        {
            lock (FieldCache)
            {
                if (FieldCache.TryGetValue(type, out var cached)) return cached;
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object) &&
                                    t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) &&
                                    t != typeof(ScriptableObject); t = t.BaseType)
                    chain.Insert(0, t);
                var list = new List<FieldInfo>();
                foreach (var t in chain)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                        if (Serializable(f.FieldType)) list.Add(f);
                    }
                return FieldCache[type] = list;
            }
        }

        private static Type ListElement(Type t) =>
            t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType()
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        private static bool Serializable(Type t)
        {
            var element = ListElement(t);
            if (element != null) return ListElement(element) == null && Serializable(element);
            if (t.IsArray || t.IsPointer || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsAbstract || t.IsInterface) return false;
            if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return true; // Vector2, Color, Rect...
            return t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace?.StartsWith("System") != true;
        }

        // ---- reading ----
        private static void Fill(object target, JsonElement json)
        {
            foreach (var f in Fields(target.GetType()))
            {
                if (!json.TryGetProperty(f.Name, out var value) || value.ValueKind == JsonValueKind.Null) continue;
                if (typeof(Object).IsAssignableFrom(f.FieldType)) continue; // references to engine objects are not read back
                if (TryRead(value, f.FieldType, f.GetValue(target), out var read)) f.SetValue(target, read);
            }
        }

        private static bool TryRead(JsonElement e, Type t, object existing, out object value)
        {
            value = null;
            if (e.ValueKind == JsonValueKind.Null || typeof(Object).IsAssignableFrom(t)) return false;
            var element = ListElement(t);
            if (element != null)
            {
                if (e.ValueKind != JsonValueKind.Array) return false;
                var items = new List<object>();
                foreach (var item in e.EnumerateArray())
                    items.Add(TryRead(item, element, null, out var v) ? v : DefaultOf(element));
                if (t.IsArray)
                {
                    var array = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                    value = array;
                }
                else
                {
                    var list = (IList)Activator.CreateInstance(t);
                    foreach (var item in items) list.Add(item);
                    value = list;
                }
                return true;
            }
            if (t == typeof(string))
            {
                value = e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
                return true;
            }
            if (t == typeof(bool))
            {
                if (e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False) value = e.GetBoolean();
                else if (TryNumber(e, out var d)) value = d != 0;
                else return false;
                return true;
            }
            if (t == typeof(char))
            {
                if (e.ValueKind == JsonValueKind.String && e.GetString().Length > 0) value = e.GetString()[0];
                else if (TryNumber(e, out var d)) value = (char)(int)d;
                else return false;
                return true;
            }
            if (t.IsEnum || t.IsPrimitive)
            {
                if (!TryNumber(e, out var d)) return false;
                if (t.IsEnum) value = Enum.ToObject(t, (long)d);
                else if (t == typeof(float)) value = (float)d;
                else if (t == typeof(double)) value = d;
                else if (e.ValueKind == JsonValueKind.Number && e.TryGetInt64(out var l)) value = Convert.ChangeType(l, t, CultureInfo.InvariantCulture);
                else value = Convert.ChangeType(Math.Truncate(d), t, CultureInfo.InvariantCulture);
                return true;
            }
            if (e.ValueKind != JsonValueKind.Object || !Serializable(t)) return false;
            var obj = existing ?? NewInstance(t);
            Fill(obj, e);
            value = obj;
            return true;
        }

        private static bool TryNumber(JsonElement e, out double d)
        {
            d = 0;
            if (e.ValueKind == JsonValueKind.Number) return e.TryGetDouble(out d);
            return e.ValueKind == JsonValueKind.String &&
                   double.TryParse(e.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }

        private static object DefaultOf(Type t) =>
            t.IsValueType ? Activator.CreateInstance(t) : t == typeof(string) ? "" : Serializable(t) && ListElement(t) == null && !typeof(Object).IsAssignableFrom(t) ? NewInstance(t) : null;

        // ---- writing ----
        private static void WriteObject(StringBuilder sb, object obj, bool pretty, int depth)
        {
            var fields = Fields(obj.GetType());
            if (fields.Count == 0) { sb.Append("{}"); return; }
            sb.Append('{');
            for (int i = 0; i < fields.Count; i++)
            {
                if (i > 0) sb.Append(',');
                NewLine(sb, pretty, depth + 1);
                WriteString(sb, fields[i].Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, fields[i].GetValue(obj), fields[i].FieldType, pretty, depth + 1);
            }
            NewLine(sb, pretty, depth);
            sb.Append('}');
        }

        private static void WriteValue(StringBuilder sb, object value, Type t, bool pretty, int depth)
        {
            var element = ListElement(t);
            if (element != null)
            {
                var items = (IList)value;
                if (items == null || items.Count == 0) { sb.Append("[]"); return; }
                sb.Append('[');
                for (int i = 0; i < items.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    NewLine(sb, pretty, depth + 1);
                    WriteValue(sb, items[i], element, pretty, depth + 1);
                }
                NewLine(sb, pretty, depth);
                sb.Append(']');
                return;
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                var o = value as Object;
                sb.Append(pretty ? "{\"instanceID\": " : "{\"instanceID\":").Append(o ? o.GetInstanceID() : 0).Append('}');
                return;
            }
            if (t == typeof(string)) { WriteString(sb, (string)value ?? ""); return; }
            if (t == typeof(char)) { WriteString(sb, value.ToString()); return; }
            if (t == typeof(bool)) { sb.Append((bool)value ? "true" : "false"); return; }
            if (t == typeof(float) || t == typeof(double))
            {
                string s = t == typeof(float) ? ((float)value).ToString("R", CultureInfo.InvariantCulture) : ((double)value).ToString("R", CultureInfo.InvariantCulture);
                if (s.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) < 0) s += ".0";
                sb.Append(s);
                return;
            }
            if (t.IsEnum) { sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture)); return; }
            if (t.IsPrimitive) { sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture)); return; }
            // Nested objects recurse with no depth limit here, while Unity's serializer stops at
            // ten levels.
            WriteObject(sb, value ?? NewInstance(t), pretty, depth);
        }

        private static void NewLine(StringBuilder sb, bool pretty, int depth)
        {
            if (pretty) sb.Append('\n').Append(' ', depth * 4);
        }

        private static void WriteString(StringBuilder sb, string s) =>
            sb.Append(JsonSerializer.Serialize(s, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
    }
}
