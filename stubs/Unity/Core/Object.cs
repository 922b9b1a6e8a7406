// Stand-in for UnityEngine.Object and ScriptableObject: identity, the destroyed-is-null test, Instantiate as a deep copy, Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private readonly int _id = ++_nextId;
        private string _name = "";
        internal bool Destroyed;

        public virtual string name { get => _name; set => _name = value; }
        public int GetInstanceID() => _id;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.Destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => _id;
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            if (t > 0f) Engine.After(t, () => Destroy(obj));
            else Engine.QueueDestroy(obj);
        }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // A child object moves its whole root into the kept scene here, whereas Unity only
            // accepts root objects and logs a warning for a child.
            if (go != null) go.transform.root.gameObject.Scene = Engine.DontDestroyScene;
        }

        public static T FindAnyObjectByType<T>() where T : Object => FindObjectsByType<T>().FirstOrDefault();
        public static T FindObjectOfType<T>() where T : Object => FindAnyObjectByType<T>();
        /// <summary>
        /// Takes no sort mode, unlike Unity's FindObjectsByType, which requires one.
        /// </summary>
        public static T[] FindObjectsByType<T>() where T : Object =>
            Engine.AllGameObjects().Where(g => g.activeInHierarchy)
                .SelectMany(g => typeof(T) == typeof(GameObject) ? new Object[] { g } : g.Components.Cast<Object>())
                .OfType<T>().ToArray();

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var copy = Instantiate(original, parent, false);
            var t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return copy;
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var asset = (Object)Cloner.NewInstance(original.GetType());
                Cloner.CopyFields(original, asset, new Dictionary<object, object>());
                asset.name = original.name + "(Clone)";
                Engine.CallMessage(asset, "Awake");
                Engine.CallMessage(asset, "OnEnable");
                return (T)asset;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            var clone = Cloner.CloneTree(sourceGo, map, pairs);
            clone.name = sourceGo.name + "(Clone)";
            foreach (var (from, to) in pairs) Cloner.CopyFields(from, to, map);
            clone.Scene = Engine.ActiveScene;
            if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
            Engine.Roots.Add(clone);
            if (parent != null) Engine.Roots.Remove(clone);
            clone.RefreshActivation(true);
            return original is GameObject ? (T)(Object)clone : (T)map[original];
        }
    }

    // Copies a GameObject tree and the serialized state of its components, references into the tree pointing at the copies.
    internal static class Cloner
    {
        public static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, true) { tag = src.tag, layer = src.layer };
            go.SetActiveRaw(src.activeSelf);
            map[src] = go;
            var st = src.transform; var dt = go.transform;
            dt.CopyLocal(st);
            map[st] = dt;
            pairs.Add((st, dt));
            foreach (var c in src.Components)
            {
                if (c is Transform) continue;
                var nc = go.AttachRaw(c.GetType());
                map[c] = nc;
                pairs.Add((c, nc));
            }
            foreach (Transform child in st)
            {
                var cc = CloneTree(child.gameObject, map, pairs);
                cc.transform.SetParentRaw(dt);
            }
            return go;
        }

        public static object NewInstance(Type type) =>
            type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);

        private static readonly Dictionary<Type, FieldInfo[]> FieldCache = new();

        // Unity copies public and [SerializeField] fields of scripts; the engine's own components keep all their state.
        public static FieldInfo[] Fields(Type type)
        {
            if (FieldCache.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            bool engineType = type.Assembly == typeof(Object).Assembly;
            for (var t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) &&
                                t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (engineType || f.IsPublic || f.IsDefined(typeof(SerializeField))) list.Add(f);
                }
            }
            return FieldCache[type] = list.ToArray();
        }

        public static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            if (from is Transform) return;
            if (from is Behaviour b) ((Behaviour)to).EnabledRaw = b.enabled;
            foreach (var f in Fields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        public static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string: return value;
                case Delegate: return null;
                case Events.UnityEventBase e: return Activator.CreateInstance(e.GetType());
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType()!, a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                    return na;
            }
            var type = value.GetType();
            bool serializable = type.IsDefined(typeof(SerializableAttribute), false) && type.Namespace?.StartsWith("System") != true;
            if (type.IsValueType && !(serializable && type.Assembly != typeof(Object).Assembly && !type.IsPrimitive && !type.IsEnum))
                return value;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) nl.Add(CopyValue(item, map));
                return nl;
            }
            if (serializable)
            {
                var copy = NewInstance(type);
                CopyFields(value, copy, map);
                return copy;
            }
            // Any other reference, such as a Dictionary or a class without [Serializable], is
            // shared with the copy in this stub, where Unity does not serialize such fields and
            // the clone keeps its own initial value.
            return value;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Engine.CallMessage(so, "Awake");
            Engine.CallMessage(so, "OnEnable");
            return so;
        }
    }
}
