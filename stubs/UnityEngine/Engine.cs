// Stand-in for the Unity engine's core types: objects, components, logging, application and time; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine {
    public class Object {
        internal bool destroyed;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) {
            return ReferenceEquals(a, b) || (a is null || a.destroyed) && (b is null || b.destroyed);
        }
        public static bool operator !=(Object a, Object b) {
            return !(a == b);
        }
        public override bool Equals(object other) {
            return base.Equals(other);
        }
        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }

    public class ScriptableObject : Object { }

    public class Sprite : Object { }

    public class GameObject : Object {
        public string name;
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name) {
            this.name = name;
            transform = AddComponent<Transform>();
            PlayerLoop.objects.Add(this);
        }

        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// This stub only records the flag. In Unity, deactivating an object also stops its
        /// behaviours, while this loop keeps sending them Update.
        /// </summary>
        public void SetActive(bool value) {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new() {
            T c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>() {
            T c = GetComponent<T>();
            foreach (Transform child in transform.children) {
                if (c == null) c = child.gameObject.GetComponentInChildren<T>();
            }
            return c;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>() {
            return gameObject.GetComponentInChildren<T>();
        }
    }

    public class Transform : Component {
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// This stub adds the transform to the new parent's children without leaving an earlier
        /// parent, and keeps no parent link. Unity moves the transform to the new parent.
        /// </summary>
        public void SetParent(Transform parent) {
            parent.children.Add(this);
        }

        public Transform Find(string name) {
            return children.FirstOrDefault(c => c.gameObject.name == name);
        }
    }

    public class MonoBehaviour : Component {
        public static void print(object message) {
            Debug.Log(message);
        }

        /// <summary>
        /// In this stub the routine is not tied to its behaviour, and only a scene load or a quit
        /// ends it early. Unity stops it when the behaviour is destroyed or its object deactivated.
        /// </summary>
        public void StartCoroutine(System.Collections.IEnumerator routine) {
            PlayerLoop.StartCoroutine(routine);
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug {
        public static void Log(object message) {
            Write(message + "", "", LogType.Log);
        }

        public static void LogException(Exception exception) {
            Write(exception.GetType().Name + ": " + exception.Message, exception.StackTrace, LogType.Exception);
        }

        static void Write(string condition, string stackTrace, LogType type) {
            Console.WriteLine(type == LogType.Log ? condition : condition + "\n" + stackTrace);
            Application.logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    public static class Application {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static LogCallback logMessageReceived;

        public static int targetFrameRate = -1;
        public static readonly bool isEditor = false;
        public static readonly string dataPath = AppContext.BaseDirectory.TrimEnd('/');
        public static readonly string version = typeof(Application).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;

        public static void Quit() {
            PlayerLoop.quitting = true;
        }
    }

    public static class SystemInfo {
        public static string operatingSystem = RuntimeInformation.OSDescription + (Environment.Is64BitOperatingSystem ? " 64bit" : "");
    }

    public static class Time {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
    }

    public static class Mathf {
        public static int RoundToInt(float f) {
            return (int)Math.Round(f);
        }
    }

    public struct Color {
        public float r, g, b, a;
        public static readonly Color white = new Color(1, 1, 1);

        public Color(float r, float g, float b, float a = 1) {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }
    }

    public struct ColorBlock {
        public Color normalColor;
    }

    public class WaitForSeconds {
        public readonly float seconds;

        public WaitForSeconds(float seconds) {
            this.seconds = seconds;
        }
    }

    public class WaitForSecondsRealtime : WaitForSeconds {
        public WaitForSecondsRealtime(float seconds) : base(seconds) { }
    }

    public class WaitForEndOfFrame { }

    public class AsyncOperation {
        public volatile bool isDone;
    }

    public class HeaderAttribute : Attribute {
        public HeaderAttribute(string header) { }
    }

    public class SerializeField : Attribute { }

    public class CreateAssetMenuAttribute : Attribute {
        public string fileName, menuName;
        public int order;
    }
}
