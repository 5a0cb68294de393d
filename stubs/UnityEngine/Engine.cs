// Stand-in for the Unity engine (UnityEngine): the frame loop (Engine.Step/Reset, not Unity API) and message calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Engine
    {
        internal sealed class Invocation { public MonoBehaviour owner; public string method; public float due; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<KeyValuePair<Object, float>> timedDestroy = new List<KeyValuePair<Object, float>>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<MonoBehaviour> heldAwakes = new List<MonoBehaviour>();
        static bool building;
        internal static int frame;

        /// <summary>Tests set this to rethrow exceptions of game callbacks instead of printing them.</summary>
        public static bool ThrowExceptions;
        /// <summary>Raised every frame after the Starts, before the Updates (TNet handles received packets here).</summary>
        public static event Action FrameStart;

        /// <summary>One frame of deltaTime seconds: Input, Start, FrameStart, Update, coroutines, Invokes,
        /// LateUpdate, deferred Destroys, a deferred LoadLevel. As in Unity, a loaded scene's Starts
        /// run before the frame's first Update, where TNet handles the received packets.</summary>
        public static void Step(float deltaTime)
        {
            Input.NextFrame();
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            frame++;
            if (Application.pendingLevel != null) Application.Load();
            StartAll();
            try { if (FrameStart != null) FrameStart(); }
            catch (Exception e) { Report(e); }
            // No FixedUpdate or physics step runs before the Updates, unlike a Unity frame.
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && Live(mb)) Message(mb, "Update");
            AudioSource.Advance(deltaTime);
            foreach (Coroutine co in coroutines.ToArray())
                if (co.owner.destroyed) co.done = true;
                else if (!co.done && co.frame != frame && Ready(co)) Resume(co);
            coroutines.RemoveAll(c => c.done);
            foreach (Invocation inv in invokes.ToArray())
            {
                if (inv.due > Time.time || !invokes.Remove(inv) || inv.owner.destroyed) continue;
                MethodInfo m = FindMethod(inv.owner.GetType(), inv.method);
                if (m != null) Call(m, inv.owner, null);
            }
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && Live(mb)) Message(mb, "LateUpdate");
            foreach (KeyValuePair<Object, float> d in timedDestroy.ToArray())
                if (d.Value <= Time.time && timedDestroy.Remove(d)) pendingDestroy.Add(d.Key);
            while (pendingDestroy.Count > 0)
            {
                Object[] list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            if (Application.pendingLevel != null) Application.Load();
        }

        /// <summary>Destroys every object at once and puts time, Input, Random and the pending load back to the start.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects.Clear(); behaviours.Clear(); pendingDestroy.Clear(); timedDestroy.Clear(); invokes.Clear(); coroutines.Clear(); heldAwakes.Clear();
            building = false;
            frame = 0;
            Time.time = Time.deltaTime = 0;
            Input.Clear();
            Random.Reset();
            Application.pendingLevel = null;
            Application.loadedLevelName = "";
            AudioSource.playing.Clear();
            Camera.cameras.Clear();
        }

        static bool Live(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy; }

        static void StartAll()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in behaviours.ToArray())
                    if (!mb.started && mb.awoken && Live(mb))
                    {
                        any = true;
                        mb.started = true;
                        Message(mb, "Start");
                    }
                if (!any) break;
            }
        }

        /// <summary>Runs a scene builder; Awakes wait until it returns.</summary>
        internal static void Build(Action builder)
        {
            building = true;
            try { builder(); }
            finally { building = false; }
            MonoBehaviour[] held = heldAwakes.ToArray();
            heldAwakes.Clear();
            foreach (MonoBehaviour mb in held)
                if (!mb.awoken && !mb.destroyed && mb.gameObject.activeInHierarchy) Awake(mb);
        }

        internal static void Awake(MonoBehaviour mb)
        {
            if (building) { heldAwakes.Add(mb); return; }
            mb.awoken = true;
            // Awake is the only message sent when a behaviour wakes. Unity also calls OnEnable
            // right after Awake for an enabled behaviour, which this stub never does.
            Message(mb, "Awake");
        }

        /// <summary>go has just become active in the hierarchy: Awake for what has not woken yet.</summary>
        internal static void Activated(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour && !((MonoBehaviour)c).awoken && !c.destroyed) Awake((MonoBehaviour)c);
            foreach (Transform child in go.transform.children.ToArray()) Activated(child.gameObject);
        }

        /// <summary>go (active before) has just become inactive: OnDisable and its coroutines stop, children too.</summary>
        internal static void Deactivated(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb == null || mb.destroyed) continue;
                foreach (Coroutine co in coroutines) if (co.owner == (object)mb) co.done = true;
                if (mb.awoken && mb.enabled) Message(mb, "OnDisable");
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Deactivated(child.gameObject);
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            var go = o as GameObject;
            var c = o as Component;
            // Destroying a Transform is ignored without a message, unlike Unity, which logs an
            // error. Destroyed objects and components get OnDisable at most, never the OnDestroy
            // that Unity sends.
            if (go != null)
            {
                if (go.activeInHierarchy) Deactivated(go);
                go.transform.SetParentLocal(null);
                DestroyTree(go);
            }
            else if (c != null && !(c is Transform))
            {
                var mb = c as MonoBehaviour;
                if (mb != null && mb.awoken && mb.enabled && c.gameObject.activeInHierarchy) Message(mb, "OnDisable");
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else if (c == null) o.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
            foreach (Transform child in go.transform.children) DestroyTree(child.gameObject);
        }

        /// <summary>Destroys now every object that DontDestroyOnLoad does not keep.</summary>
        internal static void DestroyScene()
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.keep) DestroyNow(go);
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        static bool Ready(Coroutine co)
        {
            if (co.wait is WaitForSeconds) return Time.time >= co.until;
            if (co.wait is WWW) return ((WWW)co.wait).isDone;
            if (co.wait is Coroutine) return ((Coroutine)co.wait).done;
            return true;
        }

        /// <summary>Steps a coroutine to its next yield; false when it has finished.</summary>
        internal static bool Resume(Coroutine co)
        {
            co.frame = frame;
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e) { Report(e); more = false; }
            if (!more) { co.done = true; return false; }
            co.wait = co.routine.Current;
            if (co.wait is WaitForSeconds) co.until = Time.time + ((WaitForSeconds)co.wait).seconds;
            return true;
        }

        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        /// <summary>The instance method of that name (private too, in base classes too) taking 0 or 1 argument.</summary>
        internal static MethodInfo FindMethod(Type type, string name)
        {
            var key = new KeyValuePair<Type, string>(type, name);
            MethodInfo m;
            if (methods.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length <= 1 && (m == null || mi.GetParameters().Length == 0)) m = mi;
            return methods[key] = m;
        }

        /// <summary>Calls a Unity message (Awake, Start, Update, ...) if the behaviour defines it.</summary>
        internal static void Message(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m != null && m.GetParameters().Length == 0) Call(m, mb, null);
        }

        /// <summary>Calls a game callback; an exception is printed (or rethrown when ThrowExceptions).</summary>
        internal static void Call(MethodInfo m, object target, object[] args)
        {
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Report(e.InnerException); }
            catch (ArgumentException e) { Report(e); }
        }

        static void Report(Exception e)
        {
            if (ThrowExceptions) ExceptionDispatchInfo.Capture(e).Throw();
            Console.Out.WriteLine("exception: " + e);
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        /// <summary>A component type by its class name (for AddComponent(string)).</summary>
        internal static Type FindType(string name)
        {
            Type t;
            if (types.TryGetValue(name, out t)) return t;
            t = typeof(Engine).Assembly.GetType("UnityEngine." + name);
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                if (t == null) t = a.GetType(name);
            return types[name] = t;
        }
    }
}
