// Stands in for the Unity engine's player loop: scenes, prefabs, life cycle (Awake, Start, Update), coroutines,
// Instantiate, Destroy and the end of the frame. The host drives it through Engine.Frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.AI;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, Func<GameObject>> _prefabs = new Dictionary<string, Func<GameObject>>();
        internal static readonly Dictionary<string, Object> _resources = new Dictionary<string, Object>();

        // Root transforms: the loaded scene, DontDestroyOnLoad, assets (prefabs and placeholders).
        static readonly List<Transform> _sceneRoots = new List<Transform>();
        static readonly List<Transform> _keptRoots = new List<Transform>();
        static readonly List<Transform> _assetRoots = new List<Transform>();

        static readonly List<MonoBehaviour> _startQueue = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> _updates = new List<MonoBehaviour>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<Object> _destroyQueue = new List<Object>();
        internal static readonly List<Collider> _colliders = new List<Collider>();
        internal static readonly List<NavMeshAgent> _agents = new List<NavMeshAgent>();
        internal static readonly List<Camera> _cameras = new List<Camera>();
        internal static readonly List<Animator> _hitQueue = new List<Animator>();

        static int _suspendAwake;      // > 0 while a scene or an Instantiate copy is put together
        static int _assetBuild;        // > 0 while a prefab is built
        internal static int _frame;
        static string _pendingScene;
        static AsyncOperation _pendingOp;

        public static bool QuitRequested { get; internal set; }

        public static void RegisterScene(string name, Action build) { _scenes[name] = build; }

        public static void RegisterPrefab(string path, Func<GameObject> build) { _prefabs[path] = build; }

        // Root GameObjects of the loaded scene, then the DontDestroyOnLoad ones, in hierarchy order.
        public static List<GameObject> Roots()
        {
            var list = new List<GameObject>(_sceneRoots.Count + _keptRoots.Count);
            for (int i = 0; i < _sceneRoots.Count; i++) list.Add(_sceneRoots[i]._gameObject);
            for (int i = 0; i < _keptRoots.Count; i++) list.Add(_keptRoots[i]._gameObject);
            return list;
        }

        // One frame of dt real seconds.
        public static void Frame(float dt)
        {
            _frame++;
            Time.Advance(dt);
            Input.BeginFrame();

            DeliverHits();
            RunStarts();
            RunUpdates();
            for (int i = 0; i < _agents.Count; i++)
            {
                NavMeshAgent a = _agents[i];
                if (a._destroyed) { _agents.RemoveAt(i--); continue; }
                a.Move(Time.deltaTime);
            }
            RunCoroutines(false);

            // End of the frame.
            RunCoroutines(true);
            FlushDestroys();
            if (_pendingScene != null)
            {
                string name = _pendingScene;
                AsyncOperation op = _pendingOp;
                _pendingScene = null;
                _pendingOp = null;
                LoadSceneNow(name);
                if (op != null) op._done = true;
            }
            Input.EndFrame();
        }

        // Destroys every object at once and forgets scenes, prefabs and loaded resources.
        public static void Reset()
        {
            foreach (var list in new[] { _sceneRoots, _keptRoots, _assetRoots })
            {
                foreach (Transform t in list.ToArray()) DestroyNow(t._gameObject);
                list.Clear();
            }
            _scenes.Clear();
            _prefabs.Clear();
            _resources.Clear();
            _startQueue.Clear();
            _updates.Clear();
            _coroutines.Clear();
            _destroyQueue.Clear();
            _colliders.Clear();
            _agents.Clear();
            _cameras.Clear();
            _hitQueue.Clear();
            _suspendAwake = 0;
            _assetBuild = 0;
            _frame = 0;
            _pendingScene = null;
            _pendingOp = null;
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            Screen.Reset();
        }

        //------------------------------------------------------------------------------------------
        // Objects and hierarchy

        internal static void Register(GameObject g) { g._asset = _assetBuild > 0; }

        // Index by reference, from the end (Object.Equals counts destroyed objects as equal).
        static int IndexOf<T>(List<T> list, T item) where T : class
        {
            for (int i = list.Count - 1; i >= 0; i--)
                if (ReferenceEquals(list[i], item)) return i;
            return -1;
        }

        internal static List<Transform> RootList(GameObject g)
        {
            if (g._asset) return _assetRoots;
            return g._dontDestroy ? _keptRoots : _sceneRoots;
        }

        internal static void AddRoot(Transform t) { RootList(t._gameObject).Add(t); }

        static void Unlink(Transform t)
        {
            List<Transform> list = t._parent is object ? t._parent._children : RootList(t._gameObject);
            int i = IndexOf(list, t);
            if (i >= 0) list.RemoveAt(i);
            t._parent = null;
        }

        internal static void Reparent(Transform t, Transform parent)
        {
            if (ReferenceEquals(t._parent, parent) && parent is object) return;
            Unlink(t);
            GameObject g = t._gameObject;
            if (parent is null)
            {
                g._dontDestroy = false;
                AddRoot(t);
            }
            else
            {
                g._dontDestroy = false;
                t._parent = parent;
                parent._children.Add(t);
            }
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject g = target as GameObject;
            if (g == null && target is Component c) g = c._gameObject;
            if (g == null || g._asset) return;
            Transform root = g._transform;
            while (root._parent is object) root = root._parent;
            if (root._gameObject._dontDestroy) return;
            Unlink(root);
            root._gameObject._dontDestroy = true;
            _keptRoots.Add(root);
        }

        // Replaces a GameObject's plain Transform by a RectTransform, as Unity does for UI objects.
        internal static RectTransform MakeRect(GameObject g)
        {
            if (g._transform is RectTransform r) return r;
            Transform old = g._transform;
            r = new RectTransform();
            r._gameObject = g;
            r._localPosition = old._localPosition;
            r._localRotation = old._localRotation;
            r._localScale = old._localScale;
            r._parent = old._parent;
            List<Transform> list = old._parent is object ? old._parent._children : RootList(g);
            list[IndexOf(list, (Transform)old)] = r;
            foreach (Transform c in old._children) { c._parent = r; r._children.Add(c); }
            old._children.Clear();
            g._components[IndexOf(g._components, (Component)old)] = r;
            g._transform = r;
            return r;
        }

        internal static Object FindObjectOfType(Type type)
        {
            foreach (var list in new[] { _sceneRoots, _keptRoots })
                for (int i = 0; i < list.Count; i++)
                {
                    Object o = FindIn(list[i]._gameObject, type);
                    if (o != null) return o;
                }
            return null;
        }

        static Object FindIn(GameObject g, Type type)
        {
            if (!g._activeSelf) return null;
            Component c = g.GetComponent(type);
            if (c != null) return c;
            var children = g._transform._children;
            for (int i = 0; i < children.Count; i++)
            {
                Object o = FindIn(children[i]._gameObject, type);
                if (o != null) return o;
            }
            return null;
        }

        //------------------------------------------------------------------------------------------
        // Life cycle

        internal static void SetActive(GameObject g, bool value)
        {
            if (g._activeSelf == value) return;
            bool wasActive = g.activeInHierarchy;
            g._activeSelf = value;
            if (value)
            {
                if (_suspendAwake == 0 && g.activeInHierarchy) Wake(g);
            }
            else if (wasActive)
            {
                StopCoroutinesIn(g);
            }
        }

        internal static void OnComponentAdded(Component c)
        {
            GameObject g = c._gameObject;
            if (g._asset) return;
            Register(c);
            if (c is MonoBehaviour mb && _suspendAwake == 0 && g.activeInHierarchy) Awake(mb);
        }

        // Engine-side lists for a new live component.
        static void Register(Component c)
        {
            if (c is Collider col) _colliders.Add(col);
            else if (c is NavMeshAgent a) _agents.Add(a);
            else if (c is Camera cam) _cameras.Add(cam);
        }

        // Awake for every component of an active object tree that never woke, in hierarchy order.
        static void Wake(GameObject g)
        {
            if (g._asset || g._destroyed) return;
            var comps = g._components;
            for (int i = 0; i < comps.Count; i++)
            {
                if (!g.activeInHierarchy) return;
                if (comps[i] is MonoBehaviour mb && !mb._awoken && !mb._destroyed) Awake(mb);
            }
            var children = g._transform._children;
            for (int i = 0; i < children.Count; i++)
            {
                if (!g.activeInHierarchy) return;
                GameObject child = children[i]._gameObject;
                if (child._activeSelf) Wake(child);
            }
        }

        static void Awake(MonoBehaviour mb)
        {
            mb._awoken = true;
            ScriptInfo info = Info(mb.GetType());
            mb._info = info;
            if (info.Start != null || info.Update != null) _startQueue.Add(mb);
            if (info.Update != null)
            {
                mb._update = (Action)Delegate.CreateDelegate(typeof(Action), mb, info.Update);
                _updates.Add(mb);
            }
            if (info.Awake != null) Call(mb, info.Awake);
        }

        static void Call(MonoBehaviour mb, MethodInfo m)
        {
            try { ((Action)Delegate.CreateDelegate(typeof(Action), mb, m))(); }
            catch (Exception e) { LogException(e); }
        }

        internal static void LogException(Exception e)
        {
            Debug.LogError(e.ToString());
        }

        static void RunStarts()
        {
            // Behaviours started here may create others; those start in the same pass.
            int w = 0;
            for (int i = 0; i < _startQueue.Count; i++)
            {
                MonoBehaviour mb = _startQueue[i];
                if (mb._destroyed || mb._started) continue;
                if (!mb.isActiveAndEnabled) { _startQueue[w++] = mb; continue; }
                mb._started = true;
                // A Start that returns IEnumerator is not run as a coroutine here, unlike Unity,
                // which starts it as one. Binding it to an Action fails, and the exception is only
                // logged.
                if (mb._info.Start != null) Call(mb, mb._info.Start);
            }
            _startQueue.RemoveRange(w, _startQueue.Count - w);
        }

        static void RunUpdates()
        {
            int n = _updates.Count, w = 0;
            for (int i = 0; i < n; i++)
            {
                MonoBehaviour mb = _updates[i];
                if (mb._destroyed) continue;
                _updates[w++] = mb;
                if (!mb._started || !mb.isActiveAndEnabled) continue;
                try { mb._update(); }
                catch (Exception e) { LogException(e); }
            }
            for (int i = n; i < _updates.Count; i++) _updates[w++] = _updates[i];
            _updates.RemoveRange(w, _updates.Count - w);
        }

        // Animation hit events armed during the previous frame.
        static void DeliverHits()
        {
            // Unity calls the function an animation event names, at its time in the clip. This
            // stub instead calls the public parameterless Hit on every script of the animator's
            // object. It does so on the first frame after the frame stored in _hitFrame. The hit
            // is dropped if the animator is then destroyed, inactive or disabled, or its Shoot_b
            // parameter is false.
            if (_hitQueue.Count == 0) return;
            Animator[] due = _hitQueue.ToArray();
            _hitQueue.Clear();
            foreach (Animator a in due)
            {
                if (a._hitFrame >= _frame) { _hitQueue.Add(a); continue; }
                a._hitFrame = -1;
                if (a._destroyed || !a.isActiveAndEnabled || !a.GetBool("Shoot_b")) continue;
                var comps = a._gameObject._components.ToArray();
                foreach (Component c in comps)
                {
                    MethodInfo hit = c is MonoBehaviour ? Info(c.GetType()).Hit : null;
                    if (hit == null) continue;
                    try { hit.Invoke(c, null); }
                    catch (TargetInvocationException e) { LogException(e.InnerException); }
                }
            }
        }

        //------------------------------------------------------------------------------------------
        // Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            // Unity refuses to start a coroutine on an inactive GameObject and logs an error. This
            // stub starts it anyway, runs it to its first yield at once, and keeps stepping it on
            // later frames.
            var co = new Coroutine { _owner = owner, _routine = routine };
            if (owner._coroutines == null) owner._coroutines = new List<Coroutine>();
            owner._coroutines.Add(co);
            Step(co);
            if (!co._done) _coroutines.Add(co);
            return co;
        }

        // What a coroutine waits for.
        internal const int WaitFrame = 0, WaitSeconds = 1, WaitRealtime = 2, WaitEndOfFrame = 3;

        static void Step(Coroutine co)
        {
            bool more;
            try { more = co._routine.MoveNext(); }
            catch (Exception e) { LogException(e); more = false; }
            if (!more) { Finish(co); return; }
            co._frame = _frame;
            object y = co._routine.Current;
            if (y is WaitForSeconds ws) { co._wait = WaitSeconds; co._until = Time._time + ws._seconds; }
            else if (y is WaitForSecondsRealtime wr) { co._wait = WaitRealtime; co._until = Time._realtime + wr._seconds; }
            else if (y is WaitForEndOfFrame) co._wait = WaitEndOfFrame;
            else co._wait = WaitFrame;
        }

        static void Finish(Coroutine co)
        {
            co._done = true;
            co._owner._coroutines?.Remove(co);
        }

        static void RunCoroutines(bool endOfFrame)
        {
            int n = _coroutines.Count;
            for (int i = 0; i < n; i++)
            {
                Coroutine co = _coroutines[i];
                if (co._done) continue;
                bool due;
                if (endOfFrame) due = co._wait == WaitEndOfFrame;
                else switch (co._wait)
                {
                    case WaitFrame: due = co._frame < _frame; break;
                    case WaitSeconds: due = co._frame < _frame && Time._time >= co._until - 1e-5; break;
                    case WaitRealtime: due = co._frame < _frame && Time._realtime >= co._until - 1e-5; break;
                    default: due = false; break;
                }
                if (due) Step(co);
            }
            _coroutines.RemoveAll(c => c._done);
        }

        static void StopCoroutines(MonoBehaviour mb)
        {
            if (mb._coroutines == null || mb._coroutines.Count == 0) return;
            foreach (Coroutine co in mb._coroutines) co._done = true;
            mb._coroutines.Clear();
        }

        static void StopCoroutinesIn(GameObject g)
        {
            var comps = g._components;
            for (int i = 0; i < comps.Count; i++)
                if (comps[i] is MonoBehaviour mb) StopCoroutines(mb);
            var children = g._transform._children;
            for (int i = 0; i < children.Count; i++) StopCoroutinesIn(children[i]._gameObject);
        }

        //------------------------------------------------------------------------------------------
        // Destroy

        internal static void QueueDestroy(Object obj)
        {
            if (obj == null) return;
            _destroyQueue.Add(obj);
        }

        static void FlushDestroys()
        {
            while (_destroyQueue.Count > 0)
            {
                Object[] queue = _destroyQueue.ToArray();
                _destroyQueue.Clear();
                foreach (Object o in queue)
                {
                    if (o._destroyed) continue;
                    if (o is GameObject g) DestroyNow(g);
                    else if (o is Component c)
                    {
                        c._gameObject._components.RemoveAt(IndexOf(c._gameObject._components, c));
                        c._destroyed = true;
                        if (c is MonoBehaviour mb) StopCoroutines(mb);
                    }
                    else o._destroyed = true;
                }
            }
        }

        static void DestroyNow(GameObject g)
        {
            if (g._destroyed) return;
            Unlink(g._transform);
            MarkDestroyed(g);
        }

        static void MarkDestroyed(GameObject g)
        {
            g._destroyed = true;
            var comps = g._components;
            for (int i = 0; i < comps.Count; i++)
            {
                comps[i]._destroyed = true;
                if (comps[i] is MonoBehaviour mb) StopCoroutines(mb);
            }
            var children = g._transform._children;
            for (int i = 0; i < children.Count; i++) MarkDestroyed(children[i]._gameObject);
        }

        //------------------------------------------------------------------------------------------
        // Scenes

        internal static AsyncOperation LoadScene(string name)
        {
            _pendingScene = name;
            _pendingOp = new AsyncOperation();
            return _pendingOp;
        }

        static void LoadSceneNow(string name)
        {
            foreach (Transform t in _sceneRoots.ToArray()) DestroyNow(t._gameObject);
            _sceneRoots.Clear();
            _suspendAwake++;
            try { _scenes[name](); }
            catch (Exception e) { LogException(e); }
            finally { _suspendAwake--; }
            foreach (Transform t in _sceneRoots.ToArray())
                if (t._gameObject._activeSelf) Wake(t._gameObject);
        }

        //------------------------------------------------------------------------------------------
        // Resources

        // The prefab declared at path, built on first use; null when none is declared.
        internal static GameObject LoadPrefab(string path)
        {
            if (!_prefabs.TryGetValue(path, out Func<GameObject> build)) return null;
            _assetBuild++;
            try { return build(); }
            finally { _assetBuild--; }
        }

        internal static GameObject NewAsset(string name)
        {
            _assetBuild++;
            try { return new GameObject(name); }
            finally { _assetBuild--; }
        }

        //------------------------------------------------------------------------------------------
        // Instantiate: a deep copy of the object tree, serialized fields copied and references into
        // the copied tree pointed at the copies, then Awake.

        internal static Object Instantiate(Object original, Transform parent)
        {
            GameObject source = original as GameObject;
            if (source == null && original is Component oc) source = oc._gameObject;

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<Component>();
            GameObject copy;
            _suspendAwake++;
            try
            {
                copy = CopyTree(source, parent, map, pairs);
                copy.name = source.name + "(Clone)";
                for (int i = 0; i < pairs.Count; i += 2) CopyFields(pairs[i], pairs[i + 1], map);
            }
            finally { _suspendAwake--; }
            if (_suspendAwake == 0 && copy.activeInHierarchy) Wake(copy);
            return original is Component ? map[original] : copy;
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> pairs)
        {
            GameObject g = new GameObject(src.name);
            g.tag = src.tag;
            g._activeSelf = src._activeSelf;
            if (src._transform is RectTransform) MakeRect(g);
            Transform t = g._transform, st = src._transform;
            if (parent is object) Reparent(t, parent);
            t._localPosition = st._localPosition;
            t._localRotation = st._localRotation;
            t._localScale = st._localScale;
            map[src] = g;
            map[st] = t;
            pairs.Add(st);
            pairs.Add(t);
            for (int i = 0; i < src._components.Count; i++)
            {
                Component sc = src._components[i];
                if (sc is Transform || sc._destroyed) continue;
                var c = (Component)Activator.CreateInstance(sc.GetType(), true);
                g.Attach(c);
                if (!g._asset) Register(c);
                map[sc] = c;
                pairs.Add(sc);
                pairs.Add(c);
            }
            for (int i = 0; i < st._children.Count; i++) CopyTree(st._children[i]._gameObject, t, map, pairs);
            return g;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).enabled = sb.enabled;
            foreach (FieldInfo f in Info(src.GetType()).Fields)
                f.SetValue(dst, Remap(f.GetValue(src), map));
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object c) ? c : o;
                case Events.UnityEvent e:
                    return e.CopyFor(map);
                default:
                    return value;
            }
        }

        //------------------------------------------------------------------------------------------
        // Per-type reflection, cached.

        internal sealed class ScriptInfo
        {
            public MethodInfo Awake, Start, Update, Hit;
            public FieldInfo[] Fields;   // copied by Instantiate
        }

        static readonly Dictionary<Type, ScriptInfo> _info = new Dictionary<Type, ScriptInfo>();

        /// <summary>
        /// Of Unity's script messages, this stub looks up and calls only Awake, Start and Update,
        /// plus the Hit that DeliverHits uses. Unity also sends OnEnable, OnDisable, OnDestroy,
        /// LateUpdate, FixedUpdate and others, which this engine loop never calls.
        /// </summary>
        internal static ScriptInfo Info(Type type)
        {
            if (_info.TryGetValue(type, out ScriptInfo info)) return info;
            info = new ScriptInfo();
            info.Awake = FindMessage(type, "Awake");
            info.Start = FindMessage(type, "Start");
            info.Update = FindMessage(type, "Update");
            info.Hit = type.GetMethod("Hit", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            info.Fields = SerializedFields(type);
            _info[type] = info;
            return info;
        }

        static MethodInfo FindMessage(Type type, string name)
        {
            if (!typeof(MonoBehaviour).IsAssignableFrom(type)) return null;
            for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        // Scripts: public and [SerializeField] fields of serializable types, base classes included.
        // Engine components: all their own state.
        static FieldInfo[] SerializedFields(Type type)
        {
            var list = new List<FieldInfo>();
            bool engine = type.Assembly == typeof(Engine).Assembly;
            for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (engine) { list.Add(f); continue; }
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (Serializable(f.FieldType)) list.Add(f);
                }
            }
            return list.ToArray();
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Events.UnityEvent).IsAssignableFrom(t)) return true;
            // Generic field types, List<T> among them, are never copied by Instantiate here. Unity
            // serializes a List<T> of serializable types, but here a clone's list field keeps
            // whatever its own field initializer gave it.
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType || t == typeof(object)) return false;
            if (t.Namespace == "UnityEngine" && t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }
    }

    public sealed class AsyncOperation
    {
        internal bool _done;
        public bool isDone { get { return _done; } }
        /// <summary>
        /// progress is only ever 0 or 1 in this stub. Unity's progress climbs through values in
        /// between while the scene loads.
        /// </summary>
        public float progress { get { return _done ? 1f : 0f; } }
    }
}
