/*
 * Stand-in for the Unity engine (UnityEngine and UnityEngine.UI).
 *
 * Unity is not here: this holds only the types and members that the game's scripts and the start call,
 * with the behaviour of Unity's player that the scripts rely on. Nothing is drawn and no sound plays.
 * Engine does the player's part: it loads an empty scene and runs frames of game time, calling the
 * scripts' messages (Awake, OnEnable, Start, Update) by name as Unity does.
 */

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The player: the world of the loaded scene and its frames.
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// The fixed step of game time that a frame lasts.
        /// </summary>
        public const float Step = 1f / 60;
        internal static List<GameObject> world = new List<GameObject>();
        private static Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static long frames;

        /// <summary>
        /// Starts from an empty world.
        /// </summary>
        public static void LoadScene()
        {
            world.Clear();
            Application.isPlaying = true;
        }

        /// <summary>
        /// An object kept as a prefab asset: out of the world, it never updates itself.
        /// </summary>
        public static GameObject Prefab(string name)
        {
            var prefab = new GameObject(name);
            world.Remove(prefab);
            return prefab;
        }

        /// <summary>
        /// Runs one frame of game time.
        /// </summary>
        public static void Frame()
        {
            Time.deltaTime = Step;
            Time.time = (float)(++frames * (double)Step);
            // Behaviours added or instantiated during this frame start on the next one
            var live = world.SelectMany(o => o.components).OfType<Behaviour>().ToList();
            foreach (var behaviour in live.Where(b => b.isActiveAndEnabled && !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (var behaviour in live.Where(b => b.isActiveAndEnabled))
            {
                Send(behaviour, "Update");
            }
            // Destroyed objects leave the world here while their children stay, unlike Unity,
            // where destroying a GameObject also destroys its children; no OnDisable or OnDestroy
            // is sent.
            world.RemoveAll(o => o.destroyed);
            world.ForEach(o => o.components.RemoveAll(c => c.destroyed));
        }

        /// <summary>
        /// Awake and OnEnable for the behaviours that have just come to life on an active object.
        /// </summary>
        internal static void Wake(IEnumerable<Component> components)
        {
            foreach (var behaviour in components.OfType<Behaviour>().Where(b => world.Contains(b.gameObject) && b.gameObject.activeInHierarchy).ToList())
            {
                if (!behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Send(behaviour, "Awake");
                }
                if (behaviour.enabled)
                {
                    Send(behaviour, "OnEnable");
                }
            }
        }

        private static void Send(Behaviour behaviour, string message)
        {
            var key = (behaviour.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                messages[key] = method = key.Item1.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            }
            method?.Invoke(behaviour, null);
        }
    }

    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>
        /// The rotation argument is ignored and children are not copied, unlike Unity, which sets
        /// the clone's rotation and clones the whole hierarchy.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var copy = new GameObject(source.name + "(Clone)");
            copy.activeSelf = source.activeSelf;
            copy.transform.localScale = source.transform.localScale;
            copy.transform.position = position;
            foreach (var component in source.components)
            {
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                if (clone is Behaviour behaviour)
                {
                    behaviour.awoken = behaviour.started = false;
                }
                if (clone is Renderer renderer)
                {
                    renderer.material = new Material(renderer.material);
                }
                copy.components.Add(clone);
            }
            Engine.Wake(copy.components);
            return original is GameObject ? (T)(Object)copy : (T)(Object)copy.components.First(c => c.GetType() == original.GetType());
        }

        /// <summary>
        /// Removes the object at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
        }

        public static void DestroyImmediate(Object obj)
        {
            obj.destroyed = true;
            Engine.world.Remove(obj as GameObject);
            (obj as Component)?.gameObject.components.Remove((Component)obj);
        }

        /// <summary>
        /// Components on inactive objects are returned too, unlike Unity, whose FindObjectsOfType
        /// leaves inactive objects out.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.world.SelectMany(o => o.components).OfType<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public bool activeSelf = true;
        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            this.transform = new Transform { gameObject = this };
            Engine.world.Add(this);
        }

        public bool activeInHierarchy
        {
            get { return this.activeSelf && (this.transform.parent == null || this.transform.parent.gameObject.activeInHierarchy); }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Deactivating sends no OnDisable here, unlike Unity, which sends it to the enabled
        /// behaviours that become inactive.
        /// </summary>
        public void SetActive(bool value)
        {
            var wasActive = this.activeSelf;
            this.activeSelf = value;
            if (value && !wasActive)
            {
                // OnEnable on this object and on each child that becomes active with it
                Engine.Wake(Engine.world.Where(o => o.IsUnder(this.transform)).SelectMany(o => o.components));
            }
        }

        private bool IsUnder(Transform parent)
        {
            return this.transform == parent || (this.transform.parent != null && this.transform.parent.gameObject.IsUnder(parent));
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            this.components.Add(component);
            Engine.Wake(new[] { component });
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return this.components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return this.gameObject.transform; }
        }

        public T GetComponent<T>() where T : Component
        {
            return this.gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        internal bool awoken;
        internal bool started;

        public bool isActiveAndEnabled
        {
            get { return this.enabled && !this.destroyed && this.gameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Transform parent;

        /// <summary>
        /// The parent's rotation and scale are ignored here, while Unity also applies them to the
        /// world position.
        /// </summary>
        public Vector3 position
        {
            get { return this.parent == null ? this.localPosition : this.parent.position + this.localPosition; }
            set { this.localPosition = this.parent == null ? value : value - this.parent.position; }
        }

        /// <summary>
        /// Keeps localPosition, so the world position moves with the new parent, unlike Unity's
        /// SetParent(parent), which keeps the world position.
        /// </summary>
        public void SetParent(Transform parent)
        {
            this.parent = parent;
        }

        public void Translate(Vector3 translation)
        {
            this.localPosition = this.localPosition + translation;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material();
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Material : Object
    {
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material()
        {
        }

        public Material(Material source)
        {
            this.colors = new Dictionary<string, Color>(source.colors);
        }

        public void SetColor(string name, Color value)
        {
            this.colors[name] = value;
        }

        public Color GetColor(string name)
        {
            return this.colors.TryGetValue(name, out var color) ? color : new Color(0, 0, 0, 0);
        }
    }

    public class Rigidbody : Component
    {
    }

    /// <summary>
    /// A blank placeholder: no sound, only its name.
    /// </summary>
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool isPlaying;

        /// <summary>
        /// isPlaying stays true until Stop, unlike Unity, where it turns false once a non-looping
        /// clip has finished.
        /// </summary>
        public void Play()
        {
            this.isPlaying = true;
        }

        public void Stop()
        {
            this.isPlaying = false;
        }
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public class AndroidJavaObject
    {
    }

    public class WaitForSeconds
    {
        public WaitForSeconds(float seconds)
        {
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public static Vector3 one = new Vector3(1, 1, 1);

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return a + (b - a) * t;
        }
    }

    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y)
        {
            this.x = x;
            this.y = y;
            this.z = 0;
            this.w = 0;
        }
    }

    public struct Quaternion
    {
        public static Quaternion identity = new Quaternion();
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Vector4 v)
        {
            return new Color(v.x, v.y, v.z, v.w);
        }
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime;
    }

    public enum KeyCode
    {
        Escape
    }

    /// <summary>
    /// What the player does in the current frame: the start sets it.
    /// </summary>
    public static class Input
    {
        public static int touchCount;
        public static HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key)
        {
            return keysHeld.Contains(key);
        }
    }

    public static class Screen
    {
        public static int sleepTimeout;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    /// <summary>
    /// Values kept in a file under persistentDataPath, so they survive a restart as on a device.
    /// </summary>
    public static class PlayerPrefs
    {
        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        private static Dictionary<string, int> Load()
        {
            return File.Exists(FilePath) ? File.ReadAllLines(FilePath).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1])) : new Dictionary<string, int>();
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            var values = Load();
            values[key] = value;
            File.WriteAllLines(FilePath, values.Select(p => p.Key + "=" + p.Value));
        }
    }

    public static class Application
    {
        public static string persistentDataPath;
        public static bool isPlaying;

        /// <summary>
        /// Marks that the player should end: the start reads isPlaying.
        /// </summary>
        public static void Quit()
        {
            isPlaying = false;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Writes the message on a line of standard output, the game time in front.
        /// </summary>
        public static void Log(object message)
        {
            Console.WriteLine(Time.time.ToString("0.00") + " " + message);
        }
    }

    public static class Mathf
    {
        public static float Abs(float f)
        {
            return Math.Abs(f);
        }
    }

    public static class Random
    {
        private static System.Random random = new System.Random();

        /// <summary>
        /// maxInclusive is never returned, as NextDouble stays below 1, unlike Unity, whose float
        /// Range can return it.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
        }
    }

    /// <summary>
    /// The build's Resources folder, beside the program.
    /// </summary>
    public static class Resources
    {
        public static T[] LoadAll<T>(string path) where T : Object
        {
            return Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", path))
                .Select(f => (T)(Object)new TextAsset { name = Path.GetFileNameWithoutExtension(f), text = File.ReadAllText(f) })
                .ToArray();
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = string.Empty;
    }

    public class Toggle : MonoBehaviour
    {
        public bool isOn;
    }
}
