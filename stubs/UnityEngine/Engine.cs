// Stand-in for Unity's player loop: the start program calls Engine.Frame; this runs Awake/OnEnable/Start/Update,
// coroutines, Invoke, 2D trigger messages, deferred Destroy and scene loads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly List<GameObject> Objects = new();
        private static readonly List<Object> DestroyQueue = new();
        private static readonly List<(MonoBehaviour target, string method, float left)> Invokes = new();
        private static readonly HashSet<(Collider2D, Collider2D)> Touching = new();
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new();
        private static readonly Dictionary<(Type, string), Action<MonoBehaviour>> FrameCalls = new();
        private static readonly Dictionary<int, Action> Scenes = new();
        private static int? _sceneToLoad;
        private static bool _quitSent;

        /// <summary>While true, new GameObjects are assets (prefabs): outside the scene, never awoken or updated.</summary>
        public static bool CreatingAssets { get; set; }

        public static bool QuitRequested { get; internal set; }

        /// <summary>Frames run since the scene was built.</summary>
        public static int FrameCount { get; private set; }

        public static IReadOnlyList<GameObject> SceneObjects => Objects;

        public static void RegisterScene(int buildIndex, Action build) => Scenes[buildIndex] = build;

        public static void LoadScene(int buildIndex)
        {
            Unload();
            QuitRequested = _quitSent = false;
            Scenes[buildIndex]();
        }

        internal static void RequestSceneLoad(int buildIndex) => _sceneToLoad = buildIndex;

        internal static void RequestQuit() => QuitRequested = true;

        /// <summary>The application quits: OnApplicationQuit goes to every live script, once.</summary>
        public static void Quit()
        {
            QuitRequested = true;
            if (_quitSent) return;
            _quitSent = true;
            foreach (var b in Behaviours())
                if (Live(b)) Call(b, "OnApplicationQuit");
        }

        /// <summary>Destroys every scene object (OnDisable, OnDestroy) and clears the loop's state.</summary>
        public static void Unload()
        {
            foreach (var go in Objects.ToArray().Where(o => o.transform.parent == null)) DestroyNow(go);
            Objects.Clear();
            DestroyQueue.Clear();
            Invokes.Clear();
            Touching.Clear();
            FrameCount = 0;
            // Unity keeps timeScale across scene loads; this stub resets it to 1.
            Time.timeScale = 1;
        }

        internal static void Register(GameObject go) => Objects.Add(go);

        /// <summary>One frame of <paramref name="step"/> unscaled seconds.</summary>
        public static void Frame(float step)
        {
            Time.unscaledDeltaTime = step;
            Time.deltaTime = step * Time.timeScale;
            Time.time += Time.deltaTime;
            FrameCount++;
            var behaviours = Behaviours();
            foreach (var b in behaviours)
            {
                if (b.started || !Live(b)) continue;
                b.started = true;
                Call(b, "Start");
            }
            foreach (var b in behaviours)
                if (b.started && Live(b)) Call(b, "Update");
            RunInvokes();
            foreach (var b in behaviours)
            {
                // A disabled script's coroutines pause here; Unity keeps running them until the
                // object is deactivated or destroyed.
                if (b.coroutines.Count == 0 || !Live(b)) continue;
                foreach (var c in b.coroutines.ToArray()) c.Tick();
            }
            foreach (var b in behaviours)
                if (b.started && Live(b)) Call(b, "LateUpdate");
            // Trigger messages arrive here after LateUpdate, whereas Unity sends them in the
            // physics step before Update.
            Physics2D.Step(Touching);
            FlushDestroyed();
            if (QuitRequested) Quit();
            if (_sceneToLoad is { } index)
            {
                _sceneToLoad = null;
                LoadScene(index);
            }
        }

        private static bool Live(MonoBehaviour b) => !b.destroyed && b.m_Enabled && b.gameObjectValue.activeInHierarchy;

        private static List<MonoBehaviour> Behaviours()
        {
            var behaviours = new List<MonoBehaviour>(Objects.Count * 4);
            foreach (var o in Objects)
            {
                if (o.destroyed) continue;
                foreach (var c in o.components)
                    if (c is MonoBehaviour b)
                        behaviours.Add(b);
            }
            return behaviours;
        }

        internal static IEnumerable<T> Live<T>() where T : Behaviour =>
            Objects.Where(o => !o.destroyed && o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).Where(c => c.m_Enabled);

        private static void RunInvokes()
        {
            for (var i = 0; i < Invokes.Count; i++)
            {
                var (target, method, left) = Invokes[i];
                Invokes[i] = (target, method, left - Time.deltaTime);
            }
            var due = Invokes.Where(x => x.left <= 0).ToList();
            Invokes.RemoveAll(x => x.left <= 0);
            foreach (var (target, method, _) in due)
                if (target != null) Call(target, method);
        }

        internal static void ScheduleInvoke(MonoBehaviour target, string method, float time) => Invokes.Add((target, method, time));

        /// <summary>Runs Awake (once) and OnEnable on the active components of a newly active hierarchy.</summary>
        internal static void Awaken(GameObject go)
        {
            if (go.isAsset || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray()) Awaken(c);
            foreach (var child in go.transform.children.ToArray()) Awaken(child.gameObject);
        }

        internal static void Awaken(Component c)
        {
            if (c is not MonoBehaviour b || b.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            if (b.m_Enabled && !b.destroyed && b.gameObjectValue.activeInHierarchy) Call(b, "OnEnable");
        }

        internal static void Enable(Behaviour c)
        {
            if (c is MonoBehaviour b)
            {
                if (!b.awoken) Awaken(b);
                else Call(b, "OnEnable");
            }
        }

        internal static void Disable(Behaviour c)
        {
            if (c is MonoBehaviour b) Call(b, "OnDisable");
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour b)
                {
                    b.StopAllCoroutines();
                    if (b.awoken && b.m_Enabled) Call(b, "OnDisable");
                }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        internal static void QueueDestroy(Object obj)
        {
            // Unity logs an error and keeps a prefab asset; here it and any ScriptableObject are
            // marked destroyed at once, with no OnDestroy.
            if (obj is GameObject { isAsset: true } || obj is Component { gameObjectValue.isAsset: true } || obj is ScriptableObject)
            {
                obj.destroyed = true;
                return;
            }
            if (!DestroyQueue.Contains(obj)) DestroyQueue.Add(obj);
        }

        private static void FlushDestroyed()
        {
            while (DestroyQueue.Count > 0)
            {
                var batch = DestroyQueue.ToArray();
                DestroyQueue.Clear();
                foreach (var obj in batch) DestroyNow(obj);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                foreach (var c in go.components.ToArray()) DestroyComponent(c);
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
                Objects.Remove(go);
                return;
            }
            if (obj is Component component)
            {
                if (component is MonoBehaviour b && b.awoken && b.m_Enabled && b.gameObjectValue.activeInHierarchy)
                {
                    b.StopAllCoroutines();
                    Call(b, "OnDisable");
                }
                DestroyComponent(component);
                component.gameObjectValue.components.Remove(component);
                return;
            }
            obj.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour { awoken: true } b) Call(b, "OnDestroy");
            c.destroyed = true;
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (Methods.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
            return Methods[(type, name)] = found;
        }

        /// <summary>The messages sent every frame, as compiled calls (null when the script has no such method).</summary>
        private static Action<MonoBehaviour> FrameCall(Type type, string name)
        {
            if (FrameCalls.TryGetValue((type, name), out var call)) return call;
            var method = FindMethod(type, name);
            if (method != null && method.GetParameters().Length == 0 && method.ReturnType == typeof(void))
            {
                var target = System.Linq.Expressions.Expression.Parameter(typeof(MonoBehaviour));
                call = System.Linq.Expressions.Expression.Lambda<Action<MonoBehaviour>>(
                    System.Linq.Expressions.Expression.Call(System.Linq.Expressions.Expression.Convert(target, type), method), target).Compile();
            }
            return FrameCalls[(type, name)] = call;
        }

        /// <summary>Sends a message as Unity does: the named method, if the script has one; exceptions are logged, not thrown.</summary>
        internal static void Call(MonoBehaviour target, string name, object argument = null)
        {
            if (name is "Update" or "LateUpdate")
            {
                var call = FrameCall(target.GetType(), name);
                if (call == null) return;
                try
                {
                    call(target);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                return;
            }
            var method = FindMethod(target.GetType(), name);
            if (method == null) return;
            try
            {
                var result = method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { argument });
                if (result is System.Collections.IEnumerator routine && name == "Start") target.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}
