// Stands in for Unity's rendering, animation and audio components and assets (UnityEngine: Camera, Animator,
// ParticleSystem, LineRenderer, Material, Light, Projector, AudioListener, AudioSource, AudioClip, Sprite, Font,
// Texture2D, TextAsset; UnityEngine.Analytics). They hold their values and draw or play nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Perspective projection from the camera's transform over the Screen size.
    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;

        // The enabled, active camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                List<Camera> list = Engine._cameras;
                for (int i = 0; i < list.Count; i++)
                {
                    Camera c = list[i];
                    if (c._destroyed) { list.RemoveAt(i--); continue; }
                    if (c.isActiveAndEnabled && c._gameObject.tag == "MainCamera") return c;
                }
                return null;
            }
        }

        float TanHalf { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }
        float Aspect { get { return (float)Screen.width / Screen.height; } }

        // Screen pixels (origin bottom left); z is the depth along the camera's forward.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float z = local.z;
            float d = Math.Abs(z) < 1e-6f ? 1e-6f : z;
            float nx = local.x / (d * TanHalf * Aspect), ny = local.y / (d * TanHalf);
            return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, z);
        }

        // The ray starts on the near plane, as Unity's.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Transform t = transform;
            float nx = pos.x / Screen.width * 2f - 1f, ny = pos.y / Screen.height * 2f - 1f;
            Vector3 dir = new Vector3(nx * TanHalf * Aspect, ny * TanHalf, 1f);
            Quaternion rot = t.rotation;
            return new Ray(t.position + rot * (dir * nearClipPlane), rot * dir);
        }
    }

    public struct AnimatorStateInfo
    {
        // No clip plays, so every state reads as played through.
        public float normalizedTime { get { return 1f; } }
        public bool IsName(string name) { return false; }
    }

    // Keeps its parameters. Setting Shoot_b to true delivers the animation's hit event on the next frame:
    // Hit() on every script of this object that has one.
    public sealed class Animator : Behaviour
    {
        public float speed = 1f;
        readonly Dictionary<string, object> _params = new Dictionary<string, object>();
        [NonSerialized] internal int _hitFrame = -1;

        public void SetBool(string name, bool value)
        {
            bool was = GetBool(name);
            _params[name] = value;
            if (name == "Shoot_b" && value && !was && _hitFrame < 0 && !_gameObject._asset)
            {
                _hitFrame = Engine._frame;
                Engine._hitQueue.Add(this);
            }
        }

        public bool GetBool(string name) { return _params.TryGetValue(name, out object v) && v is bool b && b; }
        public void SetInteger(string name, int value) { _params[name] = value; }
        public void SetFloat(string name, float value) { _params[name] = value; }
        public void SetTrigger(string name) { _params[name] = true; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
    }

    // While playing, reports one particle per unit along its forward direction out to startSpeed × startLifetime.
    public sealed class ParticleSystem : Component
    {
        public float startSpeed = 5f;
        public float startLifetime = 5f;
        [NonSerialized] bool _playing;

        public struct Particle
        {
            public Vector3 position;
        }

        // Writes through to its system, as Unity's module.
        public struct MainModule
        {
            internal ParticleSystem _ps;
            public float startSpeed { get { return _ps.startSpeed; } set { _ps.startSpeed = value; } }
            public float startLifetime { get { return _ps.startLifetime; } set { _ps.startLifetime = value; } }
        }

        public MainModule main { get { return new MainModule { _ps = this }; } }

        public void Play() { _playing = true; }
        public void Stop() { _playing = false; }

        public int GetParticles(Particle[] particles)
        {
            if (!_playing || !_gameObject.activeInHierarchy) return 0;
            Transform t = transform;
            Vector3 origin = t.position, forward = t.forward;
            int count = Math.Min(particles.Length, (int)(startSpeed * startLifetime));
            for (int i = 0; i < count; i++) particles[i].position = origin + forward * (i + 1);
            return count;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Vector2> _offsets = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> _scales = new Dictionary<string, Vector2>();

        public void SetTextureOffset(string name, Vector2 value) { _offsets[name] = value; }
        public void SetTextureScale(string name, Vector2 value) { _scales[name] = value; }
    }

    public sealed class LineRenderer : Component
    {
        public Material material = new Material();
        Vector3[] _positions = new Vector3[2];

        public void SetPosition(int index, Vector3 position) { _positions[index] = position; }
    }

    public sealed class Light : Behaviour
    {
    }

    public sealed class Projector : Behaviour
    {
        public float orthographicSize = 1f;
    }

    public sealed class AudioListener : Behaviour
    {
    }

    public sealed class AudioClip : Object
    {
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        [NonSerialized] bool _playing;

        public bool isPlaying { get { return _playing; } }
        public void Play() { _playing = clip != null; }
        public void Stop() { _playing = false; }
        public void PlayOneShot(AudioClip clip) { }
    }

    public sealed class Sprite : Object
    {
    }

    public sealed class Font : Object
    {
    }

    public enum TextureFormat { RGB24 = 3 }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { }

        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public sealed class TextAsset : Object
    {
        readonly string _text;
        public TextAsset(string text) { _text = text; }
        public string text { get { return _text; } }
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        // Prints what it would send.
        public static void Transaction(string productId, decimal amount, string currency)
        {
            Console.WriteLine("Analytics.Transaction: " + productId + " " + amount + " " + currency);
        }
    }
}
