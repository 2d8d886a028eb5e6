// Stand-in for UnityEngine's object model, messages, coroutines, time and scenes: plain, driven frame by frame by Engine.Frame().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        [NonSerialized] internal int id = Interlocked.Increment(ref nextId);
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public int GetInstanceID() { return id; }
        public override int GetHashCode() { return id; }
        public override bool Equals(object other) { return ReferenceEquals(this, other) || (other is Object o && this == o) || (other is null && destroyed); }

        static bool IsNull(Object o) { return o is null || o.destroyed; }
        public static bool operator ==(Object a, Object b) { return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent); }
        public static void Destroy(Object obj) { if (!IsNull(obj)) Engine.destroyQueue.Add(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.kept = true;
        }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) return go;
                foreach (Component c in go.components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            }
            return null;
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class GameObject : Object
    {
        [NonSerialized] internal List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeSelfValue = true, isAsset, kept, building;
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            isAsset = Engine.makingAssets;
            building = Engine.building;
            Add(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            Engine.objects.Add(this);
            foreach (Type t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy { get { return activeSelfValue && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public bool CompareTag(string t) { return tag == t; }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            Engine.ActiveChanged(this, was);
        }

        internal Component Add(Component c)
        {
            c.go = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(transform is RectTransform))
            {
                RectTransform rt = new RectTransform();
                rt.go = this;
                rt.CopyFrom(transform, true);
                components[0] = rt;
                return rt;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.Type0 != null && GetComponent(req.Type0) == null) AddComponent(req.Type0);
            Component c = Add((Component)Activator.CreateInstance(type));
            if (!isAsset && !building && activeInHierarchy) Engine.Wake(c);
            return c;
        }

        public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> result = new List<T>();
            Collect(this, result, includeInactive);
            return result.ToArray();
        }
        static void Collect<T>(GameObject go, List<T> result, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.components) if (c is T t && !c.destroyed) result.Add(t);
            foreach (Transform child in go.transform.children) Collect(child.gameObject, result, includeInactive);
        }
        /// <summary>
        /// Inactive parents are searched too in this stub, unlike Unity, whose GetComponentInParent
        /// skips inactive GameObjects by default.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        /// <summary>
        /// options is ignored, so a message with no receiver logs nothing here, unlike Unity, where
        /// RequireReceiver logs an error.
        /// </summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (value == null) Engine.Send(this, methodName);
            else Engine.Send(this, methodName, value);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        public bool CompareTag(string t) { return go.CompareTag(t); }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (value == enabledValue) return;
                enabledValue = value;
                if (this is MonoBehaviour mb && !go.isAsset && !go.building && go.activeInHierarchy)
                {
                    if (value) Engine.Wake(mb); else Engine.Disable(mb);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, onEnabled, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Off the main thread the routine is queued for the next frame, unlike Unity, which
            // throws when StartCoroutine is called from another thread.
            if (!Engine.IsMainThread)
            {
                Coroutine queued = new Coroutine(this, routine);
                lock (Engine.threadQueue) Engine.threadQueue.Add(queued);
                return queued;
            }
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            Engine.coroutines.Add(c);
            c.Step();
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopAllCoroutines() { Engine.StopCoroutines(this); }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type); }
    }

    // Blank placeholders for art assets.
    public class Material : Object { public Material(string name) { this.name = name; } }
    public class Sprite : Object { public Sprite(string name) { this.name = name; } }
    public class Light : Behaviour { public Color color = Color.white; }

    public class YieldInstruction { }
    public class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public class WaitForSecondsRealtime : YieldInstruction { internal float seconds; public WaitForSecondsRealtime(float time) { seconds = time; } }
    public class WaitForEndOfFrame : YieldInstruction { }

    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done, endOfFrame, realtime;
        internal int frame;
        internal double resumeAt;
        internal Coroutine waitingFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        internal bool Ready(bool endOfFramePhase)
        {
            if (done || owner.destroyed) return false;
            if (endOfFramePhase) return endOfFrame;
            if (endOfFrame || frame >= Time.frameCount) return false;
            if (waitingFor != null) return waitingFor.done;
            return (realtime ? Time.unscaledTimeDouble : Time.timeDouble) >= resumeAt - 1e-9;
        }

        internal void Step()
        {
            bool more;
            try { more = routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { done = true; return; }
            object y = routine.Current;
            frame = Time.frameCount;
            endOfFrame = y is WaitForEndOfFrame;
            waitingFor = y as Coroutine;
            realtime = y is WaitForSecondsRealtime;
            // Any other yielded value, an IEnumerator included, waits just one frame, whereas
            // Unity runs a yielded IEnumerator, such as a CustomYieldInstruction, until it
            // finishes.
            resumeAt = y is WaitForSeconds w ? Time.timeDouble + w.seconds
                : y is WaitForSecondsRealtime r ? Time.unscaledTimeDouble + r.seconds : 0;
        }
    }

    public static class Time
    {
        internal static double timeDouble, unscaledTimeDouble;
        /// <summary>
        /// Every frame lasts exactly 1/60 s of unscaled time, unlike Unity, whose frame times are
        /// measured from the real clock.
        /// </summary>
        public const float frameTime = 1f / 60f;
        public static float timeScale = 1f;
        public static int frameCount { get; internal set; }
        public static float deltaTime { get { return frameTime * timeScale; } }
        public static float unscaledDeltaTime { get { return frameTime; } }
        public static float time { get { return (float)timeDouble; } }
        public static float unscaledTime { get { return (float)unscaledTimeDouble; } }
    }

    /// <summary>
    /// The loop: the host registers a scene builder per build index and steps frames.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Coroutine> threadQueue = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static bool makingAssets, building;
        static int mainThread = Thread.CurrentThread.ManagedThreadId;
        internal static readonly MainScheduler scheduler = new MainScheduler();
        static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly List<Action> pendingActions = new List<Action>();
        public static readonly Dictionary<int, Action> Scenes = new Dictionary<int, Action>();
        internal static int pendingScene = -1;
        public static int LoadedScene { get; private set; } = -1;

        internal static bool IsMainThread { get { return Thread.CurrentThread.ManagedThreadId == mainThread; } }

        /// <summary>Objects made inside build are assets: no messages, never found, never unloaded.</summary>
        public static void MakeAssets(Action build)
        {
            makingAssets = true;
            try { build(); } finally { makingAssets = false; }
        }

        /// <summary>Runs an action the way the frame runs its own parts (task continuations come back to the loop).</summary>
        static void Run(Action action)
        {
            Task task = new Task(action);
            task.RunSynchronously(scheduler);
            if (task.IsFaulted) throw task.Exception.InnerException;
        }

        /// <summary>Queues an action for the next frame's input step (a press, a pause).</summary>
        public static void Queue(Action action) { pendingActions.Add(action); }

        public static void Frames(float seconds)
        {
            for (int i = 0; i < Mathf.RoundToInt(seconds * 60f); i++) Frame();
        }

        public static void Frame()
        {
            Run(FrameParts);
        }

        static void FrameParts()
        {
            Time.frameCount++;
            Time.timeDouble += Time.deltaTime;
            Time.unscaledTimeDouble += Time.unscaledDeltaTime;

            scheduler.RunPending();
            lock (threadQueue)
            {
                foreach (Coroutine c in threadQueue)
                {
                    if (!c.owner.destroyed && c.owner.gameObject.activeInHierarchy) { coroutines.Add(c); c.Step(); }
                }
                threadQueue.Clear();
            }
            foreach (MonoBehaviour mb in Active<MonoBehaviour>())
            {
                if (mb.enabled && !mb.started && mb.awoken && !mb.destroyed)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
            Input.Process();
            List<Action> actions = new List<Action>(pendingActions);
            pendingActions.Clear();
            foreach (Action a in actions) Guard(a);
            CallAll("Update");
            foreach (Coroutine c in coroutines.ToArray()) if (c.Ready(false)) c.Step();
            Animator.StepAll();
            // Physics steps once per frame, after Update and coroutines, whereas Unity steps
            // physics in fixed time steps before Update.
            Physics.Step();
            Renderer.StepVisibility();
            CallAll("LateUpdate");
            foreach (Coroutine c in coroutines.ToArray()) if (c.Ready(true)) c.Step();
            coroutines.RemoveAll(c => c.done || c.owner.destroyed);
            Input.EndFrame();

            while (destroyQueue.Count > 0)
            {
                Object[] queue = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in queue) DestroyNow(o);
            }
            if (pendingScene >= 0) LoadScene();
        }

        static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static void CallAll(string message)
        {
            foreach (MonoBehaviour mb in Active<MonoBehaviour>())
                if (mb.enabled && mb.started && !mb.destroyed && mb.go.activeInHierarchy) Send(mb, message);
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            return objects.Where(o => !o.isAsset && !o.destroyed && !o.building).ToArray();
        }

        public static List<T> Active<T>() where T : Component
        {
            List<T> result = new List<T>();
            foreach (GameObject go in SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray()) if (c is T t && !c.destroyed) result.Add(t);
            }
            return result;
        }

        static MethodInfo Find(Type type, string message, int args)
        {
            if (messages.TryGetValue((type, message, args), out MethodInfo found)) return found;
            MethodInfo best = null;
            for (Type t = type; t != null && best == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != message) continue;
                    int n = m.GetParameters().Length;
                    if (n == args) { best = m; break; }
                    if (n == 0 && best == null) best = m;
                }
            }
            messages[(type, message, args)] = best;
            return best;
        }

        internal static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            MethodInfo m = Find(mb.GetType(), message, args.Length);
            if (m == null) return;
            try { m.Invoke(mb, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        public static void Send(GameObject go, string message, params object[] args)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) Send(mb, message, args);
        }

        /// <summary>Unity's OnApplicationPause(bool) to every active behaviour.</summary>
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour mb in Active<MonoBehaviour>()) Send(mb, "OnApplicationPause", paused);
        }

        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed || !mb.go.activeInHierarchy) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.onEnabled && !mb.destroyed && mb.go.activeInHierarchy)
            {
                mb.onEnabled = true;
                Send(mb, "OnEnable");
            }
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.onEnabled) return;
            mb.onEnabled = false;
            Send(mb, "OnDisable");
        }

        /// <summary>Awake/OnEnable or OnDisable down a hierarchy whose activeInHierarchy may have changed.</summary>
        internal static void ActiveChanged(GameObject root, bool wasActive)
        {
            if (root.isAsset || root.building || root.destroyed) return;
            bool now = root.activeInHierarchy;
            if (now != wasActive) Propagate(root, now);
        }

        static void Propagate(GameObject go, bool now)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (now) Wake(c);
                else if (c is MonoBehaviour mb) { Disable(mb); StopCoroutines(mb); }
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (now ? child.gameObject.activeInHierarchy : child.gameObject.activeSelf) Propagate(child.gameObject, now);
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine c in coroutines) if (c.owner == mb) c.done = true;
        }

        static void DestroyNow(Object o)
        {
            // A Transform reaches the last branch and is only marked destroyed while its
            // GameObject stays, unlike Unity, which refuses to destroy a Transform and logs an
            // error.
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                bool active = go.activeInHierarchy;
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb)
                    {
                        if (active) Disable(mb);
                        StopCoroutines(mb);
                        if (mb.awoken) Send(mb, "OnDestroy");
                    }
                    c.destroyed = true;
                }
                go.transform.SetParent(null, false);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (o is Component comp && !(o is Transform))
            {
                if (comp is MonoBehaviour mb)
                {
                    if (comp.go.activeInHierarchy) Disable(mb);
                    StopCoroutines(mb);
                    if (mb.awoken) Send(mb, "OnDestroy");
                }
                comp.destroyed = true;
                comp.go.components.Remove(comp);
            }
            else o.destroyed = true;
        }

        static void LoadScene()
        {
            int index = pendingScene;
            pendingScene = -1;
            foreach (GameObject go in objects.Where(g => !g.isAsset && g.transform.parent == null && !g.kept).Reverse().ToArray()) DestroyNow(go);
            coroutines.RemoveAll(c => c.done || c.owner.destroyed);
            Console.WriteLine("scene: " + index);
            LoadedScene = index;
            building = true;
            try { Scenes[index](); }
            finally { building = false; }
            List<GameObject> built = objects.Where(g => g.building).ToList();
            foreach (GameObject go in built) go.building = false;
            foreach (GameObject go in built)
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray()) Wake(c);
            }
        }

        /// <summary>OnValidate of an asset, as the editor's save runs it.</summary>
        public static void Validate(Object asset)
        {
            MethodInfo m = Find(asset.GetType(), "OnValidate", 0);
            if (m != null) m.Invoke(asset, null);
        }

        /// <summary>Clears every object, asset, queue and the time: a fresh start of the program.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.Where(g => !g.isAsset && g.transform.parent == null).Reverse().ToArray()) DestroyNow(go);
            objects.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            pendingActions.Clear();
            lock (threadQueue) threadQueue.Clear();
            pendingScene = -1;
            LoadedScene = -1;
            mainThread = Thread.CurrentThread.ManagedThreadId;
            Time.timeScale = 1f;
            Input.Clear();
        }

        internal sealed class MainScheduler : TaskScheduler
        {
            readonly Queue<Task> queue = new Queue<Task>();
            protected override void QueueTask(Task task) { lock (queue) queue.Enqueue(task); }
            protected override bool TryExecuteTaskInline(Task task, bool previouslyQueued) { return IsMainThread && TryExecuteTask(task); }
            protected override IEnumerable<Task> GetScheduledTasks() { lock (queue) return queue.ToArray(); }
            internal void RunPending()
            {
                while (true)
                {
                    Task task;
                    lock (queue) { if (queue.Count == 0) return; task = queue.Dequeue(); }
                    TryExecuteTask(task);
                    if (task.IsFaulted) Debug.LogException(task.Exception.InnerException);
                }
            }
        }
    }

    namespace SceneManagement
    {
        public static class SceneManager
        {
            /// <summary>
            /// An index with no registered builder makes the frame's LoadScene throw
            /// KeyNotFoundException, unlike Unity, which logs an error and keeps the current scene.
            /// </summary>
            public static void LoadScene(int sceneBuildIndex) { Engine.pendingScene = sceneBuildIndex; }
        }
    }

    /// <summary>
    /// Instantiate: clones a hierarchy with its serialized fields, remapping references inside it.
    /// </summary>
    static class Cloner
    {
        static readonly Assembly stubs = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Unlike Unity, whose Instantiate also copies ScriptableObjects and other Objects,
            // only GameObjects and Components are accepted here.
            if (source == null) throw new ArgumentException("Instantiate takes a GameObject or a Component");
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            bool wasBuilding = Engine.building;
            Engine.building = true;
            GameObject copy;
            try { copy = CopyTree(source, map); }
            finally { Engine.building = wasBuilding; }
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in map.ToArray())
                if (pair.Key is Component from) CopyFields(from, pair.Value, map);
            copy.transform.SetParent(parent, false);
            foreach (GameObject go in map.Values.OfType<GameObject>()) go.building = wasBuilding || Engine.makingAssets;
            if (!Engine.building && !Engine.makingAssets) Engine.ActiveChanged(copy, false);
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.building = true;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.activeSelfValue = source.activeSelfValue;
            map[source] = copy;
            if (source.transform is RectTransform) copy.AddComponent<RectTransform>();
            copy.transform.CopyFrom(source.transform);
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Skip(1))
            {
                if (c.destroyed) continue;
                map[c] = copy.Add((Component)Activator.CreateInstance(c.GetType()));
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Serialized(f)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (f.DeclaringType.Assembly == stubs || f.DeclaringType == typeof(Transform)) return true;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is Delegate) return value;
            if (value is Array array)
            {
                Array result = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) result.SetValue(CopyValue(array.GetValue(i), map), i);
                return result;
            }
            if (value is IList list && type.IsGenericType)
            {
                IList result = (IList)Activator.CreateInstance(type);
                foreach (object item in list) result.Add(CopyValue(item, map));
                return result;
            }
            // Structs come back as they are, so Object references inside them still point at the
            // original hierarchy, and an instance of a class not marked Serializable is shared
            // with the original, whereas Unity remaps references inside serialized structs and
            // leaves non-serialized fields at the clone's own defaults.
            if (type.IsValueType || !type.IsDefined(typeof(SerializableAttribute), false)) return value;
            object copy = Activator.CreateInstance(type, true);
            // Every non-readonly field of a nested Serializable object is copied, private ones
            // too, unlike Unity, which copies only its public or SerializeField fields.
            for (Type t = type; t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)) f.SetValue(copy, CopyValue(f.GetValue(value), map));
            return copy;
        }
    }
}
