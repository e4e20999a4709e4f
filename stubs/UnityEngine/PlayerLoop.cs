// Stand-in for Unity's player loop and scene loading: builds the registered scenes, sends their messages and runs coroutines, one frame at a time.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine {
    public static class PlayerLoop {
        class Routine {
            public IEnumerator body;
            public Func<bool> ready;
            public bool endOfFrame;
        }

        class LoopContext : SynchronizationContext {
            public override void Post(SendOrPostCallback d, object state) {
                PlayerLoop.Post(() => d(state));
            }
        }

        public static readonly List<GameObject> objects = new List<GameObject>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        internal static int pendingScene = -1;
        internal static volatile bool quitting;

        static IEnumerable<MonoBehaviour> Behaviours() {
            return objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
        }

        // Runs frames until Application.Quit, on the calling thread.
        public static void Run() {
            SynchronizationContext.SetSynchronizationContext(new LoopContext());
            quitting = false;
            while (true) {
                float frameStart = Time.realtimeSinceStartup;
                if (quitting || pendingScene >= 0) Unload();
                if (quitting) break;
                if (pendingScene >= 0) Build();
                Frame();
                float frameTime = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
                int wait = (int)((frameStart + frameTime - Time.realtimeSinceStartup) * 1000);
                if (wait > 0) Thread.Sleep(wait);
            }
            posted.Clear();
        }

        // Runs the action on the loop's thread in the next frame, after Start and before Update.
        public static void Post(Action action) {
            posted.Enqueue(action);
        }

        public static void Focus(bool hasFocus) {
            foreach (MonoBehaviour b in Behaviours()) Send(b, "OnApplicationFocus", hasFocus);
        }

        internal static void StartCoroutine(IEnumerator body) {
            Routine r = new Routine { body = body };
            routines.Add(r);
            Advance(r);
        }

        static void Build() {
            int index = pendingScene;
            pendingScene = -1;
            SceneManagement.SceneManager.scenes[index]();
            foreach (MonoBehaviour b in Behaviours()) {
                Send(b, "Awake");
                Send(b, "OnEnable");
            }
        }

        static void Unload() {
            foreach (MonoBehaviour b in Behaviours()) {
                Send(b, "OnDisable");
                Send(b, "OnDestroy");
            }
            foreach (GameObject o in objects) {
                o.destroyed = true;
                o.components.ForEach(c => c.destroyed = true);
            }
            objects.Clear();
            started.Clear();
            routines.Clear();
        }

        static void Frame() {
            foreach (MonoBehaviour b in Behaviours()) {
                if (started.Add(b)) Send(b, "Start");
            }
            while (posted.TryDequeue(out Action action)) {
                try { action(); } catch (Exception e) { Log(e); }
            }
            foreach (MonoBehaviour b in Behaviours()) Send(b, "Update");
            Step(false);
            Step(true);
        }

        static void Step(bool endOfFrame) {
            foreach (Routine r in routines.ToList()) {
                if (r.endOfFrame == endOfFrame && r.ready()) Advance(r);
            }
        }

        static void Advance(Routine r) {
            try {
                if (r.body.MoveNext()) {
                    Wait(r, r.body.Current);
                    return;
                }
            } catch (Exception e) {
                Log(e);
            }
            routines.Remove(r);
        }

        static void Wait(Routine r, object instruction) {
            r.endOfFrame = instruction is WaitForEndOfFrame;
            // Here WaitForSeconds counts real seconds, the same as WaitForSecondsRealtime, while
            // Unity's WaitForSeconds counts scaled time. With no time scale in this stub, the two
            // wait alike.
            float until = Time.realtimeSinceStartup + (instruction is WaitForSeconds w ? w.seconds : 0);
            AsyncOperation op = instruction as AsyncOperation;
            r.ready = () => op != null ? op.isDone : Time.realtimeSinceStartup >= until;
        }

        static void Send(MonoBehaviour b, string message, params object[] args) {
            MethodInfo m = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try { m?.Invoke(b, args); } catch (Exception e) { Log(e); }
        }

        static void Log(Exception e) {
            Debug.LogException(e is TargetInvocationException t ? t.InnerException : e);
        }
    }
}

namespace UnityEngine.SceneManagement {
    public static class SceneManager {
        // The start registers each scene's builder under its build index.
        public static readonly List<Action> scenes = new List<Action>();

        public static void LoadScene(int sceneBuildIndex) {
            PlayerLoop.pendingScene = sceneBuildIndex;
        }
    }
}
