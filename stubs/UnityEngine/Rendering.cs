// Stand-in for the Unity engine: Camera, Canvas, CanvasRenderer, Sprite, Renderer, SpriteRenderer, Material, Animator, ParticleSystem, AudioClip, AudioSource.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// An orthographic camera looking down +z. The view is orthographicSize world units from the
    /// centre to the top edge, with square pixels, so Screen.height / 2 pixels make
    /// orthographicSize units on both axes.
    /// </summary>
    public class Camera : Behaviour
    {
        [SerializeField] private float _OrthographicSize = 5f;
        [SerializeField] private float _NearClipPlane = 0.3f;

        /// <summary>The camera on the first active object tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
                return go != null ? go.GetComponent<Camera>() : null;
            }
        }

        public float orthographicSize { get => _OrthographicSize; set => _OrthographicSize = value; }
        public float nearClipPlane { get => _NearClipPlane; set => _NearClipPlane = value; }

        private float UnitsPerPixel => _OrthographicSize / (Screen.height / 2f);

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (position.x - Screen.width / 2f) * UnitsPerPixel,
                c.y + (position.y - Screen.height / 2f) * UnitsPerPixel, c.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3(Screen.width / 2f + (position.x - c.x) / UnitsPerPixel,
                Screen.height / 2f + (position.y - c.y) / UnitsPerPixel, position.z - c.z);
        }
    }

    /// <summary>A screen-space canvas: its world positions are screen pixels.</summary>
    public class Canvas : Behaviour
    {
    }

    public class CanvasRenderer : Component
    {
    }

    /// <summary>Art is not drawn here, so a sprite is only its name; the host makes them.</summary>
    public class Sprite : Object
    {
        public Sprite(string name)
        {
            this.name = name;
        }
    }

    /// <summary>A sound is only its name here; the host makes them, e.g. new AudioClip("xiu").</summary>
    public class AudioClip : Object
    {
        public AudioClip(string name)
        {
            this.name = name;
        }
    }

    /// <summary>
    /// Keywords, floats and colours are kept, so what a script set can be read back.
    /// </summary>
    public class Material : Object
    {
        private readonly HashSet<string> _Keywords = new HashSet<string>();
        private readonly Dictionary<string, float> _Floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> _Colors = new Dictionary<string, Color>();

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public void EnableKeyword(string keyword) => _Keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => _Keywords.Contains(keyword);
        public void SetFloat(string name, float value) => _Floats[name] = value;
        public float GetFloat(string name) => _Floats.TryGetValue(name, out float v) ? v : 0f;
        public void SetColor(string name, Color value) => _Colors[name] = value;
        public Color GetColor(string name) => _Colors.TryGetValue(name, out Color c) ? c : Color.white;
    }

    public class Renderer : Component
    {
        private bool _Enabled = true;
        // Not copied by Instantiate: a clone makes its own on first read.
        [NonSerialized] private Material _Material;

        public bool enabled { get => _Enabled; set => _Enabled = value; }

        /// <summary>
        /// Each renderer has its own material, made on first read as Unity's renderer.material
        /// does, so a clone never shares the flash of the prefab or of another clone.
        /// </summary>
        public Material material
        {
            get => _Material ??= new Material();
            set => _Material = value;
        }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Color _Color = Color.white;
        [SerializeField] private Sprite _Sprite;

        public Color color { get => _Color; set => _Color = value; }
        public Sprite sprite { get => _Sprite; set => _Sprite = value; }
    }

    /// <summary>
    /// No animation runs; the parameters are kept. A trigger stays set once set; the host reads it
    /// with IsTriggerSet.
    /// </summary>
    public class Animator : Behaviour
    {
        private readonly HashSet<string> _Triggers = new HashSet<string>();
        private readonly Dictionary<string, bool> _Bools = new Dictionary<string, bool>();
        private float _Speed = 1f;
        private bool _ApplyRootMotion;

        public float speed { get => _Speed; set => _Speed = value; }
        public bool applyRootMotion { get => _ApplyRootMotion; set => _ApplyRootMotion = value; }

        public void SetTrigger(string name) => _Triggers.Add(name);
        public void SetBool(string name, bool value) => _Bools[name] = value;
        public bool GetBool(string name) => _Bools.TryGetValue(name, out bool b) && b;

        /// <summary>Host-facing: whether SetTrigger(name) was called and not reset since.</summary>
        public bool IsTriggerSet(string name) => _Triggers.Contains(name);
    }

    /// <summary>
    /// Emits nothing; it keeps its settings and whether it plays. The module structs write through
    /// to the system, as Unity's do.
    /// </summary>
    public class ParticleSystem : Component
    {
        [SerializeField] private float _Duration = 5f;
        [SerializeField] private MinMaxCurve _StartSpeed = 5f;
        [SerializeField] private MinMaxCurve _RateOverTime = 10f;
        [NonSerialized] private bool _IsPlaying;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public bool isPlaying => _IsPlaying;

        public void Play() => _IsPlaying = true;
        public void Stop() => _IsPlaying = false;

        public struct MinMaxCurve
        {
            private float _Constant;

            public MinMaxCurve(float constant)
            {
                _Constant = constant;
            }

            public float constant { get => _Constant; set => _Constant = value; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule
        {
            private readonly ParticleSystem _System;

            internal MainModule(ParticleSystem system)
            {
                _System = system;
            }

            public float duration { get => _System._Duration; set => _System._Duration = value; }
            public MinMaxCurve startSpeed { get => _System._StartSpeed; set => _System._StartSpeed = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _System;

            internal EmissionModule(ParticleSystem system)
            {
                _System = system;
            }

            public MinMaxCurve rateOverTime { get => _System._RateOverTime; set => _System._RateOverTime = value; }
        }
    }

    /// <summary>
    /// Nothing is heard; playing a clip writes "[sound] name" through Host.Log. isPlaying follows
    /// Play and Stop (clips have no length here); a one-shot does not change it.
    /// </summary>
    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip _Clip;
        [SerializeField] private float _Volume = 1f;
        [SerializeField] private bool _Loop;
        [NonSerialized] private bool _IsPlaying;

        public AudioClip clip { get => _Clip; set => _Clip = value; }
        public float volume { get => _Volume; set => _Volume = Mathf.Clamp01(value); }
        public bool loop { get => _Loop; set => _Loop = value; }
        public bool isPlaying => _IsPlaying;

        public void Play()
        {
            if (_Clip == null)
            {
                return;
            }
            _IsPlaying = true;
            LogClip(_Clip);
        }

        public void Stop()
        {
            _IsPlaying = false;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null)
            {
                LogClip(clip);
            }
        }

        private static void LogClip(AudioClip clip)
        {
            Host.Log?.Invoke("[sound] " + clip.name);
        }
    }
}
