// Stands in for Unity's object model (UnityEngine: Object, GameObject, Component, Behaviour, MonoBehaviour,
// SerializeField, coroutines and their yield instructions).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool _destroyed;
        string _name = "";

        public virtual string name { get { return _name; } set { _name = value; } }

        // A destroyed object compares equal to null and is false as a bool, as in Unity.
        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object u ? this == u : (o == null && IsNull(this)); }
        public override int GetHashCode() { return base.GetHashCode(); }

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj) { Engine.QueueDestroy(obj); }
        public static void DontDestroyOnLoad(Object target) { Engine.DontDestroyOnLoad(target); }
        public static Object FindObjectOfType(Type type) { return Engine.FindObjectOfType(type); }

        public static Object Instantiate(Object original) { return Engine.Instantiate(original, null); }
        public static Object Instantiate(Object original, Transform parent) { return Engine.Instantiate(original, parent); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true;
        internal bool _asset;          // part of a prefab or Resources placeholder: never awakened or updated
        internal bool _dontDestroy;    // root marked by DontDestroyOnLoad

        /// <summary>
        /// Any string is taken as a tag here, while Unity throws when a tag that is not defined in
        /// the project is assigned.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.Register(this);
            _transform = new Transform();
            Attach(_transform);
            Engine.AddRoot(_transform);
            for (int i = 0; i < components.Length; i++)
                AddComponent(components[i]);
        }

        internal void Attach(Component c)
        {
            c._gameObject = this;
            _components.Add(c);
        }

        public Transform transform { get { return _transform; } }

        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = _transform; t is object; t = t._parent)
                    if (!t._gameObject._activeSelf) return false;
                return !_destroyed;
            }
        }

        public void SetActive(bool value) { Engine.SetActive(this, value); }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform)) return Engine.MakeRect(this);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Engine.OnComponentAdded(c);
            return c;
        }

        public T GetComponent<T>()
        {
            for (int i = 0; i < _components.Count; i++)
                if (_components[i] is T t && !_components[i]._destroyed) return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            for (int i = 0; i < _components.Count; i++)
                if (type.IsInstanceOfType(_components[i]) && !_components[i]._destroyed) return _components[i];
            return null;
        }

        // Active objects only (self included), depth first, as Unity's defaults.
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default(T);
            return FindInChildren<T>(this);
        }

        static T FindInChildren<T>(GameObject g)
        {
            T c = g.GetComponent<T>();
            if (c is object) return c;
            var children = g._transform._children;
            for (int i = 0; i < children.Count; i++)
            {
                GameObject child = children[i]._gameObject;
                if (!child._activeSelf) continue;
                c = FindInChildren<T>(child);
                if (c is object) return c;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            if (activeInHierarchy) CollectInChildren(this, list);
            return list.ToArray();
        }

        static void CollectInChildren<T>(GameObject g, List<T> list)
        {
            for (int i = 0; i < g._components.Count; i++)
                if (g._components[i] is T t && !g._components[i]._destroyed) list.Add(t);
            var children = g._transform._children;
            for (int i = 0; i < children.Count; i++)
                if (children[i]._gameObject._activeSelf) CollectInChildren(children[i]._gameObject, list);
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject { get { return _gameObject; } }
        public Transform transform { get { return _gameObject._transform; } }
        public override string name { get { return _gameObject.name; } set { _gameObject.name = value; } }
        public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }

        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        public bool isActiveAndEnabled { get { return _enabled && !_destroyed && _gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _started;
        internal Engine.ScriptInfo _info;
        internal List<Coroutine> _coroutines;
        internal Action _update;

        // Runs the body at once up to its first yield, as Unity does.
        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }

        public static void print(object message) { Debug.Log(message); }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
        internal bool _done;
        internal int _frame;           // frame of the last step
        internal int _wait;            // Engine.WaitFrame, WaitSeconds, WaitRealtime or WaitEndOfFrame
        internal double _until;        // end time of a WaitForSeconds / WaitForSecondsRealtime
    }

    // Waits game (scaled) time.
    public class WaitForSeconds : YieldInstruction
    {
        internal float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    /// <summary>
    /// Unity's WaitForSecondsRealtime is a CustomYieldInstruction, and so an IEnumerator, but this
    /// class derives only from object and just holds the wait length.
    /// </summary>
    public class WaitForSecondsRealtime
    {
        internal float _seconds;
        public WaitForSecondsRealtime(float time) { _seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
