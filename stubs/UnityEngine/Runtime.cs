// The engine's part of the Unity stand-in: the scene registry, the frame loop that sends Unity's
// messages in Unity's order (Awake/OnEnable on activation, Start before the first update,
// FixedUpdate on a fixed step, Update, coroutines, LateUpdate, OnPostRender, end of frame,
// destruction, level loads), and coroutine scheduling. The host drives it with Frame().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static class Runtime
    {
        class Messages
        {
            public MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy, OnPostRender, OnLevelWasLoaded;
        }

        static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();
        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
        static readonly List<GameObject> sceneObjects = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static string pendingLevel;
        static float fixedAccumulator;

        /// <summary>Objects created while this is set are assets (prefabs): no scene, no messages.</summary>
        public static bool BuildingAssets;
        /// <summary>Builds the named scene's objects; set by the host.</summary>
        public static Action<string> SceneBuilder;
        /// <summary>Run each frame before and after the Update pass (input and tween plugins).</summary>
        public static event Action BeforeUpdate, AfterUpdate;
        /// <summary>Run by Reset, for the plugins to drop their state.</summary>
        public static event Action Resetting;
        /// <summary>Every exception a script threw, as Unity would have logged it.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        // ---------- registry ----------

        internal static List<GameObject> building;

        internal static void Register(GameObject go) { sceneObjects.Add(go); }

        /// <summary>Builds prefabs and other assets: objects made here never join a scene.</summary>
        public static void BuildAssets(Action build)
        {
            bool was = BuildingAssets;
            List<GameObject> outer = building;
            BuildingAssets = true;
            building = null;
            try { build(); }
            finally { BuildingAssets = was; building = outer; }
        }

        /// <summary>Builds scene objects the way a scene file loads: every object exists before
        /// the first Awake, then the roots are activated in the order they were made.</summary>
        public static void BuildScene(Action build)
        {
            bool was = BuildingAssets;
            List<GameObject> made = new List<GameObject>();
            BuildingAssets = true;
            building = made;
            try { build(); }
            finally { BuildingAssets = was; building = null; }
            List<GameObject> adopted = made.FindAll(g => !g.isDestroyed && !IsUnderAsset(g, made));
            foreach (GameObject go in adopted) { go.isAsset = false; Register(go); }
            foreach (GameObject go in adopted)
                foreach (Component c in go.components)
                    if (c is Behaviour) ComponentAdded(c, false);
            foreach (GameObject go in adopted)
                if (go.transform.parent == null) Activate(go);
        }

        static bool IsUnderAsset(GameObject go, List<GameObject> made)
        {
            for (Transform t = go.transform.parent; t != null; t = t.parent)
                if (t.gameObject.isAsset && !made.Contains(t.gameObject)) return true;
            return false;
        }

        public static IEnumerable<GameObject> SceneObjects()
        {
            for (int i = 0; i < sceneObjects.Count; i++)
                if (!sceneObjects[i].isDestroyed) yield return sceneObjects[i];
        }

        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject go in SceneObjects().ToList())
            {
                if (!go.activeInHierarchy) continue;
                if (type == typeof(GameObject)) { yield return go; continue; }
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c) && !c.isDestroyed) yield return c;
            }
        }

        static List<T> ToList<T>(this IEnumerable<T> e) { return new List<T>(e); }

        static readonly List<Behaviour> cameras = new List<Behaviour>();

        /// <summary>The scene's cameras, live ones only.</summary>
        internal static List<Behaviour> Cameras()
        {
            cameras.RemoveAll(c => c.isDestroyed);
            return cameras;
        }

        internal static void ComponentAdded(Component c, bool active)
        {
            Behaviour b = c as Behaviour;
            if (b == null) return;
            if (b is Camera) cameras.Add(b);
            behaviours.Add(b);
            if (active) Awaken(b);
        }

        static Messages MessagesOf(Type t)
        {
            Messages m;
            if (messageCache.TryGetValue(t, out m)) return m;
            m = new Messages();
            foreach (FieldInfo f in typeof(Messages).GetFields())
                f.SetValue(m, FindMethod(t, f.Name));
            messageCache[t] = m;
            return m;
        }

        public static MethodInfo FindMethod(Type t, string name)
        {
            string key = t.FullName + "." + name;
            MethodInfo found;
            if (methodCache.TryGetValue(key, out found)) return found;
            for (Type k = t; k != null && k != typeof(MonoBehaviour) && k != typeof(object); k = k.BaseType)
            {
                foreach (MethodInfo m in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod) { found = m; break; }
                if (found != null) break;
            }
            methodCache[key] = found;
            return found;
        }

        static object Call(Component target, MethodInfo m, object arg = null)
        {
            if (m == null) return null;
            try
            {
                ParameterInfo[] ps = m.GetParameters();
                return m.Invoke(target, ps.Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e) { Report(e.InnerException); }
            catch (ArgumentException e) { Report(e); }
            return null;
        }

        public static void Report(Exception e)
        {
            Errors.Add(e);
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        /// <summary>SendMessage: calls the named method, public or not, if the component has one.</summary>
        internal static bool Invoke(Component c, string method, object value)
        {
            MethodInfo m = FindMethod(c.GetType(), method);
            if (m == null) return false;
            object r = Call(c, m, value);
            if (r is IEnumerator && c is MonoBehaviour) ((MonoBehaviour)c).StartCoroutine((IEnumerator)r);
            return true;
        }

        // ---------- activation ----------

        static void Awaken(Behaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                if (b is MonoBehaviour) Call(b, MessagesOf(b.GetType()).Awake);
            }
            if (b.m_Enabled && !b.isDestroyed && b.gameObject.activeInHierarchy) SendEnable(b);
        }

        internal static void SendEnable(Behaviour b)
        {
            if (b.onEnableSent) return;
            b.onEnableSent = true;
            if (b is MonoBehaviour) Call(b, MessagesOf(b.GetType()).OnEnable);
        }

        internal static void SendDisable(Behaviour b)
        {
            if (!b.onEnableSent) return;
            b.onEnableSent = false;
            if (b is MonoBehaviour) Call(b, MessagesOf(b.GetType()).OnDisable);
        }

        /// <summary>Called when go's activeInHierarchy flipped: walks its subtree.</summary>
        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            if (nowActive)
            {
                if (!go.activeInHierarchy) return;
                foreach (Component c in go.components.ToArray())
                    if (c is Behaviour && !c.isDestroyed) Awaken((Behaviour)c);
            }
            else
            {
                foreach (Component c in go.components.ToArray())
                    if (c is Behaviour && !c.isDestroyed)
                    {
                        SendDisable((Behaviour)c);
                        if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c, x => true);
                    }
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.m_Active) ActivationChanged(child.gameObject, nowActive);
        }

        /// <summary>Sends Awake/OnEnable through a freshly created tree.</summary>
        internal static void Activate(GameObject root)
        {
            if (root.activeInHierarchy) ActivationChanged(root, true);
        }

        // ---------- destruction ----------

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        public static void DestroyNow(Object obj)
        {
            if (obj.isDestroyed) return;
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (go != null)
            {
                if (go.InScene && go.activeInHierarchy) ActivationChanged(go, false);
                DestroyTree(go);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
            }
            else if (comp != null)
            {
                if (comp is Transform) { Debug.LogError("Can't destroy Transform component."); return; }
                Behaviour b = comp as Behaviour;
                if (b != null)
                {
                    SendDisable(b);
                    if (b.awoken && b is MonoBehaviour) Call(b, MessagesOf(b.GetType()).OnDestroy);
                    if (b is MonoBehaviour) StopCoroutines((MonoBehaviour)b, x => true);
                }
                comp.gameObject.components.Remove(comp);
                comp.isDestroyed = true;
            }
            else obj.isDestroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            foreach (Component c in go.components.ToArray())
            {
                Behaviour b = c as Behaviour;
                if (b != null && b.awoken && b is MonoBehaviour) Call(b, MessagesOf(b.GetType()).OnDestroy);
                if (b is MonoBehaviour) StopCoroutines((MonoBehaviour)b, x => true);
                c.isDestroyed = true;
            }
            go.isDestroyed = true;
        }

        // ---------- coroutines ----------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            coroutines.Add(c);
            c.lastStepFrame = Time.frameCount;
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (Coroutine c in coroutines)
                if (c.owner == (object)owner && !c.done && which(c)) c.done = true;
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Report(e); c.done = true; return; }
                if (c.done) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { c.done = true; return; }
                    continue;
                }
                // Any yielded value other than the four wait types, a running Coroutine or an
                // IEnumerator falls through to waitKind 0 and resumes on the next frame, unlike
                // Unity, which holds a coroutine that yields an AsyncOperation until that
                // operation completes.
                object y = top.Current;
                c.waitingOn = null;
                if (y is WaitForSeconds) { c.waitKind = 1; c.resumeAt = Time.time + ((WaitForSeconds)y).seconds; }
                else if (y is WaitForEndOfFrame) c.waitKind = 2;
                else if (y is WaitForFixedUpdate) c.waitKind = 4;
                else if (y is Coroutine && !((Coroutine)y).done) { c.waitKind = 3; c.waitingOn = (Coroutine)y; }
                else if (y is IEnumerator) { c.stack.Push((IEnumerator)y); continue; }
                else c.waitKind = 0;
                return;
            }
        }

        static void RunCoroutines(int kind)
        {
            int count = coroutines.Count;
            for (int i = 0; i < count && i < coroutines.Count; i++)
            {
                Coroutine c = coroutines[i];
                if (c.done) continue;
                if (c.owner.isDestroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                bool ready;
                switch (c.waitKind)
                {
                    case 0: ready = kind == 0; break;
                    case 1: ready = kind == 0 && Time.time >= c.resumeAt; break;
                    case 2: ready = kind == 2; break;
                    case 3: ready = kind == 0 && c.waitingOn.done; break;
                    default: ready = kind == 4; break;
                }
                if (!ready) continue;
                if (kind != 2 && c.lastStepFrame == Time.frameCount && c.waitKind != 4) continue;
                c.lastStepFrame = Time.frameCount;
                Step(c);
            }
            coroutines.RemoveAll(x => x.done);
        }

        // ---------- frame loop ----------

        static void RunStarts()
        {
            int count = behaviours.Count;
            for (int i = 0; i < count && i < behaviours.Count; i++)
            {
                Behaviour b = behaviours[i];
                if (b.started || !b.awoken || b.isDestroyed || !b.m_Enabled || !b.gameObject.activeInHierarchy) continue;
                b.started = true;
                MonoBehaviour mb = b as MonoBehaviour;
                if (mb == null) continue;
                object r = Call(mb, MessagesOf(mb.GetType()).Start);
                if (r is IEnumerator && !mb.isDestroyed && mb.gameObject.activeInHierarchy) mb.StartCoroutine((IEnumerator)r);
            }
        }

        static void RunPass(Func<Messages, MethodInfo> pick)
        {
            RunStarts();
            int count = behaviours.Count;
            for (int i = 0; i < count && i < behaviours.Count; i++)
            {
                Behaviour b = behaviours[i];
                if (!b.started || b.isDestroyed || !b.m_Enabled || !(b is MonoBehaviour) || !b.gameObject.activeInHierarchy) continue;
                MethodInfo m = pick(MessagesOf(b.GetType()));
                if (m != null) Call(b, m);
            }
        }

        /// <summary>Runs one frame of dt real seconds.</summary>
        public static void Frame(float dt)
        {
            Time.BeginFrame(dt);
            Input.BeginFrame();

            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                float saved = Time.deltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                RunPass(m => m.FixedUpdate);
                RunCoroutines(4);
                Time.deltaTime = saved;
            }

            RunHook(BeforeUpdate);
            RunPass(m => m.Update);
            RunHook(AfterUpdate);
            RunCoroutines(0);
            RunPass(m => m.LateUpdate);

            foreach (Camera cam in Camera.allCameras)
                foreach (Component c in cam.gameObject.components.ToArray())
                    if (c is MonoBehaviour && ((Behaviour)c).m_Enabled && !c.isDestroyed)
                        Call(c, MessagesOf(c.GetType()).OnPostRender);

            RunCoroutines(2);
            EndOfFrame();
        }

        static void RunHook(Action hook)
        {
            if (hook == null) return;
            try { hook(); }
            catch (Exception e) { Report(e); }
        }

        static void EndOfFrame()
        {
            List<KeyValuePair<Object, float>> due = pendingDestroy.FindAll(p => p.Value <= Time.time);
            pendingDestroy.RemoveAll(p => p.Value <= Time.time);
            foreach (KeyValuePair<Object, float> p in due) DestroyNow(p.Key);
            sceneObjects.RemoveAll(g => g.isDestroyed);
            behaviours.RemoveAll(b => b.isDestroyed);
            if (pendingLevel != null)
            {
                string level = pendingLevel;
                pendingLevel = null;
                LoadNow(level);
            }
        }

        internal static void RequestLevel(string name) { pendingLevel = name; }

        /// <summary>Destroys the scene's objects but those kept with DontDestroyOnLoad, builds the
        /// named scene through the host, then sends OnLevelWasLoaded.</summary>
        public static void LoadNow(string name)
        {
            foreach (GameObject go in sceneObjects.ToArray())
                if (!go.isDestroyed && go.transform.parent == null && !go.dontDestroyOnLoad) DestroyNow(go);
            sceneObjects.RemoveAll(g => g.isDestroyed);
            behaviours.RemoveAll(b => b.isDestroyed);
            // Delayed Destroy calls are dropped on a level load, even those aimed at objects kept
            // with DontDestroyOnLoad, unlike Unity, which still destroys such an object when its
            // delay runs out.
            pendingDestroy.Clear();
            Application.loadedLevelName = name;
            Time.levelLoadTime = Time.time;
            Debug.Log("[scene] " + name);
            if (SceneBuilder != null) SceneBuilder(name);
            int index = Application.LevelIndex(name);
            foreach (Behaviour b in behaviours.ToArray())
                if (b is MonoBehaviour && b.awoken && !b.isDestroyed && b.gameObject.activeInHierarchy)
                    Call(b, MessagesOf(b.GetType()).OnLevelWasLoaded, index);
        }

        /// <summary>Forgets every object, coroutine and pending action (a fresh process).</summary>
        public static void Reset()
        {
            foreach (GameObject go in sceneObjects)
            {
                go.isDestroyed = true;
                foreach (Component c in go.components) c.isDestroyed = true;
            }
            sceneObjects.Clear();
            behaviours.Clear();
            cameras.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            pendingLevel = null;
            fixedAccumulator = 0f;
            Errors.Clear();
            Time.Reset();
            if (Resetting != null) Resetting();
        }
    }
}
