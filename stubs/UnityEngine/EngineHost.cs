// Stand-in for the Unity engine: the host side (frame loop, messages by name, destroy, Instantiate, level loads,
// resources registered by the host, queued input).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> _objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        internal static readonly Dictionary<string, Object> _resources = new Dictionary<string, Object>();
        static readonly List<KeyValuePair<Object, float>> _pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly List<KeyValuePair<string, bool>> _pendingLevels = new List<KeyValuePair<string, bool>>();
        static readonly Dictionary<(Type, string), MethodInfo[]> _messages = new Dictionary<(Type, string), MethodInfo[]>();
        internal static readonly List<System.Threading.Tasks.Task> _downloads = new List<System.Threading.Tasks.Task>();

        /// <summary>Seconds one frame advances Time.time (times Time.timeScale).</summary>
        public static float frameTime = 0.05f;
        /// <summary>Application.persistentDataPath; PlayerPrefs are saved in it.</summary>
        public static string persistentDataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");
        /// <summary>Set by Application.Quit.</summary>
        public static bool quitRequested;
        /// <summary>Names of the levels loaded by Application.LoadLevel/LoadLevelAdditive, in order.</summary>
        public static readonly List<string> loadedLevels = new List<string>();
        /// <summary>The build's scene list: Application.LoadLevel(int) loads levelNames[i]; a level loaded by a name
        /// not in it is added at the end.</summary>
        public static readonly List<string> levelNames = new List<string>();
        /// <summary>Called with a level's name once it is loaded, after the objects not kept are gone: the host builds
        /// that scene's objects there (before OnLevelWasLoaded is sent).</summary>
        public static Action<string> onLevelLoaded;
        /// <summary>Application.internetReachability.</summary>
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>Debug.isDebugBuild (a development build); false as in a release build.</summary>
        public static bool debugBuild;
        /// <summary>Exceptions thrown by messages and coroutines (logged and swallowed, as the engine does).</summary>
        public static readonly List<Exception> exceptions = new List<Exception>();

        /// <summary>Destroys every object (kept ones and registered resources too), and clears resources, queued input,
        /// the PlayerPrefs cache (not the file), levels, the clock and the flags above. Tests call it first.</summary>
        public static void Reset()
        {
            // Objects made by OnDestroy handlers while the world is torn down go too.
            while (_objects.Any(go => !go._destroyed && go._transform._parent == null))
                foreach (var go in _objects.ToArray()) if (!go._destroyed && go._transform._parent == null) DestroyNow(go);
            _objects.Clear(); _behaviours.Clear(); _coroutines.Clear(); _resources.Clear();
            _pendingDestroy.Clear(); _pendingLevels.Clear(); _touching.Clear(); loadedLevels.Clear(); levelNames.Clear(); exceptions.Clear();
            Resources._cache.Clear();
            lock (_downloads) _downloads.Clear();
            Input.Clear(); GUI._queued.Clear(); PlayerPrefs._prefs = null;
            Application._loadedLevelName = ""; Application._loadedLevel = 0;
            Time._time = Time._deltaTime = Time._realtime = Time._levelLoadTime = 0; Time._frameCount = 0; Time._timeScale = 1;
            frameTime = 0.05f; quitRequested = false; Random.seed = 1; debugBuild = false; onLevelLoaded = null;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Social.Active = new SocialPlatforms.Local();
            // The outside services' stand-ins (stubs/Unibill, Parse, Ads, ...) start afresh with the world.
            Unibiller.HostReset(); Parse.ParseClient.HostReset(); GooglePlayGames.PlayGamesPlatform.HostReset(); TapjoyPlugin.HostReset(); AdColony.HostReset();
            Chartboost.CBBinding.HostReset(); GA.HostReset(); SoundManager.HostReset(); LocalNotificationsManager.HostReset(); DebugConsole.HostReset();
        }

        /// <summary>Resources.Load(path) returns obj. A GameObject (or a component's) leaves the scene and acts as a prefab:
        /// no messages, not found by Find; Instantiate clones it. Build it inactive to keep its Awake for the clones.</summary>
        public static void RegisterResource(string path, Object obj)
        {
            _resources[path] = obj;
            var go = obj as GameObject ?? (obj is Component ? ((Component)obj)._go : null);
            if (go != null) go._asset = true;
        }
        /// <summary>The next GUI.Button with this label returns true, once.</summary>
        public static void QueueButton(string label) { GUI._queued.Add(label); }
        /// <summary>Input.GetAxis(name) from now on; a button of that name is pressed while it is not 0.</summary>
        public static void SetAxis(string name, float v) { Input._axes[name] = v; }

        public static void RunFrames(int n) { for (int i = 0; i < n; i++) RunFrame(); }
        /// <summary>Runs frames until done() holds (checked before each), at most maxFrames; returns done().</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                RunFrame();
            }
            return done();
        }

        /// <summary>One frame: downloads started before it finish, Start of new behaviours, OnCollisionEnter, Update, coroutines,
        /// LateUpdate, OnGUI, then destroys and level loads.</summary>
        public static void RunFrame()
        {
            // No FixedUpdate is ever sent and no physics step runs, unlike Unity's fixed-timestep
            // loop; each call is one frame that advances the clocks by a fixed step.
            Time._frameCount++;
            Time._deltaTime = frameTime * Time._timeScale;
            Time._time += Time._deltaTime;
            Time._realtime += frameTime;
            // Downloads started before this frame are done by its start (a frame here takes no time of its own).
            lock (_downloads) { System.Threading.Tasks.Task.WaitAll(_downloads.ToArray(), TimeSpan.FromSeconds(30)); _downloads.Clear(); }
            foreach (var mb in _behaviours.ToArray())
                if (Runs(mb) && !mb._started) { mb._started = true; Send(mb, "Start"); }
            Collide();
            Each("Update");
            foreach (var c in _coroutines.ToArray())
                if (!c._done && c._frame < Time._frameCount && Ready(c)) Advance(c);
            _coroutines.RemoveAll(c => c._done);
            Each("LateUpdate");
            // OnGUI is sent once per frame here, where Unity calls it at least twice, for the
            // layout and the repaint event, and again for each input event.
            Each("OnGUI");
            EndOfFrame();
            Input.EndFrame();
        }
        static bool Runs(MonoBehaviour mb) { return !mb._destroyed && mb._enabled && mb._awoken && mb._go.activeInHierarchy && mb._go.inScene; }
        static void Each(string message)
        {
            foreach (var mb in _behaviours.ToArray()) if (mb._started && Runs(mb)) Send(mb, message);
        }

        // Pairs of colliders that touch and have an OnCollisionEnter receiver on either side; new pairs get the message.
        static HashSet<KeyValuePair<Collider, Collider>> _touching = new HashSet<KeyValuePair<Collider, Collider>>();
        static void Collide()
        {
            // Only non-trigger colliders count and only OnCollisionEnter is sent: no Rigidbody is
            // needed, and OnCollisionStay, OnCollisionExit and trigger messages are never sent,
            // where Unity sends collision messages only when one side has a Rigidbody.
            var all = Object.FindObjectsOfType(typeof(Collider)).Cast<Collider>().Where(c => c.enabled && !c.isTrigger).ToArray();
            var receivers = new HashSet<Collider>(all.Where(c => c._go._components.Any(m => m is MonoBehaviour && FindMessage(m.GetType(), "OnCollisionEnter", 1) != null)));
            var now = new HashSet<KeyValuePair<Collider, Collider>>();
            for (int i = 0; i < all.Length && receivers.Count > 0; i++)
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider a = all[i], b = all[j];
                    if (!receivers.Contains(a) && !receivers.Contains(b) || a._go._transform.root == b._go._transform.root || !Collider.Touch(a, b)) continue;
                    var pair = new KeyValuePair<Collider, Collider>(a, b);
                    now.Add(pair);
                    if (_touching.Contains(pair)) continue;
                    a._go.SendMessage("OnCollisionEnter", new Collision { collider = b }, SendMessageOptions.DontRequireReceiver);
                    b._go.SendMessage("OnCollisionEnter", new Collision { collider = a }, SendMessageOptions.DontRequireReceiver);
                }
            _touching = now;
        }
        static void EndOfFrame()
        {
            for (int i = 0; i < _pendingDestroy.Count; i++)
            {
                var p = _pendingDestroy[i];
                if (p.Value > Time._time) continue;
                _pendingDestroy.RemoveAt(i--);
                if (!p.Key._destroyed) DestroyNow(p.Key);
            }
            var levels = _pendingLevels.ToArray();
            _pendingLevels.Clear();
            foreach (var level in levels)
            {
                if (!level.Value)
                {
                    foreach (var go in _objects.ToArray())
                        if (!go._destroyed && go._transform._parent == null && !go._keep && !go._asset) DestroyNow(go);
                    if (!levelNames.Contains(level.Key)) levelNames.Add(level.Key);
                    Application._loadedLevelName = level.Key;
                    Application._loadedLevel = levelNames.IndexOf(level.Key);
                    Time._levelLoadTime = Time._time;
                }
                loadedLevels.Add(level.Key);
                if (onLevelLoaded != null) onLevelLoaded(level.Key);
                if (!level.Value)
                    foreach (var mb in _behaviours.ToArray())
                        if (!mb._destroyed && mb._awoken && mb._go.activeInHierarchy && mb._go.inScene)
                            Send(mb, "OnLevelWasLoaded", Application._loadedLevel, true);
            }
        }
        internal static void LoadLevel(string name, bool additive) { _pendingLevels.Add(new KeyValuePair<string, bool>(name, additive)); }

        // ---- messages ----

        internal static void Awaken(MonoBehaviour mb)
        {
            if (mb._awoken) return;
            mb._awoken = true;
            Send(mb, "Awake");
            if (mb._enabled && !mb._destroyed) Send(mb, "OnEnable");
        }

        internal static MethodInfo FindMessage(Type type, string name, int argc)
        {
            var key = (type, name);
            MethodInfo[] found;
            if (!_messages.TryGetValue(key, out found))
            {
                var list = new List<MethodInfo>();
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1
                            && !list.Any(o => o.GetParameters().Length == m.GetParameters().Length))
                            list.Add(m);
                _messages[key] = found = list.ToArray();
            }
            return found.FirstOrDefault(m => m.GetParameters().Length == argc) ?? (argc == 1 ? found.FirstOrDefault(m => m.GetParameters().Length == 0) : null);
        }

        internal static bool Send(MonoBehaviour mb, string message) { return Send(mb, message, null, false); }
        internal static bool Send(MonoBehaviour mb, string message, object arg, bool hasArg)
        {
            var m = FindMessage(mb.GetType(), message, hasArg ? 1 : 0);
            if (m == null) return false;
            try
            {
                object r = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg });
                var routine = r as IEnumerator;
                // Any message that returns an IEnumerator is started as a coroutine, Update
                // included, where Unity refuses a coroutine for Update.
                if (routine != null && !mb._destroyed && mb._go.activeInHierarchy) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); }
            catch (ArgumentException e) { Report(e); }
            return true;
        }
        static void Report(Exception e) { exceptions.Add(e); Debug.LogException(e); }

        // ---- coroutines ----

        internal static void Advance(Coroutine c)
        {
            c._frame = Time._frameCount;
            try
            {
                if (!c._routine.MoveNext()) { c._done = true; return; }
            }
            catch (Exception e) { c._done = true; Report(e); return; }
            object y = c._routine.Current;
            c._wait = y;
            var w = y as WaitForSeconds;
            if (w != null) c._resumeAt = Time._time + w._seconds;
            var nested = y as IEnumerator;
            if (nested != null) c._wait = c._owner.StartCoroutine(nested);
        }
        static bool Ready(Coroutine c)
        {
            if (c._wait is WaitForSeconds) return Time._time >= c._resumeAt;
            var www = c._wait as WWW;
            if (www != null) return www.isDone;
            var inner = c._wait as Coroutine;
            if (inner != null) return inner._done;
            return true;
        }
        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in _coroutines) if (c._owner == (object)owner && which(c)) c._done = true;
        }

        // ---- activation and destruction ----

        // Runs change (which sets activeSelf or the parent) and sends Awake/OnEnable/OnDisable to what it switched.
        internal static void ChangeActive(GameObject root, Action change)
        {
            var before = new List<KeyValuePair<GameObject, bool>>();
            Walk(root, go => before.Add(new KeyValuePair<GameObject, bool>(go, go.activeInHierarchy && go.inScene)));
            change();
            foreach (var p in before)
            {
                var go = p.Key;
                bool now = go.activeInHierarchy && go.inScene;
                if (now == p.Value || go._destroyed) continue;
                foreach (var c in go._components.ToArray())
                {
                    var mb = c as MonoBehaviour;
                    if (mb == null || mb._destroyed) continue;
                    if (now)
                    {
                        if (!mb._awoken) Awaken(mb);
                        else if (mb._enabled) Send(mb, "OnEnable");
                    }
                    else
                    {
                        if (mb._awoken && mb._enabled) Send(mb, "OnDisable");
                        StopCoroutines(mb, x => true);
                    }
                }
            }
        }
        static void Walk(GameObject go, Action<GameObject> f)
        {
            f(go);
            foreach (var c in go._transform._children.ToArray()) Walk(c._go, f);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            _pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time._time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            var go = obj as GameObject;
            var comp = obj as Component;
            if (go != null)
            {
                var all = new List<GameObject>();
                Walk(go, all.Add);
                var live = all.Where(g => g.activeInHierarchy && g.inScene).ToList();
                foreach (var g in live)
                    foreach (var mb in g._components.OfType<MonoBehaviour>().ToArray())
                        if (!mb._destroyed && mb._awoken && mb._enabled) Send(mb, "OnDisable");
                foreach (var g in all)
                    foreach (var mb in g._components.OfType<MonoBehaviour>().ToArray())
                        if (!mb._destroyed && mb._awoken) Send(mb, "OnDestroy");
                if (go._transform._parent != null) go._transform._parent._children.Remove(go._transform);
                foreach (var g in all)
                {
                    foreach (var c in g._components) Forget(c);
                    g._destroyed = true;
                    _objects.Remove(g);
                }
            }
            else if (comp != null)
            {
                if (comp is Transform) { Debug.LogError("Can't destroy Transform component of '" + comp.name + "'."); return; }
                var mb = comp as MonoBehaviour;
                if (mb != null && mb._awoken && !comp._go._destroyed && comp._go.activeInHierarchy && comp._go.inScene)
                {
                    if (mb._enabled) Send(mb, "OnDisable");
                    Send(mb, "OnDestroy");
                }
                Forget(comp);
                comp._go._components.Remove(comp);
            }
            else obj._destroyed = true;
        }
        static void Forget(Component c)
        {
            c._destroyed = true;
            var mb = c as MonoBehaviour;
            if (mb != null) { _behaviours.Remove(mb); StopCoroutines(mb, x => true); }
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original is Component ? ((Component)original)._go : null);
            if (srcGo == null)
            {
                var copy = original.CloneRaw();
                copy._name = original._name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = CloneTree(srcGo, null, map);
            root._name = srcGo._name + "(Clone)";
            root._transform.localPosition = position ?? srcGo._transform.position;
            root._transform.localRotation = rotation ?? srcGo._transform.rotation;
            foreach (var c in map.Values.OfType<Component>()) Remap(c, map);
            Walk(root, go =>
            {
                if (go.activeInHierarchy)
                    foreach (var mb in go._components.OfType<MonoBehaviour>().ToArray()) if (!mb._destroyed) Awaken(mb);
            });
            return map[original];
        }
        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src._name) { tag = src.tag, layer = src.layer };
            dst._activeSelf = src._activeSelf;
            map[src] = dst; map[src._transform] = dst._transform;
            var t = dst._transform;
            t.localPosition = src._transform.localPosition; t.localRotation = src._transform.localRotation; t.localScale = src._transform.localScale;
            if (parent != null) { t._parent = parent; parent._children.Add(t); }
            foreach (var c in src._components)
            {
                if (c is Transform || c._destroyed) continue;
                var copy = (Component)c.CloneRaw();
                copy._go = dst;
                var mb = copy as MonoBehaviour;
                if (mb != null) { mb._awoken = false; mb._started = false; _behaviours.Add(mb); }
                dst._components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src._transform._children.ToArray()) CloneTree(child._go, t, map);
            return dst;
        }
        // Field values that point inside the cloned hierarchy point to the clones; arrays and lists are copied;
        // delegates (events) and other collections, which the engine never copies, keep what a new instance starts with.
        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            if (c is Transform) return;
            object fresh = null;
            for (var t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(c);
                    bool list = v != null && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>);
                    if (v is Object)
                    {
                        Object to;
                        if (map.TryGetValue((Object)v, out to)) f.SetValue(c, to);
                    }
                    else if (typeof(Delegate).IsAssignableFrom(f.FieldType) || v is IEnumerable && !(v is string) && !(v is Array) && !list)
                    {
                        if (fresh == null) fresh = Activator.CreateInstance(c.GetType(), true);
                        f.SetValue(c, f.GetValue(fresh));
                    }
                    else if (v is Array)
                    {
                        var a = (Array)((Array)v).Clone();
                        if (a.Rank == 1 && !a.GetType().GetElementType().IsValueType)
                            for (int i = 0; i < a.Length; i++) a.SetValue(MapItem(a.GetValue(i), map), i);
                        f.SetValue(c, a);
                    }
                    else if (list)
                    {
                        var l = (IList)Activator.CreateInstance(v.GetType());
                        foreach (var item in (IList)v) l.Add(MapItem(item, map));
                        f.SetValue(c, l);
                    }
                }
            }
        }
        static object MapItem(object item, Dictionary<Object, Object> map)
        {
            Object to;
            return item is Object && map.TryGetValue((Object)item, out to) ? to : item;
        }
    }
}
