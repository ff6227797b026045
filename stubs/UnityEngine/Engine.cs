// Stand-in for the Unity engine: the frame loop, coroutines, time, input and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    // For the host: runs the engine's frames.
    public static class Engine
    {
        internal class Routine { public IEnumerator body; public double resumeAt; }

        internal static bool building, inFrame;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void Call(MonoBehaviour mb, string method)
        {
            var key = (mb.GetType(), method);
            if (!methods.TryGetValue(key, out var info))
            {
                for (var type = key.Item1; info == null && type != typeof(MonoBehaviour); type = type.BaseType)
                    info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = info;
            }
            try { info?.Invoke(mb, null); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        static bool Live(MonoBehaviour mb) { return !mb.destroyed && mb.gameObject.InScene && mb.gameObject.activeInHierarchy; }

        // Awake for every behaviour in the scene and active that has not had it; a scene that is
        // being built wakes once all its objects exist.
        internal static void Wake()
        {
            if (building) return;
            foreach (var mb in Behaviours().Where(m => !m.awoken && Live(m))) Awake(mb);
        }

        static void Awake(MonoBehaviour mb)
        {
            mb.awoken = true;
            Call(mb, "Awake");
        }

        static List<MonoBehaviour> Behaviours() { return GameObject.all.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList(); }

        // One frame of 1/60 s: Start, FixedUpdate, Update, coroutines, LateUpdate.
        public static void RunFrame()
        {
            inFrame = true;
            Time.frameTime += Time.deltaTime;
            Input.NextFrame();
            List<MonoBehaviour> fresh;
            while ((fresh = Behaviours().Where(m => !m.started && Live(m) && m.enabled).ToList()).Count > 0)
            {
                foreach (var mb in fresh.Where(m => !m.started && Live(m) && m.enabled))
                {
                    if (!mb.awoken) Awake(mb);
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
            var running = Behaviours().Where(m => m.started).ToList();
            // FixedUpdate runs once per frame here whenever timeScale is above zero; Unity runs it
            // on a fixed step, zero or several times per frame.
            if (Time.timeScale > 0) Each(running, mb => Call(mb, "FixedUpdate"));
            Each(running, mb => Call(mb, "Update"));
            Each(running, mb => { foreach (var r in mb.routines.ToList()) if (Time.frameTime >= r.resumeAt - 1e-6) Step(mb, r); });
            Each(running, mb => Call(mb, "LateUpdate"));
            inFrame = false;
            SceneManagement.SceneManager.LoadPending();
        }

        static void Each(List<MonoBehaviour> list, Action<MonoBehaviour> action)
        {
            foreach (var mb in list) if (Live(mb) && mb.enabled) action(mb);
        }

        internal static void Step(MonoBehaviour mb, Routine r)
        {
            if (!r.body.MoveNext()) { mb.routines.Remove(r); return; }
            r.resumeAt = Time.frameTime + (r.body.Current is WaitForSeconds w ? w.seconds : 0);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        internal static double frameTime;
        public static float timeScale = 1;
        /// <summary>
        /// A fixed 1/60 s scaled by timeScale here; in Unity, deltaTime is the measured time of the
        /// last frame.
        /// </summary>
        public static float deltaTime { get { return timeScale / 60f; } }
    }

    public enum KeyCode { UpArrow, DownArrow, LeftArrow, RightArrow, Escape }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), before = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        /// <summary>
        /// A field the host can set here; in Unity, acceleration is read-only and comes from the
        /// device.
        /// </summary>
        public static Vector3 acceleration;

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        // For the host: presses or releases a key.
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed) held.Add(key); else held.Remove(key);
        }

        internal static void NextFrame()
        {
            down.Clear();
            down.UnionWith(held.Except(before));
            before.Clear();
            before.UnionWith(held);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        static int? pending;

        // For the host: the code that builds the scene of a build index.
        public static void Register(int buildIndex, Action build) { scenes[buildIndex] = build; }

        // Within a frame the scene changes when the frame ends; between frames, at once.
        public static void LoadScene(int buildIndex)
        {
            pending = buildIndex;
            // Between frames this stub builds the scene at once; Unity never loads inside the
            // LoadScene call but in a later frame.
            if (!Engine.inFrame) LoadPending();
        }

        internal static void LoadPending()
        {
            if (pending == null) return;
            var build = scenes[pending.Value];
            pending = null;
            foreach (var go in GameObject.all.Where(g => g.transform.parent == null && !g.kept).ToList()) go.DestroyTree();
            Engine.building = true;
            try { build(); }
            finally { Engine.building = false; }
            Engine.Wake();
        }
    }
}
