// Stand-in for the Unity engine (UnityEngine), which cannot be had here. It holds only the members that
// the plug-in, its example and its tests call; StandInLoop.Tick plays the engine's frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static readonly MethodInfo s_memberwiseClone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public string name { get; set; }

        public static T Instantiate<T>(T original) where T : Object => (T)original.CloneObject();

        /// <summary>
        /// Destroys at once in this stub; Unity puts actual destruction off until after the current
        /// frame's Update loop.
        /// </summary>
        public static void Destroy(Object obj) => obj?.DestroyObject();

        /// <summary>
        /// Does nothing here, as the stub has no scenes; in Unity the object survives scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T[] FindObjectsOfType<T>() where T : Object => StandInLoop.Live.OfType<T>().ToArray();

        internal virtual Object CloneObject() => (Object)Copy(this);

        internal virtual void DestroyObject() { }

        /// <summary>Copies an object as Unity's serializer does: fields holding [Serializable] plain classes
        /// of the game are copied too, references to engine objects are shared.</summary>
        internal static object Copy(object source)
        {
            object copy = s_memberwiseClone.Invoke(source, null);
            for (Type t = source.GetType(); t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.FieldType.IsClass && f.FieldType.IsDefined(typeof(SerializableAttribute), false) && f.FieldType.Assembly != typeof(object).Assembly &&
                        f.GetValue(source) is object value)
                    {
                        f.SetValue(copy, Copy(value));
                    }
                }
            }
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> m_components = new List<Component>();

        public GameObject(string name) { this.name = name; }

        public Transform transform { get; } = new Transform();

        public T AddComponent<T>() where T : Component => (T)Attach(Activator.CreateInstance<T>());

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Looks only at the object itself in this stub; Unity also searches its children.
        /// </summary>
        public T GetComponentInChildren<T>() => GetComponent<T>();

        internal void Remove(Component component) => m_components.Remove(component);

        private Component Attach(Component component)
        {
            component.gameObject = this;
            m_components.Add(component);
            StandInLoop.Live.Add(component);
            StandInLoop.Call(component, "Awake");
            return component;
        }

        internal override Object CloneObject()
        {
            var clone = new GameObject(name + "(Clone)");
            clone.transform.position = transform.position;
            foreach (Component component in m_components) clone.Attach((Component)Copy(component));
            return clone;
        }

        internal override void DestroyObject()
        {
            foreach (Component component in m_components.ToArray()) component.DestroyObject();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal override void DestroyObject()
        {
            if (!StandInLoop.Live.Remove(this)) return;
            gameObject.Remove(this);
            StandInLoop.Call(this, "OnDestroy");
        }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Only queues the routine here, so its first step waits for the next Tick and yielded
        /// values are ignored; Unity runs it at once up to the first yield and honours what it
        /// yields.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => StandInLoop.Routines.Add((this, routine));
    }

    public class ScriptableObject : Object { }

    public class Transform
    {
        public Vector3 position;
    }

    public class Light : Component
    {
        public float range = 10f;
        public float intensity = 1f;
    }

    public class AudioClip : Object { }

    public enum AudioType { MPEG, WAV }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;

        public bool isPlaying { get; private set; }

        /// <summary>
        /// Stays playing until Stop in this stub; in Unity isPlaying turns false when a non-looping
        /// clip ends.
        /// </summary>
        public void Play() => isPlaying = clip != null;

        public void Stop() => isPlaying = false;
    }

    public class AsyncOperation { }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static float Distance(Vector3 a, Vector3 b) =>
            (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);

        public static float InverseLerp(float a, float b, float value) => a == b ? 0f : Math.Clamp((value - a) / (b - a), 0f, 1f);

        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    /// <summary>The engine's frame: Update on every live MonoBehaviour, then one step of each coroutine.</summary>
    public static class StandInLoop
    {
        internal static readonly List<Component> Live = new List<Component>();
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine)> Routines = new List<(MonoBehaviour, IEnumerator)>();

        public static void Tick(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            foreach (Component component in Live.ToArray())
            {
                // Start is never called in this stub; Unity calls it once before a behaviour's
                // first Update.
                if (component is MonoBehaviour && Live.Contains(component)) Call(component, "Update");
            }
            foreach (var entry in Routines.ToArray())
            {
                if (!Live.Contains(entry.owner) || !entry.routine.MoveNext()) Routines.Remove(entry);
            }
        }

        /// <summary>Runs a message such as Awake, at any access level, declared on the type or a base type.</summary>
        internal static void Call(object target, string message)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;
                try { method.Invoke(target, null); }
                catch (TargetInvocationException e) { Console.WriteLine(e.InnerException); }
                return;
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        internal string m_uri;
        internal AudioType m_audioType;
        internal AudioClip m_clip;

        public Result result { get; private set; }

        public string error { get; private set; }

        /// <summary>Reads a file:// address whole; a missing file, an empty one or a WAV without its RIFF
        /// header is an error.</summary>
        public AsyncOperation SendWebRequest()
        {
            // Finishes before returning in this stub; in Unity the request completes in the
            // background.
            string path = m_uri.StartsWith("file://") ? m_uri.Substring("file://".Length) : m_uri;
            byte[] data = File.Exists(path) ? File.ReadAllBytes(path) : null;
            if (data == null)
            {
                (result, error) = (Result.ConnectionError, "Cannot connect to destination host");
            }
            else if (data.Length == 0 || (m_audioType == AudioType.WAV && !(data.Length >= 4 && data[0] == 'R' && data[1] == 'I' && data[2] == 'F' && data[3] == 'F')))
            {
                (result, error) = (Result.DataProcessingError, "Unable to decode audio data");
            }
            else
            {
                result = Result.Success;
                m_clip = new AudioClip { name = Path.GetFileName(path) };
            }
            return new AsyncOperation();
        }

        public void Dispose() { }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest { m_uri = uri, m_audioType = audioType };
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www) => www.m_clip;
    }
}
