// Stand-in for the Unity engine's runtime services: Application, Time, Input, Screen, Debug, Resources,
// PlayerPrefs, and plain assets and components that draw nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public enum ScreenOrientation { Portrait = 1, LandscapeLeft = 3 }

    public enum KeyCode { None = 0, Escape = 27 }

    public enum TextureWrapMode { Repeat, Clamp }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public static class Application
    {
        /// <summary>A desktop player unless a test sets another.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        /// <summary>The folder the host or a test sets for saved data.</summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "handtalk");

        public static string loadedLevelName { get; internal set; }

        public static void Quit()
        {
            Engine.Quit();
        }

        /// <summary>
        /// Does nothing, where Unity opens the address in the system browser.
        /// </summary>
        public static void OpenURL(string url) { }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            return Engine.LoadScene(name, false);
        }

        public static AsyncOperation LoadLevelAdditiveAsync(string name)
        {
            return Engine.LoadScene(name, true);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }
    }

    /// <summary>Returns nothing unless the host or a test feeds it; fed keys last one frame, a tap two.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static int tapFrames;

        public static Vector3 mousePosition { get; set; }

        /// <summary>The collider under a tap while the tap lasts.</summary>
        internal static Collider Touched { get; private set; }

        public static void PressKey(KeyCode key)
        {
            keys.Add(key);
        }

        /// <summary>A touch on a collider at a world point (the screen's point here): the button goes down on the next
        /// frame and up on the one after, then the touch ends.</summary>
        public static void Tap(Collider collider, Vector3 point)
        {
            Touched = collider;
            mousePosition = point;
            tapFrames = 2;
        }

        internal static void Clear()
        {
            keys.Clear();
            if (tapFrames > 0 && --tapFrames == 0)
                Touched = null;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keys.Contains(key);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && tapFrames == 2;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && tapFrames == 1;
        }
    }

    public static class Screen
    {
        public static ScreenOrientation orientation { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class Resources
    {
        /// <summary>A data file from the Resources folder beside the program, else a blank prefab or texture.</summary>
        public static Object Load(string path)
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources");
            foreach (var ext in new[] { ".xml", ".txt" })
            {
                string file = Path.Combine(dir, path + ext);
                if (File.Exists(file))
                    return new TextAsset { name = path, text = File.ReadAllText(file) };
            }
            // Any path under Textures/ gives a blank texture even when no such asset exists, where
            // Unity's Resources.Load returns null for a missing asset.
            if (path.StartsWith("Textures/"))
                return new Texture2D { name = path };
            return Engine.LoadPrefab(path);
        }
    }

    /// <summary>Keeps its values in a file under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static Dictionary<string, string> Values
        {
            get
            {
                string file = FilePath;
                if (values == null || loadedFrom != file)
                {
                    values = new Dictionary<string, string>();
                    loadedFrom = file;
                    if (File.Exists(file))
                        foreach (var line in File.ReadAllLines(file))
                        {
                            int tab = line.IndexOf('\t');
                            if (tab > 0)
                                values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
                        }
                }
                return values;
            }
        }

        /// <summary>Drops the values read, as a new process would.</summary>
        internal static void Forget()
        {
            values = null;
        }

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); }
        }

        /// <summary>
        /// Each set writes the whole file at once, while Unity keeps changes in memory until Save
        /// or quitting.
        /// </summary>
        static void Set(string key, string value)
        {
            Values[key] = value;
            Save();
        }

        static string Get(string key)
        {
            return Values.TryGetValue(key, out var v) ? v : null;
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
                Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Get(key) ?? defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, value ?? string.Empty);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return int.TryParse(Get(key), out var v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class Texture : Object
    {
        public int width { get; set; }

        public int height { get; set; }

        public TextureWrapMode wrapMode { get; set; }

        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Uploads nothing, where in Unity Apply sends the pixel changes to the graphics card.
        /// </summary>
        public void Apply() { }
    }

    public class Shader : Object { }

    public class Material : Object
    {
        internal Material() { }

        public Material(string shaderSource)
        {
            shader = new Shader { name = shaderSource };
        }

        public Material(Material source)
        {
            if (source != null)
            {
                shader = source.shader;
                color = source.color;
                mainTexture = source.mainTexture;
            }
        }

        public Shader shader { get; set; }

        public Color color { get; set; } = Color.white;

        public Texture mainTexture { get; set; }

        public bool SetPass(int pass)
        {
            // Always true, where Unity returns false when the pass should not be drawn.
            return true;
        }
    }

    /// <summary>Draws nothing: the renderer is not rebuilt.</summary>
    public static class GL
    {
        public const int LINES = 1;

        public static void Begin(int mode) { }

        public static void End() { }

        public static void Color(Color c) { }

        public static void Vertex(Vector3 v) { }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            // Any camera on an active object, enabled or not and whatever its tag, while Unity's
            // Camera.main is the first enabled camera tagged MainCamera and allCameras lists only
            // enabled cameras.
            get { return FindObjectOfType<Camera>(); }
        }

        public static Camera[] allCameras
        {
            get { return Engine.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<Camera>()).ToArray(); }
        }

        public static int allCamerasCount
        {
            get { return allCameras.Length; }
        }

        public Color backgroundColor { get; set; }

        public Ray ScreenPointToRay(Vector3 position)
        {
            // The screen point becomes the ray's origin with a fixed forward direction, where
            // Unity projects the point through the camera.
            return new Ray { origin = position, direction = new Vector3(0, 0, 1) };
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider { }

    /// <summary>A ray from the pointer hits the collider under a tap, at the pointer's point; nothing else is hit.</summary>
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = Input.Touched ? new RaycastHit { collider = Input.Touched, point = ray.origin } : default(RaycastHit);
            return hit.collider != null;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit)
        {
            return Raycast(new Ray { origin = origin, direction = direction }, out hit);
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; }
    }

    /// <summary>Plays nothing.</summary>
    public class AudioSource : Behaviour
    {
        public void PlayDelayed(float delay) { }
    }
}
