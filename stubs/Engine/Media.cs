// Stand-in for Unity's audio device and renderer (UnityEngine: AudioSource, AudioClip, Camera, Animator, Renderer,
// MaterialPropertyBlock, Shader, Sprite, Gizmos). Sources keep their playing state and clip timing; nothing is
// heard or drawn, so the renderer side only keeps the values it is given.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>Reads the length from a PCM WAV file's header.</summary>
        internal static AudioClip FromWav(string name, byte[] data)
        {
            int channels = BitConverter.ToInt16(data, 22), rate = BitConverter.ToInt32(data, 24), bits = BitConverter.ToInt16(data, 34);
            int pos = 12, size = 0;
            while (pos + 8 <= data.Length)
            {
                size = BitConverter.ToInt32(data, pos + 4);
                if (data[pos] == 'd' && data[pos + 1] == 'a' && data[pos + 2] == 't' && data[pos + 3] == 'a') break;
                pos += 8 + size;
            }
            return new AudioClip { name = name, length = size / (float)(channels * bits / 8) / rate };
        }
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        public bool loop;
        public bool playOnAwake = true;
        public float volume = 1f;
        public float pitch = 1f;
        public float spatialBlend;

        private bool _playing;
        private float _startTime;
        private readonly List<(AudioClip clip, float volume, float end)> _oneShots = new List<(AudioClip, float, float)>();

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }

        /// <summary>A looping clip plays until stopped; a one-off clip or shot ends after its length, in real time.</summary>
        public bool isPlaying => PlayingClip || OneShots.Any();

        private bool PlayingClip => _playing && m_Clip != null && (loop || Time.unscaledTime - _startTime < m_Clip.length / Math.Abs(pitch));
        private IEnumerable<(AudioClip clip, float volume, float end)> OneShots => _oneShots.Where(s => s.end > Time.unscaledTime);

        public void Play()
        {
            _playing = true;
            _startTime = Time.unscaledTime;
        }

        public void Stop() => _playing = false;

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null) return;
            _oneShots.RemoveAll(s => s.end <= Time.unscaledTime);
            _oneShots.Add((clip, volumeScale, Time.unscaledTime + clip.length / Math.Abs(pitch)));
        }

        /// <summary>What is sounding now: the clip at the source volume, and each shot scaled by it.</summary>
        public IEnumerable<(AudioClip clip, float volume)> Sounding()
        {
            if (PlayingClip) yield return (m_Clip, volume);
            foreach (var s in OneShots) yield return (s.clip, volume * s.volume);
        }

        private void OnEnable()
        {
            if (playOnAwake && m_Clip != null) Play();
        }

        private void OnDisable() => _playing = false;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main => EngineLoop.LiveObjects().Where(g => g.activeInHierarchy && g.CompareTag("MainCamera"))
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);

        /// <summary>A perspective ray through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), aspect = Screen.width / (float)Screen.height;
            float x = (pos.x / Screen.width * 2f - 1f) * tan * aspect, y = (pos.y / Screen.height * 2f - 1f) * tan;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
        }
    }

    public class Sprite : Object { }

    public static class Shader
    {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        public static int PropertyToID(string name) => _ids.TryGetValue(name, out int id) ? id : _ids[name] = _ids.Count + 1;
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        public void SetColor(int nameID, Color value) => _colors[nameID] = value;
    }

    public class Renderer : Behaviour
    {
        private MaterialPropertyBlock _block;

        /// <summary>Keeps a copy of the block; null clears the overrides.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _block = null;
            if (properties == null) return;
            _block = new MaterialPropertyBlock();
            foreach (var p in properties._colors) _block._colors[p.Key] = p.Value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        public void SetFloat(string name, float value) => _floats[name] = value;
    }

    /// <summary>Editor-only drawing: the player draws nothing.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
