// Stand-in for UnityEngine.GameObject, Component, Behaviour and MonoBehaviour: components, activation, lifecycle, coroutines, Invoke, SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new();
        private bool _activeSelf = true;
        internal bool ActiveInHierarchyState;
        internal string Scene;

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public Transform transform { get; }
        public GameObject gameObject => this;
        public SceneManagement.Scene scene => new(Scene);

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, bool raw)
        {
            this.name = name;
            // Every object gets a RectTransform in this stub, whereas Unity gives a plain
            // Transform unless a UI component needs a RectTransform.
            transform = new RectTransform();
            transform.Attach(this);
            Components.Add(transform);
            if (raw || Engine.MakingPrefab) return;
            Scene = Engine.ActiveScene;
            Engine.Roots.Add(this);
            ActiveInHierarchyState = true;
        }

        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => ActiveInHierarchyState && !Destroyed;
        internal void SetActiveRaw(bool value) => _activeSelf = value;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            RefreshActivation(false);
        }

        // Recomputes activeInHierarchy below this object and runs Awake/OnEnable/OnDisable as Unity does.
        internal void RefreshActivation(bool fresh)
        {
            var parent = transform.parent;
            bool now = _activeSelf && (parent == null || parent.gameObject.activeInHierarchy) && !Destroyed;
            if (!fresh && now == ActiveInHierarchyState) return;
            ActiveInHierarchyState = now;
            foreach (var c in Components.ToArray())
            {
                if (c is not Behaviour b) continue;
                if (now) b.Activate();
                else b.Deactivate();
            }
            foreach (Transform child in transform) child.gameObject.RefreshActivation(fresh);
        }

        internal Component AttachRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.Attach(this);
            Components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform)) return transform;
            var c = AttachRaw(type);
            if (activeInHierarchy && c is Behaviour b) b.Activate();
            return c;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault(c => (c as Object)!);
        public Component GetComponent(Type type) => Components.FirstOrDefault(c => type.IsInstanceOfType(c) && c);
        public Component GetComponent(string type) => Components.FirstOrDefault(c => c.GetType().Name == type && c);
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T[] GetComponents<T>() => Components.OfType<T>().Where(c => (c as Object)!).ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        private static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform) Collect(child.gameObject, includeInactive, list);
        }
        public T GetComponentInParent<T>()
        {
            // Inactive objects on the way up are searched too in this stub, whereas Unity's
            // GetComponentInParent skips inactive objects unless includeInactive is passed.
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        /// <summary>
        /// Any string is compared, so an undefined tag just gives false here, while Unity reports
        /// an error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string t) => tag == t;

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (var mb in Components.OfType<MonoBehaviour>().ToArray())
            {
                var m = mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length <= 1);
                if (m == null) continue;
                received = true;
                var result = Engine.Guard(() => m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { value }));
                if (result is IEnumerator routine) mb.StartCoroutine(routine);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public static GameObject Find(string name)
        {
            // A leading '/' names a root object; otherwise the first part may be at any depth.
            bool rooted = name.StartsWith("/");
            var parts = name.Trim('/').Split('/');
            foreach (var go in Engine.AllGameObjects().Where(g => g.activeInHierarchy))
            {
                if (go.name != parts[0] || (rooted && go.transform.parent != null)) continue;
                if (parts.Length == 1) return go;
                var t = go.transform.Find(string.Join("/", parts.Skip(1)));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
    }

    public class Component : Object
    {
        private GameObject _gameObject;
        internal void Attach(GameObject go) => _gameObject = go;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;
        public override string name { get => _gameObject?.name; set { if (_gameObject != null) _gameObject.name = value; } }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public bool CompareTag(string t) => gameObject.CompareTag(t);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            gameObject.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        internal bool EnabledRaw = true;
        internal bool Awoken, Started, Enabled;

        public bool enabled
        {
            get => EnabledRaw;
            set
            {
                if (EnabledRaw == value) return;
                EnabledRaw = value;
                if (gameObject != null && gameObject.activeInHierarchy && Awoken)
                {
                    if (value) { Enabled = true; Engine.CallMessage(this, "OnEnable"); }
                    else { Enabled = false; Engine.CallMessage(this, "OnDisable"); }
                }
            }
        }
        public bool isActiveAndEnabled => gameObject != null && gameObject.activeInHierarchy && EnabledRaw && !Destroyed;

        internal void Activate()
        {
            if (!Awoken) { Awoken = true; Engine.CallMessage(this, "Awake"); }
            if (EnabledRaw && !Enabled && !Destroyed && gameObject.activeInHierarchy) { Enabled = true; Engine.CallMessage(this, "OnEnable"); }
        }

        internal void Deactivate()
        {
            if (Enabled) { Enabled = false; Engine.CallMessage(this, "OnDisable"); }
            Engine.StopCoroutines(this);
        }

        // Per-frame work of the engine's own components (a playing video, an animator's clock).
        protected internal virtual void EngineUpdate() { }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!isActiveAndEnabled && !(gameObject != null && gameObject.activeInHierarchy))
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, routine);
        }
        /// <summary>
        /// A method name that does not exist throws a NullReferenceException in this stub, whereas
        /// Unity logs that the coroutine couldn't be started.
        /// </summary>
        public Coroutine StartCoroutine(string methodName) =>
            StartCoroutine((IEnumerator)GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!.Invoke(this, null));
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(routine);
        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutine(routine);
        public void StopAllCoroutines() => Engine.StopCoroutines(this);

        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Engine.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
        public bool IsInvoking(string methodName) => Engine.IsInvoking(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }
}
