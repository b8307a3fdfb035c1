// Stand-in for Unity's player loop and object lifecycle: the host drives it with Step(deltaTime).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class StandInEngine
    {
        /// <summary>Builds scene N (its build index) when SceneManager loads it; it may set SceneName.</summary>
        public static Action<int> SceneBuilder;
        public static event Action BeforeUpdate, AfterFixedUpdate, EndOfFrame;
        /// <summary>Name of the active scene; reset to "Scene N" before the builder runs.</summary>
        public static string SceneName { get; set; } = "";
        public static bool HasQuit { get; private set; }

        internal static double timeD, unscaledD, fixedD;
        internal static bool inEndOfFrame;
        static bool inStep, quitRequested, loadingScene;
        static int sceneIndex = -1;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<ScriptableObject> scriptables = new List<ScriptableObject>();
        static readonly List<(Object obj, double at)> pendingDestroy = new List<(Object, double)>();
        static int pendingScene = -1;
        static AsyncOperation pendingOp;
        static GameObject assetRoot;

        internal static Scene ActiveScene => new Scene { index = sceneIndex, sceneName = SceneName };

        // Host: every prefab that NewPrefab has made, in order, so that a scene built anew can drop the prefabs of its last build.
        public static readonly List<GameObject> Prefabs = new List<GameObject>();

        /// <summary>A prefab: an active GameObject kept out of the scene (never awakened, not found by searches,
        /// kept across scene loads). Add its components after parenting its children under it.</summary>
        public static GameObject NewPrefab(string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(AssetRoot, false);
            Prefabs.Add(go);
            return go;
        }
        internal static Transform AssetRoot
        {
            get
            {
                if (assetRoot == null) assetRoot = new GameObject("[Assets]") { isAssetRoot = true, dontDestroyOnLoad = true };
                return assetRoot.transform;
            }
        }

        internal static void RemoveRef<T>(List<T> list, T item) where T : class
        {
            int i = list.FindIndex(e => ReferenceEquals(e, item));
            if (i >= 0) list.RemoveAt(i);
        }

        // ---- registry ----
        internal static void Register(GameObject go) => objects.Add(go);
        internal static List<GameObject> SceneObjects()
        {
            var list = new List<GameObject>(objects.Count);
            foreach (GameObject go in objects)
                if (!go.destroyed && !go.transform.root.gameObject.isAssetRoot) list.Add(go);
            return list;
        }
        internal static List<GameObject> AllObjects() => objects.FindAll(g => !g.destroyed);

        // ---- components and lifecycle ----
        internal static Component AddComponent(GameObject go, Type t)
        {
            if (!Object.IsAlive(go) || t == null) return null;
            if (t == typeof(Transform)) return go.transform;
            if (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract)
            {
                Debug.LogError("AddComponent: " + t.Name + " is not a component type");
                return null;
            }
            foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1 })
                    if (req != null && go.GetComponent(req) == null) AddComponent(go, req);
            if (t == typeof(RectTransform) && go.transform is RectTransform existing) return existing;
            Component c = CreateComponent(go, t);
            if (go.activeInHierarchy) Wake(c);
            return c;
        }

        internal static Component CreateComponent(GameObject go, Type t)
        {
            if (t == typeof(RectTransform))
            {
                var rt = (RectTransform)Activator.CreateInstance(t, true);
                Transform old = go.transform;
                rt.go = go;
                rt.TakeLinks(old);
                go.ReplaceTransform(rt);
                old.destroyed = true;
                return rt;
            }
            var c = (Component)Activator.CreateInstance(t, true);
            c.Attach(go);
            SerializedData.ApplyDefaults(c);
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            return c;
        }

        static bool IsEnabled(Component c) => !(c is Behaviour b) || b.enabledFlag;

        static void Wake(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Messages.Run(c, "Awake");
            }
            if (!c.destroyed && !c.enableCalled && IsEnabled(c) && c.go.activeInHierarchy)
            {
                c.enableCalled = true;
                Messages.Run(c, "OnEnable");
            }
        }

        internal static void Activate(GameObject go)
        {
            if (!go.activeSelfFlag || go.destroyed) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (!c.destroyed) Wake(c);
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (go.activeInHierarchy) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
                if (c.enableCalled && !c.destroyed)
                {
                    c.enableCalled = false;
                    Messages.Run(c, "OnDisable");
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelfFlag) Deactivate(child.gameObject);
        }

        internal static void EnableBehaviour(Behaviour b)
        {
            if (b.awoken && !b.enableCalled) { b.enableCalled = true; Messages.Run(b, "OnEnable"); }
        }
        internal static void DisableBehaviour(Behaviour b)
        {
            if (b.enableCalled) { b.enableCalled = false; Messages.Run(b, "OnDisable"); }
        }

        internal static void InitScriptableObject(ScriptableObject so)
        {
            scriptables.Add(so);
            Messages.Run(so, "Awake");
            Messages.Run(so, "OnEnable");
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object obj, float t) => pendingDestroy.Add((obj, timeD + Math.Max(0f, t)));

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy) Deactivate(go);
                    DestroyTree(go);
                    if (go.transform.parentTransform != null) RemoveRef(go.transform.parentTransform.children, go.transform);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c.enableCalled) { c.enableCalled = false; Messages.Run(c, "OnDisable"); }
                    FinishComponent(c);
                    RemoveRef(c.go.components, c);
                    break;
                case ScriptableObject so:
                    Messages.Run(so, "OnDisable");
                    Messages.Run(so, "OnDestroy");
                    so.destroyed = true;
                    RemoveRef(scriptables, so);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray()) FinishComponent(c);
            foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            go.destroyed = true;
        }

        static void FinishComponent(Component c)
        {
            if (c.destroyed) return;
            if (c.awoken && !(c is Transform)) Messages.Run(c, "OnDestroy");
            c.destroyed = true;
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                Invokes.Cancel(mb, null);
            }
        }

        // ---- scenes ----
        internal static AsyncOperation RequestScene(int index)
        {
            pendingOp = new AsyncOperation();
            pendingScene = index;
            // When no frame is running, the scene is built before this returns and the returned
            // operation is already done, whereas Unity's SceneManager.LoadScene finishes only in
            // the next frame. A request made during a Step waits until after that frame's
            // end-of-frame work and due destroys.
            if (!inStep && !loadingScene) LoadPendingScene();
            return pendingOp;
        }

        static void LoadPendingScene()
        {
            int index = pendingScene;
            AsyncOperation op = pendingOp;
            pendingScene = -1;
            foreach (GameObject go in SceneObjects())
                if (go.transform.parentTransform == null && !go.dontDestroyOnLoad) DestroyNow(go);
            sceneIndex = index;
            SceneName = "Scene " + index;
            loadingScene = true;
            try { SceneBuilder?.Invoke(index); }
            catch (Exception e) { Debug.LogException(e); }
            loadingScene = false;
            op.isDone = true;
        }

        // ---- the player loop ----
        public static void Step(float deltaTime)
        {
            if (HasQuit) return;
            inStep = true;
            try { RunFrame(deltaTime); }
            finally { inStep = false; }
            if (quitRequested) Quit();
        }

        static void RunFrame(float deltaTime)
        {
            float scaled = deltaTime * Time.timeScale;
            unscaledD += deltaTime;
            timeD += scaled;
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime = (float)unscaledD;
            // realtimeSinceStartup is the sum of the unscaled deltas passed to Step rather than
            // wall-clock time as in Unity, so it stands still between steps.
            Time.realtimeSinceStartup = (float)unscaledD;
            Time.frameCount++;
            SetFrameTime(scaled);

            RunStarts();
            double fdt = Math.Max(1e-4, Time.fixedDeltaTime);
            // Fixed steps catch up to scaled time with no cap on how many run in one frame: a Step
            // of 1 second at a fixedDeltaTime of 0.02 runs 50 FixedUpdate passes. Unity clamps
            // each frame's advance by Time.maximumDeltaTime.
            while (fixedD + fdt <= timeD + 1e-7)
            {
                fixedD += fdt;
                Time.time = (float)fixedD;
                Time.deltaTime = (float)fdt;
                ForEachBehaviour("FixedUpdate");
                Safe(AfterFixedUpdate);
                Coroutines.Run(Coroutines.Phase.Fixed);
            }
            SetFrameTime(scaled);

            Safe(BeforeUpdate);
            RunStarts();
            ForEachBehaviour("Update");
            Invokes.Run();
            Coroutines.Run(Coroutines.Phase.Frame);
            ForEachBehaviour("LateUpdate");
            inEndOfFrame = true;
            Coroutines.Run(Coroutines.Phase.EndOfFrame);
            Safe(EndOfFrame);
            inEndOfFrame = false;

            var due = pendingDestroy.FindAll(p => p.at <= timeD);
            pendingDestroy.RemoveAll(p => p.at <= timeD);
            foreach (var p in due) DestroyNow(p.obj);
            if (pendingScene >= 0) LoadPendingScene();
            Sweep();
        }

        // Destroyed objects leave the registry here, once a frame, rather than one by one as they go.
        static void Sweep()
        {
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        static void SetFrameTime(float scaled)
        {
            Time.time = (float)timeD;
            Time.deltaTime = scaled;
        }

        static void Safe(Action a)
        {
            if (a == null) return;
            foreach (Action d in a.GetInvocationList())
                try { d(); } catch (Exception e) { Debug.LogException(e); }
        }

        // Behaviours added while a pass runs wait for the next pass; destroyed ones stay listed until the frame's sweep.
        static void RunStarts()
        {
            for (int i = 0, count = behaviours.Count; i < count; i++)
            {
                MonoBehaviour mb = behaviours[i];
                if (mb.started || !mb.awoken || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                Messages.Run(mb, "Start");
            }
        }

        static void ForEachBehaviour(string message)
        {
            for (int i = 0, count = behaviours.Count; i < count; i++)
            {
                MonoBehaviour mb = behaviours[i];
                if (!mb.started || !mb.isActiveAndEnabled) continue;
                MethodInfo m = Messages.Find(mb.GetType(), message, 0);
                if (m != null) Messages.Call(mb, m, null);
            }
        }

        /// <summary>Runs OnApplicationQuit, saves PlayerPrefs and destroys every object, as quitting the player does.</summary>
        public static void Quit()
        {
            if (HasQuit) return;
            if (inStep) { quitRequested = true; return; }
            HasQuit = true;
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.awoken && !mb.destroyed) Messages.Run(mb, "OnApplicationQuit");
            try { PlayerPrefs.Save(); } catch (Exception e) { Debug.LogException(e); }
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parentTransform == null) DestroyNow(go);
        }
    }

    // Finds messages (Awake, Update, OnTriggerEnter...) by name, private and inherited included, cached per type.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (cache.TryGetValue(key, out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object) && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(flags))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argCount) { found = m; break; }
            cache[key] = found;
            return found;
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        // Calls a message with no argument; a message written as a coroutine is started as one.
        internal static void Run(Object target, string name)
        {
            MethodInfo m = Find(target.GetType(), name, 0);
            if (m == null) return;
            object r = Call(target, m, null);
            if (r is IEnumerator e && target is MonoBehaviour mb) Coroutines.Start(mb, e);
        }

        internal static bool Send(MonoBehaviour mb, string name, object arg)
        {
            MethodInfo m = Find(mb.GetType(), name, 1);
            object[] args = null;
            if (m != null && (arg == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(arg)))
                args = new[] { arg };
            else m = Find(mb.GetType(), name, 0);
            if (m == null) return false;
            object r = Call(mb, m, args);
            if (r is IEnumerator e) Coroutines.Start(mb, e);
            return true;
        }
    }
}
