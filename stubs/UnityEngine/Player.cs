// Stand-in for Unity's engine (UnityEngine): the player loop, messages, Time and Application of a
// plain player running the launcher's scripts under Mono; not Unity.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    // The one world of this process. Every change to it takes the gate, which the loop holds while a
    // frame runs, so other threads wait for the frame's end.
    public static class Player
    {
        internal static readonly object gate = new object();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static bool started;
        internal static volatile bool quitRequested;
        private static int frame;
        private static readonly Stopwatch clock = new Stopwatch();
        private static readonly ConcurrentDictionary<string, MethodInfo> methods = new ConcurrentDictionary<string, MethodInfo>();

        private static double Now => clock.Elapsed.TotalSeconds;

        // Wakes what was made before, in the order components were added, then runs about 60 frames a
        // second until Application.Quit; then OnApplicationQuit and the scene unload.
        public static void Run()
        {
            lock (gate)
            {
                started = true;
                clock.Start();
                components.OfType<MonoBehaviour>().ToList().ForEach(Refresh);
            }
            PlayerConsole.Start();
            double last = Now;
            while (!quitRequested)
            {
                double frameStart = Now;
                lock (gate)
                {
                    Time.deltaTime = (float)(frameStart - last);
                    last = frameStart;
                    frame++;
                    PlayerConsole.RunPending();
                    Frame();
                }
                double rest = frameStart + 1.0 / 60 - Now;
                if (rest > 0 && !quitRequested)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(rest));
                }
            }
            lock (gate)
            {
                Live().ForEach(b => Send(b, "OnApplicationQuit"));
                objects.FindAll(go => !go.keptOnLoad && go.transform.parent == null).ForEach(DestroyObject);
            }
        }

        private static List<MonoBehaviour> Live() => components.OfType<MonoBehaviour>().Where(b => b.live).ToList();

        private static void Frame()
        {
            foreach (MonoBehaviour behaviour in Live())
            {
                if (behaviour.live && !behaviour.started)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in Live())
            {
                if (behaviour.live && behaviour.started)
                {
                    Send(behaviour, "Update");
                }
            }
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.stopped && frame >= coroutine.resumeFrame && Now >= coroutine.resumeTime)
                {
                    Step(coroutine);
                }
            }
            coroutines.RemoveAll(c => c.stopped);
        }

        // WaitForSeconds waits its time, anything else a frame; an exception ends the coroutine.
        internal static void Step(Coroutine coroutine)
        {
            try
            {
                coroutine.stopped = !coroutine.routine.MoveNext();
                WaitForSeconds wait = coroutine.stopped ? null : coroutine.routine.Current as WaitForSeconds;
                coroutine.resumeFrame = frame + 1;
                coroutine.resumeTime = wait != null ? Now + wait.seconds : 0;
            }
            catch (Exception e)
            {
                coroutine.stopped = true;
                Debug.LogError(e);
            }
        }

        // Awake once the object is active; OnEnable when it becomes live, OnDisable when no longer.
        internal static void Refresh(MonoBehaviour behaviour)
        {
            if (behaviour != null && started && behaviour.gameObject.activeInHierarchy)
            {
                Wake(behaviour);
            }
            if (behaviour != null && !(behaviour.enabled && behaviour.gameObject.activeInHierarchy))
            {
                Disable(behaviour);
            }
        }

        private static void Wake(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
            if (!behaviour.live && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.live = true;
                Send(behaviour, "OnEnable");
            }
        }

        internal static void Disable(MonoBehaviour behaviour)
        {
            if (behaviour != null && behaviour.live)
            {
                behaviour.live = false;
                Send(behaviour, "OnDisable");
            }
        }

        // A change that may make the object, with its active children, active or inactive in the hierarchy.
        internal static void Change(GameObject go, Action change)
        {
            lock (gate)
            {
                bool before = go.activeInHierarchy;
                change();
                if (before != go.activeInHierarchy)
                {
                    Propagate(go, !before);
                }
            }
        }

        private static void Propagate(GameObject go, bool nowActive)
        {
            foreach (MonoBehaviour behaviour in go.components.OfType<MonoBehaviour>().ToList())
            {
                Refresh(behaviour);
                if (!nowActive)
                {
                    behaviour.StopAllCoroutines();
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf && (!nowActive || child.gameObject.activeInHierarchy))
                {
                    Propagate(child.gameObject, nowActive);
                }
            }
        }

        internal static void DestroyObject(GameObject go)
        {
            go.SetActive(false);
            go.transform.children.ForEach(child => DestroyObject(child.gameObject));
            go.destroyed = true;
            objects.Remove(go);
            components.RemoveAll(go.components.Contains);
        }

        // Any visibility, on the type or a base.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            return methods.GetOrAdd(type.AssemblyQualifiedName + ":" + name, key =>
            {
                MethodInfo found = null;
                for (Type t = type; t != null && found == null; t = t.BaseType)
                {
                    found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                return found;
            });
        }

        internal static void Send(MonoBehaviour behaviour, string message)
        {
            try
            {
                FindMethod(behaviour.GetType(), message)?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Application
    {
        private static readonly string exe = typeof(Application).Assembly.Location;

        // The folder NAME_Data beside NAME.exe, the assembly that holds this stand-in.
        public static readonly string dataPath = Path.Combine(Path.GetDirectoryName(exe), Path.GetFileNameWithoutExtension(exe) + "_Data");

        public static readonly string streamingAssetsPath = Path.Combine(dataPath, "StreamingAssets");

        public static string version => typeof(Application).Assembly.GetName().Version.ToString(3);

        public static void OpenURL(string url)
        {
            PlayerConsole.WriteLine("OpenURL " + url);
        }

        // From any thread: the loop ends after this frame.
        public static void Quit()
        {
            Player.quitRequested = true;
        }
    }
}
