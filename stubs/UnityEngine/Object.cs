// Stand-in for the Unity engine: Object (fake null, Destroy, Instantiate, Find), GameObject, Component, Behaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int _nextId;
        internal string _name = "";
        internal bool _destroyed;
        int _id = ++_nextId;

        public string name
        {
            get { var c = this as Component; return c != null && (object)c._go != null ? c._go._name : _name; }
            set { var c = this as Component; if (c != null && (object)c._go != null) c._go._name = value; else _name = value; }
        }
        public int GetInstanceID() { return _id; }

        internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }
        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            return xn || yn ? xn && yn : ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object exists) { return !IsNull(exists); }
        public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && _destroyed; }
        public override int GetHashCode() { return _id; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        internal Object CloneRaw()
        {
            var o = (Object)MemberwiseClone();
            o._id = ++_nextId; o._destroyed = false;
            return o;
        }

        public static void Destroy(Object obj) { Destroy(obj, 0); }
        public static void Destroy(Object obj, float t) { if (!IsNull(obj)) EngineHost.ScheduleDestroy(obj, t); }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target is Component ? ((Component)target)._go : null);
            if (!IsNull(go)) go._transform.root._go._keep = true;
        }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in EngineHost._objects.ToArray())
            {
                if (go._destroyed || !go.activeInHierarchy || !go.inScene) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go._components) if (!c._destroyed && type.IsInstanceOfType(c)) found.Add(c);
            }
            var typed = (Object[])Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
            found.CopyTo(typed);
            return typed;
        }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

        public static Object Instantiate(Object original) { return EngineHost.Clone(original, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return EngineHost.Clone(original, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)EngineHost.Clone(original, null, null); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true, _keep, _asset;
        string _tag = "Untagged";
        int _layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            _name = name;
            _transform = new Transform { _go = this };
            _components.Add(_transform);
            EngineHost._objects.Add(this);
        }
        public GameObject(string name, params Type[] components) : this(name) { foreach (var t in components) AddComponent(t); }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// This stub accepts any string as a tag and turns null into Untagged. Unity throws when
        /// the tag is not defined in the project's tag list.
        /// </summary>
        public string tag { get { return _tag; } set { _tag = value ?? "Untagged"; } }
        public int layer
        {
            get { return _layer; }
            set { if (value < 0 || value > 31) throw new ArgumentException("A game object can only be in one layer. The layer needs to be in the range [0...31]"); _layer = value; }
        }
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy { get { return !_destroyed && _activeSelf && (_transform._parent == null || _transform._parent._go.activeInHierarchy); } }
        internal bool inScene { get { return !_transform.root._go._asset; } }
        public void SetActive(bool value)
        {
            if (_activeSelf != value) EngineHost.ChangeActive(this, () => _activeSelf = value);
        }

        public Camera camera { get { return GetComponent<Camera>(); } }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform) || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: cannot add " + componentType);
                return null;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            var c = (Component)Activator.CreateInstance(componentType, true);
            c._go = this;
            _components.Add(c);
            var mb = c as MonoBehaviour;
            if (mb != null)
            {
                EngineHost._behaviours.Add(mb);
                if (activeInHierarchy && inScene) EngineHost.Awaken(mb);
            }
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in _components) if (!c._destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (var c in _components) if (!c._destroyed && c.GetType().Name == type) return c;
            return null;
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public T[] GetComponents<T>() { return _components.Where(c => !c._destroyed && c is T).Cast<T>().ToArray(); }
        public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type, false).FirstOrDefault(); }
        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>(false).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var found = new List<Component>();
            Collect(this, type, includeInactive, found);
            return found.ToArray();
        }
        static void Collect(GameObject go, Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go._components) if (!c._destroyed && type.IsInstanceOfType(c)) found.Add(c);
            foreach (var child in go._transform._children.ToArray()) Collect(child._go, type, includeInactive, found);
        }
        public void SendMessage(string methodName) { Send(methodName, null, false, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { Send(methodName, value, true, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { Send(methodName, null, false, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { Send(methodName, value, true, options); }
        void Send(string methodName, object value, bool hasValue, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in _components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb != null && !mb._destroyed && EngineHost.Send(mb, methodName, value, hasValue)) received = true;
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            string[] path = name.Trim('/').Split('/');
            foreach (var go in EngineHost._objects.ToArray())
            {
                if (go._destroyed || go._name != path[path.Length - 1] || !go.activeInHierarchy || !go.inScene) continue;
                var t = go._transform;
                int i = path.Length - 2;
                for (; i >= 0; i--) { t = t._parent; if (t == null || t._go._name != path[i]) break; }
                if (i < 0 && (!name.StartsWith("/") || t._parent == null)) return go;
            }
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // This stub does not check tags against a tag list, so an undefined tag gives an empty
            // array. Unity throws for a tag that is not defined.
            return EngineHost._objects.Where(go => !go._destroyed && go._tag == tag && go.activeInHierarchy && go.inScene).ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject _go;
        public GameObject gameObject { get { return _go; } }
        public Transform transform { get { return (object)_go == null ? null : _go._transform; } }
        public string tag { get { return _go.tag; } set { _go.tag = value; } }
        public Camera camera { get { return _go.camera; } }

        public Component GetComponent(Type type) { return _go.GetComponent(type); }
        public Component GetComponent(string type) { return _go.GetComponent(type); }
        public T GetComponent<T>() { return _go.GetComponent<T>(); }
        public T[] GetComponents<T>() { return _go.GetComponents<T>(); }
        public Component GetComponentInChildren(Type type) { return _go.GetComponentInChildren(type); }
        public T GetComponentInChildren<T>() { return _go.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return _go.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return _go.GetComponentsInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type type) { return _go.GetComponentsInChildren(type); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return _go.GetComponentsInChildren(type, includeInactive); }

        public void SendMessage(string methodName) { _go.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { _go.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { _go.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { _go.SendMessage(methodName, value, options); }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                var mb = this as MonoBehaviour;
                if (mb != null && mb._awoken && !mb._destroyed && _go.activeInHierarchy && _go.inScene)
                    EngineHost.Send(mb, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
