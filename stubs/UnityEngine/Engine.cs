// Stand-in for the Unity engine: the frame loop, scene loading, coroutines, time, keyboard input,
// logging and the application. The example registers the scenes and drives the loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Runs the frames and holds the registry of scene builders.
    /// </summary>
    public static class Engine
    {
        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public int resumeFrame;
            public float resumeTime;
        }

        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static List<Routine> routines = new List<Routine>();
        static int frame;
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<GameObject> destroyQueue = new List<GameObject>();
        internal static readonly List<AsyncOperation> loads = new List<AsyncOperation>();
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static string sceneToLoad;
        internal static int holdAwake;

        public static string SceneName { get; private set; }

        public static void AddScene(string name, Action build)
        {
            scenes[name] = build;
        }

        /// <summary>
        /// The key reads as pressed and released during the next frame.
        /// </summary>
        public static void PressKey(KeyCode key)
        {
            keys.Add(key);
        }

        /// <summary>
        /// Loads the first scene, then runs about 60 frames a second; beforeFrame starts each one.
        /// </summary>
        public static void Run(string firstScene, Action beforeFrame)
        {
            Load(firstScene);
            while (true)
            {
                float now = (float)clock.Elapsed.TotalSeconds;
                Time.deltaTime = now - Time.time;
                Time.time = now;
                frame++;
                Guard(beforeFrame);
                foreach (GameObject go in ActiveObjects())
                    foreach (Component component in go.components.ToArray())
                        if (component.awoken && go.activeInHierarchy)
                        {
                            if (!component.started)
                            {
                                component.started = true;
                                Call(component, "Start");
                            }
                            // Only Start and Update are called each frame, unlike Unity, which
                            // also calls OnEnable, OnDisable, FixedUpdate and LateUpdate.
                            Call(component, "Update");
                        }
                keys.Clear();
                List<Routine> due = routines;
                routines = new List<Routine>();
                foreach (Routine routine in due)
                {
                    if (routine.resumeFrame > frame || routine.resumeTime > now)
                        routines.Add(routine);
                    else
                        Step(routine);
                }
                EndOfFrame();
                int rest = (int)((now + 1 / 60f - clock.Elapsed.TotalSeconds) * 1000);
                if (rest > 0)
                    Thread.Sleep(rest);
            }
        }

        static void EndOfFrame()
        {
            Flush();
            string next = sceneToLoad;
            sceneToLoad = null;
            AsyncOperation ready = loads.Find(load => load.allowSceneActivation);
            if (next == null && ready != null)
            {
                loads.Remove(ready);
                ready.isDone = true;
                next = ready.scene;
            }
            if (next != null)
            {
                Load(next);
                Flush();
            }
        }

        static void Flush()
        {
            while (destroyQueue.Count > 0)
            {
                Remove(destroyQueue[0]);
                destroyQueue.RemoveAt(0);
            }
        }

        /// <summary>
        /// Destroys every object that DontDestroyOnLoad does not keep, builds the scene and wakes it.
        /// </summary>
        static void Load(string name)
        {
            Action build;
            if (!scenes.TryGetValue(name, out build))
            {
                Debug.Log("Scene '" + name + "' is not registered");
                return;
            }
            foreach (Transform root in roots.ToArray())
                if (!root.gameObject.keep)
                    Remove(root.gameObject);
            SceneName = name;
            holdAwake++;
            Guard(build);
            holdAwake--;
            foreach (Transform root in roots.ToArray())
                Wake(root.gameObject);
        }

        internal static void Remove(GameObject go)
        {
            if (go.destroyed)
                return;
            Transform parent = go.transform.parent;
            (parent == null ? roots : parent.children).Remove(go.transform);
            foreach (GameObject part in Tree(go.transform, false))
            {
                foreach (Component component in part.components)
                {
                    if (component.awoken)
                        Call(component, "OnDestroy");
                    component.destroyed = true;
                }
                part.destroyed = true;
            }
        }

        /// <summary>
        /// Calls Awake once on each component of the active part of the tree, unless a scene or a
        /// clone is still being put together.
        /// </summary>
        internal static void Wake(GameObject go)
        {
            if (holdAwake > 0)
                return;
            foreach (GameObject part in Tree(go.transform, true))
                foreach (Component component in part.components.ToArray())
                    if (!component.awoken)
                    {
                        component.awoken = true;
                        Call(component, "Awake");
                    }
        }

        internal static void Step(Routine routine)
        {
            // A routine keeps running while its owner is inactive, unlike Unity, which stops a
            // behaviour's coroutines when its object is deactivated.
            if (routine.owner.destroyed)
                return;
            try
            {
                if (!routine.body.MoveNext())
                    return;
            }
            catch (Exception e)
            {
                Debug.Log(e);
                return;
            }
            WaitForSeconds wait = routine.body.Current as WaitForSeconds;
            routine.resumeFrame = frame + 1;
            routine.resumeTime = wait == null ? 0 : Time.time + wait.seconds;
            routines.Add(routine);
        }

        /// <summary>
        /// The object and its children depth first, as a snapshot; with activeOnly, only the
        /// objects active in the hierarchy.
        /// </summary>
        internal static List<GameObject> Tree(Transform top, bool activeOnly)
        {
            List<GameObject> found = new List<GameObject>();
            if (!activeOnly || top.gameObject.activeInHierarchy)
                Collect(top, activeOnly, found);
            return found;
        }

        static void Collect(Transform node, bool activeOnly, List<GameObject> found)
        {
            found.Add(node.gameObject);
            foreach (Transform child in node.children)
                if (!activeOnly || child.gameObject.activeSelf)
                    Collect(child, activeOnly, found);
        }

        public static List<GameObject> ActiveObjects()
        {
            List<GameObject> found = new List<GameObject>();
            foreach (Transform root in roots.ToArray())
                found.AddRange(Tree(root, true));
            return found;
        }

        static void Call(Component component, string method)
        {
            MethodInfo info = component.GetType().GetMethod(method,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, Type.EmptyTypes, null);
            if (info == null)
                return;
            try
            {
                info.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }

        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        }
    }

    public class AsyncOperation
    {
        internal string scene;
        public bool allowSceneActivation = true;
        public bool isDone { get; internal set; }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }

        public static float unscaledDeltaTime
        {
            get { return deltaTime; }
        }
    }

    public enum KeyCode
    {
        Return = 13,
        Escape = 27,
        Space = 32
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return Engine.keys.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            // In Unity GetKeyUp is true only in the frame the key is let go; here it is true in
            // the same frame as GetKeyDown.
            return Engine.keys.Contains(key);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Application
    {
        /// <summary>
        /// A folder under the user's home, made on first use.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                // The path is fixed under HOME, unlike Unity, which builds it from the company and
                // product names set for the project.
                string path = Path.Combine(Environment.GetEnvironmentVariable("HOME"),
                    ".config", "unity3d", "quiz");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Destroys every object, so each OnDestroy runs, and ends the process.
        /// </summary>
        public static void Quit()
        {
            foreach (Transform root in Engine.roots.ToArray())
                Engine.Remove(root.gameObject);
            Environment.Exit(0);
        }
    }

    public static class Mathf
    {
        public static float Max(float a, float b)
        {
            return Math.Max(a, b);
        }

        public static float Min(float a, float b)
        {
            return Math.Min(a, b);
        }

        public static int CeilToInt(float f)
        {
            return (int)Math.Ceiling(f);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// Loads at the end of the frame.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            Engine.sceneToLoad = sceneName;
        }

        /// <summary>
        /// The scene is activated at the end of the first frame that allows it.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            AsyncOperation load = new AsyncOperation { scene = sceneName };
            Engine.loads.Add(load);
            return load;
        }
    }
}
