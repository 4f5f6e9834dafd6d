// Stand-in for the engine's components, physics, input, assets and saved preferences.
// Cameras map a screen point to the same world x, y; rays go along +z through every depth.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float depth;

        /// <summary>The first active camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                return Host.objects.Where(go => go.activeInHierarchy && "MainCamera" == go.tag)
                    .Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => null != c);
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 point) { return point; }
        /// <summary>
        /// Both return the point unchanged here, unlike Unity, which projects through the camera.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 point) { return point; }
        public Ray ScreenPointToRay(Vector3 point) { return new Ray(new Vector3(point.x, point.y, transform.position.z), Vector3.forward); }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
        public Color GetColor(string propertyName) { return colors.TryGetValue(propertyName, out Color c) ? c : Color.white; }
    }

    public class Renderer : Behaviour
    {
        Material ownMaterial;
        public Material material { get { return ownMaterial ?? (ownMaterial = new Material()); } }
    }

    public class Collider : Behaviour { }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>Hits the box collider nearest along +z whose x, y extent holds the ray, on the mask's layers.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            // maxDistance is ignored here, unlike Unity, where hits beyond it are missed.
            hit = default(RaycastHit);
            float nearest = float.MaxValue;
            foreach (GameObject go in Host.objects.Where(g => g.activeInHierarchy && 0 != (layerMask & (1 << g.layer))))
            {
                foreach (BoxCollider box in go.components.OfType<BoxCollider>().Where(b => b.enabled))
                {
                    Vector3 p = box.transform.position;
                    Vector3 s = box.transform.localScale;
                    if (Math.Abs(ray.origin.x - p.x) <= Math.Abs(s.x * box.size.x) * 0.5f
                        && Math.Abs(ray.origin.y - p.y) <= Math.Abs(s.y * box.size.y) * 0.5f && p.z < nearest)
                    {
                        nearest = p.z;
                        hit.collider = box;
                    }
                }
            }
            return null != hit.collider;
        }
    }

    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class AnimationClip : Object
    {
        public float length;
        public WrapMode wrapMode;
    }

    /// <summary>Keeps which clip plays, by name, and for how long its clip lasts.</summary>
    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        string current, queued;
        float startedAt;

        public void AddClip(AnimationClip clip, string newName) { clips[newName] = clip; }
        public AnimationClip GetClip(string clipName) { return null != clipName && clips.TryGetValue(clipName, out AnimationClip c) ? c : null; }

        bool Running()
        {
            if (null == current) return false;
            AnimationClip c = clips[current];
            return (c.wrapMode != WrapMode.Default && c.wrapMode != WrapMode.Once) || Time.time - startedAt < c.length;
        }

        public bool isPlaying
        {
            get
            {
                if (!Running() && null != queued)
                {
                    startedAt += clips[current].length;
                    current = queued;
                    queued = null;
                }
                return Running();
            }
        }

        public bool IsPlaying(string clipName) { return isPlaying && clipName == current; }

        public bool Play(string clipName)
        {
            if (null == GetClip(clipName)) return false;
            current = clipName;
            queued = null;
            startedAt = Time.time;
            return true;
        }

        /// <summary>
        /// fadeLength is ignored and the clip starts at once, unlike Unity, which fades over that
        /// time.
        /// </summary>
        public void CrossFade(string clipName, float fadeLength) { Play(clipName); }
        /// <summary>
        /// Blend stops the current clip here; Unity blends the clip in alongside the others.
        /// </summary>
        public void Blend(string clipName) { Play(clipName); }

        public void CrossFadeQueued(string clipName, float fadeLength)
        {
            if (null == GetClip(clipName)) return;
            if (isPlaying) queued = clipName;
            else Play(clipName);
        }

        public void Stop() { current = queued = null; }
    }

    public class AudioClip : Object
    {
        public float length;
    }

    /// <summary>Keeps which clip plays and whether it still plays for its length.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        bool playing;
        float startedAt;

        public bool isPlaying { get { return playing && null != clip && (loop || Time.time - startedAt < clip.length); } }
        public void Play() { playing = true; startedAt = Time.time; }
        public void Stop() { playing = false; }
    }

    public class Texture : Object { }

    public class TextAsset : Object
    {
        public string text { get; private set; }
        public TextAsset(string text) { this.text = text; }
    }

    public static class Application
    {
        /// <summary>The program's own folder.</summary>
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
    }

    public static class Resources
    {
        /// <summary>Reads Resources/NAME.xml or .txt beside the program as a TextAsset.</summary>
        public static Object Load(string path)
        {
            foreach (string extension in new[] { ".xml", ".txt" })
            {
                string file = Path.Combine(Application.dataPath, "Resources", path + extension);
                if (File.Exists(file)) return new TextAsset(File.ReadAllText(file)) { name = path };
            }
            return null;
        }
    }

    /// <summary>Preferences kept in PlayerPrefs.txt beside the program, written by Save.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        public static string FilePath { get { return Path.Combine(Application.dataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (null != values) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                {
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1);
                    }
                }
                return values;
            }
        }

        internal static void Reload() { values = null; }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out string v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }
        public static float GetFloat(string key, float defaultValue = 0)
        {
            return Values.TryGetValue(key, out string v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }
        public static void SetInt(string key, int value) { Values[key] = value.ToString(CultureInfo.InvariantCulture); }
        public static void SetFloat(string key, float value) { Values[key] = value.ToString("R", CultureInfo.InvariantCulture); }

        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(p => p.Key + "\t" + p.Value));
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    /// <summary>The host sets the pointer for each frame with SetMouse, or the touches with SetTouches.</summary>
    public static class Input
    {
        static bool held, wanted, down, up;
        static Vector3 wantedPosition;
        static Touch[] touches = new Touch[0];

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount { get { return touches.Length; } }
        public static Touch GetTouch(int index) { return touches[index]; }

        /// <summary>The touches of the frames to come, until set again; none leaves the mouse.</summary>
        public static void SetTouches(params Touch[] value) { touches = value; }

        public static bool GetMouseButtonDown(int button) { return 0 == button && down; }
        public static bool GetMouseButtonUp(int button) { return 0 == button && up; }
        public static bool GetMouseButton(int button) { return 0 == button && held; }

        public static void SetMouse(Vector3 position, bool pressed)
        {
            wantedPosition = position;
            wanted = pressed;
        }

        internal static void NextFrame()
        {
            down = wanted && !held;
            up = !wanted && held;
            held = wanted;
            mousePosition = wantedPosition;
        }
    }
}
