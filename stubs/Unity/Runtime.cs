// Stands in for Unity's runtime services (UnityEngine: Time, Input, Application, Screen, Debug, Resources;
// UnityEngine.SceneManagement.SceneManager). Input, Application.persistentDataPath and the quit flag are set
// and read by the host.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// The host drives these services between frames. Time.Advance adds one frame's real and scaled
    /// seconds. Input.BeginFrame turns the host's finger and key calls into this frame's touch and
    /// key-up state, and EndFrame clears the key-ups. The Reset methods clear this state between
    /// runs.
    /// </summary>
    public static class Time
    {
        internal static double _time, _realtime;
        static float _timeScale = 1f;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get { return (float)_time; } }
        public static float timeScale
        {
            get { return _timeScale; }
            set { _timeScale = value; }
        }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * _timeScale;
            _time += deltaTime;
            _realtime += dt;
        }

        internal static void Reset()
        {
            _time = _realtime = 0;
            _timeScale = 1f;
            deltaTime = unscaledDeltaTime = 0f;
        }
    }

    public enum TouchPhase { Began, Moved, Stationary }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public enum KeyCode { Escape = 27 }

    // One finger, the joystick axes and key presses, set by the host between frames.
    public static class Input
    {
        static bool _down, _wasDown;
        static Vector2 _pos, _lastPos;
        static Touch _touch;
        static bool _touching;
        static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        static readonly HashSet<KeyCode> _pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _keysUp = new HashSet<KeyCode>();
        static bool _reset;

        // Host: puts the finger down at pos, or moves it there.
        public static void SetTouch(Vector2 pos) { _down = true; _pos = pos; }
        // Host: lifts the finger.
        public static void ClearTouch() { _down = false; }
        // Host: "Horizontal" / "Vertical", -1 to 1.
        public static void SetAxis(string name, float value) { _axes[name] = value; }
        // Host: GetKeyUp(key) is true during the next frame only.
        public static void PressKey(KeyCode key) { _pressed.Add(key); }

        internal static void BeginFrame()
        {
            _reset = false;
            _keysUp.Clear();
            _keysUp.UnionWith(_pressed);
            _pressed.Clear();
            _touching = _down;
            if (_down)
            {
                _touch.fingerId = 0;
                _touch.position = _pos;
                _touch.phase = !_wasDown ? TouchPhase.Began : (_pos.x != _lastPos.x || _pos.y != _lastPos.y ? TouchPhase.Moved : TouchPhase.Stationary);
            }
            _wasDown = _down;
            _lastPos = _pos;
        }

        internal static void EndFrame() { _keysUp.Clear(); }

        internal static void Reset()
        {
            _down = _wasDown = _touching = _reset = false;
            _pos = _lastPos = Vector2.zero;
            _axes.Clear();
            _pressed.Clear();
            _keysUp.Clear();
        }

        public static int touchCount { get { return _touching ? 1 : 0; } }

        /// <summary>
        /// Ignores the index and returns the one finger even when none is down. Unity rejects an
        /// index that is not below touchCount.
        /// </summary>
        public static Touch GetTouch(int index)
        {
            return _touch;
        }

        // The mouse mirrors the finger, as on a phone.
        public static bool GetMouseButton(int button) { return button == 0 && _touching; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && _touching && _touch.phase == TouchPhase.Began; }
        public static Vector3 mousePosition { get { return _touching ? (Vector3)_touch.position : (Vector3)_lastPos; } }

        public static bool GetKeyUp(KeyCode key) { return !_reset && _keysUp.Contains(key); }

        public static float GetAxis(string axisName)
        {
            if (_reset) return 0f;
            return _axes.TryGetValue(axisName, out float v) ? v : 0f;
        }

        // Axes and keys read as released for the rest of this frame.
        public static void ResetInputAxes() { _reset = true; }
    }

    public enum RuntimePlatform { WindowsEditor = 7, Android = 11 }

    public static class Application
    {
        static string _persistentDataPath;

        // The game's platform; never the editor.
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static int targetFrameRate { get; set; } = -1;

        public static string persistentDataPath
        {
            // This path can be set and, until it is, falls back to a save folder under the working
            // directory. Unity's is read-only and fixed per app.
            get { return _persistentDataPath ?? Path.GetFullPath("save"); }
            set { _persistentDataPath = value; }
        }

        // Tells the host to end its run.
        public static void Quit() { Engine.QuitRequested = true; }

        /// <summary>
        /// Only writes the link to the console. Unity opens it in the browser.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 720;
        public static int height { get; private set; } = 1280;
        /// <summary>
        /// Fixed at 720 × 1280 whatever SetResolution was given. Unity reports the display's own
        /// mode.
        /// </summary>
        public static Resolution currentResolution { get { return new Resolution { width = 720, height = 1280 }; } }

        /// <summary>
        /// Takes effect at once. In Unity, the switch happens when the current frame is finished.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }

        internal static void Reset() { width = 720; height = 1280; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message ?? "Null"); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + (message ?? "Null")); }
        public static void LogError(object message) { Console.WriteLine("Error: " + (message ?? "Null")); }
    }

    // Loads the host's prefabs, files under the output's Resources folder (as TextAsset) and, for anything
    // else, a blank placeholder of the asked type. The same object every time for one path.
    public static class Resources
    {
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        static Object Load(string path, Type type)
        {
            // One object per path.
            if (Engine._resources.TryGetValue(path, out Object found) && type.IsInstanceOfType(found)) return found;

            Object result = null;
            if (type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = Engine.LoadPrefab(path);
                if (prefab != null)
                {
                    Engine._resources[path] = prefab;
                    return typeof(Component).IsAssignableFrom(type) ? prefab.GetComponent(type) : prefab;
                }
            }
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                string file = FindFile(path);
                if (file != null) result = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            }
            if (result == null)
            {
                string name = Path.GetFileName(path);
                if (type.IsAssignableFrom(typeof(GameObject))) result = Engine.NewAsset(name);
                else if (typeof(Component).IsAssignableFrom(type)) result = Engine.NewAsset(name).AddComponent(type);
                else
                {
                    result = type == typeof(TextAsset) ? new TextAsset("") : (Object)Activator.CreateInstance(type, true);
                    result.name = name;
                }
            }
            Engine._resources[path] = result;
            return result;
        }

        static string FindFile(string path)
        {
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string[] files = Directory.GetFiles(dir, Path.GetFileName(full) + ".*");
            if (files.Length == 0) return File.Exists(full) ? full : null;
            Array.Sort(files, StringComparer.Ordinal);
            return files[0];
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The load happens at the end of the frame.
        public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Engine.LoadScene(sceneName); }
    }
}
