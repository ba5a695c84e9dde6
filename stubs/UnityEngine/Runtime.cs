// Stand-in for the Unity engine (UnityEngine): time, input set by the host, logging, application and
// screen, assets loaded from Resources/, and the sound, animation, particle and drawing components,
// which only keep their values (nothing is heard or drawn).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 1 / 60f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        None, Space, Return, Escape, Backspace, Tab, UpArrow, DownArrow, LeftArrow, RightArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    }

    public struct Touch
    {
        public Vector2 position;
    }

    /// <summary>Touches, keys and mouse buttons that the host sets for a frame.</summary>
    public static class Input
    {
        static readonly List<Touch> touches = new List<Touch>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static bool mouse, mouseDown;

        public static int touchCount => touches.Count;
        public static Touch GetTouch(int index) => touches[index];
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        /// <summary>
        /// Only the left button is tracked: any other button reads as never pressed, where Unity
        /// reports each button.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetMouseButton(int button) => button == 0 && mouse;

        /// <summary>One finger at this screen position from this frame on, or none with null.</summary>
        public static void SetTouch(Vector2? position)
        {
            touches.Clear();
            if (position.HasValue) touches.Add(new Touch { position = position.Value });
        }
        /// <summary>Pressed in this frame only.</summary>
        public static void PressKey(KeyCode key) => keysDown.Add(key);
        /// <summary>The left button held from this frame on, or released.</summary>
        public static void SetMouseButton(bool down)
        {
            mouseDown = down && !mouse;
            mouse = down;
        }

        internal static void EndFrame()
        {
            keysDown.Clear();
            mouseDown = false;
        }
        internal static void Clear()
        {
            EndFrame();
            touches.Clear();
            mouse = false;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception e)
        {
            Engine.Errors.Add(e);
            Console.Error.WriteLine(e);
        }
    }

    public enum RuntimePlatform { Android, IPhonePlayer, OSXPlayer, WindowsPlayer, LinuxPlayer }

    public static class Application
    {
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        /// <summary>
        /// Always Android, whatever machine runs the code; Unity reports the platform actually
        /// running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        /// <summary>
        /// Only logs the address; Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }

    public static class Screen
    {
        /// <summary>
        /// Settable and 1920 by 1080 by default here; in Unity these are read-only and give the
        /// real screen size.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Takes the first active object with any Camera, ignoring its tag and whether it is
        /// enabled; Unity's Camera.main is the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Engine.Objects.Where(o => o.IsAlive && o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);
    }

    public class Canvas : Behaviour
    {
        /// <summary>Runs layout: every grid layout group in view places its children.</summary>
        public static void ForceUpdateCanvases()
        {
            foreach (var go in Engine.Objects.Where(o => o.IsAlive && o.activeInHierarchy))
                foreach (var grid in go.GetComponents<UI.GridLayoutGroup>())
                    if (grid.enabled) grid.Layout();
        }
    }

    public class GUISkin : Object { }

    public class Texture2D : Object
    {
        /// <summary>
        /// Never set, so always zero, whereas Unity gives the texture's size.
        /// </summary>
        public int width { get; }
        public int height { get; }
    }

    public class Sprite : Object
    {
        /// <summary>
        /// Ignores all its arguments and gives an empty sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    /// <summary>Assets by path under Resources/ beside the program: any file whose name without its extension
    /// matches loads as a blank sprite, a clip, or a prefab carrying the asked component; a missing one loads null.</summary>
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest { asset = Load(path, typeof(T)) };

        static Object Load(string path, Type type)
        {
            if (loaded.TryGetValue((path, type), out var asset)) return asset;
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string dir = Path.GetDirectoryName(full), file = Path.GetFileName(full);
            if (!Directory.Exists(dir) || !Directory.EnumerateFiles(dir, file + ".*").Any()) return null;
            if (type == typeof(Sprite)) asset = new Sprite();
            else if (type == typeof(AudioClip)) asset = AudioClip.Create(file, 44100, 1, 44100, false);
            else
            {
                var prefab = new GameObject(file, false);
                asset = typeof(Component).IsAssignableFrom(type) ? prefab.AddComponent(type) : prefab;
            }
            asset.name = file;
            return loaded[(path, type)] = asset;
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1;
        public float spatialBlend;
        public AudioClip clip;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Once true, isPlaying never turns false again, since nothing plays out; in Unity it falls
        /// back when the clip ends.
        /// </summary>
        public void Play() => isPlaying = clip != null || isPlaying;
        public void PlayOneShot(AudioClip clip, float volumeScale = 1) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1) { }
    }

    public class Animator : Behaviour
    {
        public string lastTrigger, lastState;
        public void SetTrigger(string name) => lastTrigger = name;
        public void Play(string stateName) => lastState = stateName;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying = true;
        public bool emitting = true;

        /// <summary>A handle, as in Unity: setting enabled on a copy sets it on the system.</summary>
        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get { return system.emitting; } set { system.emitting = value; } }
        }
        public EmissionModule emission => new EmissionModule(this);
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount
        {
            get { return points.Length; }
            set { Array.Resize(ref points, value); }
        }
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, points, Math.Min(positions.Length, points.Length));
        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, points.Length);
            Array.Copy(points, positions, n);
            return n;
        }
    }
}
