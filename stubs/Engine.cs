// Stand-in for the Unity player's core loop (not a Unity type): waking components, the frame
// order, coroutines, deferred destroys, Instantiate's cloning and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Engine parts that advance with the frame (audio, animators, particles).</summary>
    internal interface ITicked
    {
        void Tick(float unscaledDelta, float scaledDelta);
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<string> logs = new List<string>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string pendingScene, sceneName;
        internal static double time, unscaledTime, fixedTime;
        internal static int frame;
        internal static bool inFixedStep;
        private static int deferDepth;
        private static readonly List<Component> deferred = new List<Component>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        // ---- messages ----

        internal static object Send(MonoBehaviour b, string message, params object[] args)
        {
            Type type = b.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo m))
            {
                for (Type t = type; m == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == message && x.GetParameters().Length == args.Length);
                }
                messages[(type, message)] = m;
            }
            if (m == null) return null;
            try
            {
                return m.Invoke(b, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        // ---- components and activation ----

        internal static void Attach(GameObject go, Component c)
        {
            c.gameObject = go;
            go.components.Add(c);
        }

        /// <summary>
        /// A type marked DisallowMultipleComponent is still added again when the object already has
        /// one. Unity instead logs an error and returns null.
        /// </summary>
        internal static Component AddComponent(GameObject go, Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes<RequireComponent>(true))
            {
                if (go.GetComponents<Component>().All(c => !r.m_Type0.IsInstanceOfType(c))) AddComponent(go, r.m_Type0);
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.transform is RectTransform)) ReplaceTransform(go, new RectTransform());
                return go.transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(go, c);
            Arrive(c);
            return c;
        }

        private static void ReplaceTransform(GameObject go, Transform t)
        {
            Transform old = go.transform;
            t.localPosition = old.localPosition;
            t.localRotation = old.localRotation;
            t.localScale = old.localScale;
            t.parentTransform = old.parentTransform;
            if (t.parentTransform != null) t.parentTransform.children[t.parentTransform.children.IndexOf(old)] = t;
            t.children.AddRange(old.children);
            foreach (Transform child in t.children) child.parentTransform = t;
            go.components[go.components.IndexOf(old)] = t;
            t.gameObject = go;
            go.transform = t;
            old.destroyed = true;
        }

        private static void Arrive(Component c)
        {
            if (deferDepth > 0 && (c is MonoBehaviour || c is ParticleSystem)) deferred.Add(c);
            else if (c is ParticleSystem ps) ps.PlayOnAwake();
            else if (c is MonoBehaviour b && b.gameObject.activeInHierarchy) Wake(b);
        }

        private static void Wake(MonoBehaviour b)
        {
            b.awakened = true;
            b.order = b.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;
            int at = behaviours.FindLastIndex(x => x.order <= b.order) + 1;
            behaviours.Insert(at, b);
            FillSerialized(b);
            Send(b, "Awake");
            if (b.enabledFlag && !b.destroyed && b.gameObject.activeInHierarchy && !b.enableCalled)
            {
                b.enableCalled = true;
                Send(b, "OnEnable");
            }
        }

        /// <summary>Unity's loading leaves no serialized string, array, list or serializable class null.</summary>
        private static void FillSerialized(MonoBehaviour b)
        {
            for (Type t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsNotSerialized || f.GetValue(b) != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(b, "");
                    else if (ft.IsArray) f.SetValue(b, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(b, Activator.CreateInstance(ft));
                    else if (ft.IsClass && ft.IsSerializable && !typeof(Delegate).IsAssignableFrom(ft) && !typeof(Object).IsAssignableFrom(ft))
                        f.SetValue(b, Activator.CreateInstance(ft, true));
                }
            }
        }

        internal static void EnabledChanged(Behaviour c)
        {
            if (!(c is MonoBehaviour b) || !b.awakened || !b.gameObject.activeInHierarchy) return;
            if (b.enabledFlag && !b.enableCalled) { b.enableCalled = true; Send(b, "OnEnable"); }
            else if (!b.enabledFlag && b.enableCalled) { b.enableCalled = false; Send(b, "OnDisable"); }
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive || deferDepth > 0) return;
            Walk(go.transform, now, true);
        }

        /// <summary>The object whose state changed is walked whatever its own flag; below it, inactive objects are skipped.</summary>
        private static void Walk(Transform t, bool activate, bool root = false)
        {
            if (!root && !t.gameObject.activeSelf) return;
            foreach (MonoBehaviour b in t.gameObject.components.OfType<MonoBehaviour>().ToArray())
            {
                if (b.destroyed) continue;
                if (activate)
                {
                    if (!b.awakened) Wake(b);
                    else if (b.enabledFlag && !b.enableCalled) { b.enableCalled = true; Send(b, "OnEnable"); }
                }
                else
                {
                    if (b.enableCalled) { b.enableCalled = false; Send(b, "OnDisable"); }
                    b.StopAllCoroutines();
                }
            }
            foreach (Transform child in t.children.ToArray()) Walk(child, activate);
        }

        /// <summary>Components made inside wake only when it ends, in the order they were made.</summary>
        internal static void Deferred(Action build)
        {
            deferDepth++;
            try
            {
                build();
            }
            finally
            {
                if (--deferDepth == 0)
                {
                    Component[] list = deferred.ToArray();
                    deferred.Clear();
                    foreach (Component c in list)
                    {
                        if (c is ParticleSystem ps) ps.PlayOnAwake();
                        else if (c is MonoBehaviour b && !b.destroyed && !b.awakened && b.gameObject.activeInHierarchy) Wake(b);
                    }
                }
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            Step(c);
            if (c.done) return null;
            coroutines.Add(c);
            return c;
        }

        private static void Step(Coroutine c)
        {
            c.lastStep = frame;
            c.waitingOn = null;
            while (c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return;
                }
                if (!more) { c.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.waitingOn = y;
                if (y is WaitForSeconds w) c.resumeAt = time + w.seconds;
                else if (y is WaitForSecondsRealtime r) c.resumeAt = unscaledTime + r.seconds;
                return;
            }
            c.done = true;
        }

        private static bool Ready(Coroutine c)
        {
            if (c.lastStep == frame) return false;
            // Any other yielded value, null included, resumes on the next frame's pass after
            // Update. Unity instead resumes after a WaitForFixedUpdate only once the next physics
            // step has run, and holds a coroutine that yields an AsyncOperation until that
            // operation finishes.
            switch (c.waitingOn)
            {
                case WaitForSeconds _: return time >= c.resumeAt - 1e-6;
                case WaitForSecondsRealtime _: return unscaledTime >= c.resumeAt - 1e-6;
                case WaitForEndOfFrame _: return false;
                case Coroutine other: return other.done || other.stopped;
                default: return true;
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || c.stopped || c.owner.destroyed) continue;
                if (endOfFrame ? c.waitingOn is WaitForEndOfFrame : Ready(c)) Step(c);
            }
            coroutines.RemoveAll(c => c.done || c.stopped || c.owner.destroyed);
        }

        // ---- destroy ----

        internal static void Destroy(Object o)
        {
            if (!Object.IsNull(o) && !destroyQueue.Contains(o)) destroyQueue.Add(o);
        }

        private static void ProcessDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] list = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in list)
                {
                    if (o.destroyed) continue;
                    // A Transform passed to Destroy is only flagged destroyed here, while its
                    // GameObject and the rest of the hierarchy stay in place. Unity refuses to
                    // destroy a Transform, logs an error and leaves it intact.
                    if (o is GameObject go) DestroyTree(go);
                    else if (o is Component c && !(c is Transform)) DestroyComponent(c);
                    else o.destroyed = true;
                }
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                if (b.enableCalled) { b.enableCalled = false; Send(b, "OnDisable"); }
                b.StopAllCoroutines();
                if (b.awakened) Send(b, "OnDestroy");
                behaviours.Remove(b);
            }
            c.destroyed = true;
            c.gameObject.components.Remove(c);
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            foreach (Component c in go.components.ToArray())
            {
                if (c is Transform) continue;
                DestroyComponent(c);
            }
            go.transform.parentTransform?.children.Remove(go.transform);
            go.transform.destroyed = true;
            go.destroyed = true;
            objects.Remove(go);
        }

        // ---- Instantiate ----

        internal static T Instantiate<T>(T original, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Any Object that is neither a GameObject nor a Component, such as a ScriptableObject,
            // also throws this "is null" exception here. Unity clones such objects.
            if (source == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            GameObject clone = null;
            Deferred(() =>
            {
                clone = CloneTree(source, null, map);
                foreach (KeyValuePair<Object, Object> kv in map.ToArray())
                {
                    if (kv.Key is Component from && !(from is Transform)) CopyFields(from, (Component)kv.Value, from.GetType(), map);
                }
                clone.name = source.name + "(Clone)";
                if (position.HasValue) clone.transform.position = position.Value;
                if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            });
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            Transform t = source.transform is RectTransform ? new RectTransform() : new Transform();
            var go = new GameObject(source.name, t) { tag = source.tag, layer = source.layer };
            Attach(go, t);
            if (!source.activeSelf) go.SetActive(false);
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            if (t is RectTransform rt) rt.CopyLayout((RectTransform)source.transform);
            if (parent != null) { t.parentTransform = parent; parent.children.Add(t); }
            map[source] = go;
            map[source.transform] = t;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                Attach(go, copy);
                map[c] = copy;
                if (copy is Behaviour b) b.enabledFlag = ((Behaviour)c).enabledFlag;
                Arrive(copy);
            }
            foreach (Transform child in source.transform.children) CloneTree(child.gameObject, t, map);
            return go;
        }

        private static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map)
        {
            Assembly engine = typeof(Engine).Assembly;
            for (Type tp = type; tp != null && tp != typeof(Component) && tp != typeof(Behaviour) && tp != typeof(MonoBehaviour) && tp != typeof(object); tp = tp.BaseType)
            {
                bool engineType = tp.Assembly == engine;
                foreach (FieldInfo f in tp.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    bool serialized = engineType || ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized);
                    if (!serialized || f.IsInitOnly && !engineType) continue;
                    object value = Remap(f.GetValue(from), map, engineType);
                    if (value != Skip) f.SetValue(to, value);
                }
            }
        }

        private static readonly object Skip = new object();

        private static object Remap(object value, Dictionary<Object, Object> map, bool engineType)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case string _: return value;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Remap(a.GetValue(i), map, engineType), i);
                    return arr;
                case IList list when value.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) copy.Add(Remap(item, map, engineType));
                    return copy;
            }
            Type type = value.GetType();
            if (type.IsValueType || engineType) return value;
            if (!type.IsSerializable) return Skip;
            object clone = Activator.CreateInstance(type, true);
            CopyFields(value, clone, type, map);
            return clone;
        }

        // ---- frame loop ----

        internal static void Frame(float dt)
        {
            frame++;
            Time.unscaledDeltaTime = dt;
            Time.scaledDelta = dt * Time.timeScale;
            unscaledTime += dt;
            time += Time.scaledDelta;
            foreach (ITicked t in Find<ITicked>()) t.Tick(dt, Time.scaledDelta);
            InputSystem.InputState.Process();
            StartPending();
            // Fixed steps run until fixedTime catches up with scaled time, with no limit on how
            // many run in one frame. For example, a 1-second frame with a fixedDeltaTime of 0.02
            // runs 50 FixedUpdate passes. Unity stops catching up once Time.maximumDeltaTime worth
            // of steps have run in the frame.
            while (fixedTime + Time.fixedDeltaTime <= time + 1e-6)
            {
                fixedTime += Time.fixedDeltaTime;
                inFixedStep = true;
                try
                {
                    Call("FixedUpdate");
                    PhysicsWorld.Step(Time.fixedDeltaTime);
                }
                finally
                {
                    inFixedStep = false;
                }
            }
            Call("Update");
            RunCoroutines(false);
            Call("LateUpdate");
            RunCoroutines(true);
            ProcessDestroys();
            if (pendingScene != null)
            {
                string next = pendingScene;
                pendingScene = null;
                LoadNow(next);
            }
        }

        internal static IEnumerable<T> Find<T>()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray()) if (c is T t && !c.destroyed) yield return t;
            }
        }

        private static bool Live(MonoBehaviour b) => !b.destroyed && b.enabledFlag && b.gameObject.activeInHierarchy;

        private static void StartPending()
        {
            while (true)
            {
                MonoBehaviour[] pending = behaviours.Where(b => !b.started && Live(b)).ToArray();
                if (pending.Length == 0) return;
                foreach (MonoBehaviour b in pending)
                {
                    if (b.started || !Live(b)) continue;
                    b.started = true;
                    if (Send(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
                }
            }
        }

        private static void Call(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.started && Live(b)) Send(b, message);
            }
        }

        internal static void LoadNow(string name)
        {
            Unload();
            sceneName = name;
            // A name missing from scenes throws KeyNotFoundException here, after the current scene
            // has already been unloaded. Unity instead logs an error that the scene is not in the
            // build settings and loads nothing.
            Deferred(scenes[name]);
        }

        internal static void Unload()
        {
            foreach (GameObject go in objects.Where(g => g.transform.parent == null).ToArray()) DestroyTree(go);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            PhysicsWorld.Reset();
        }
    }
}
