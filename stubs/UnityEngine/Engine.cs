// Stand-in for the Unity engine (UnityEngine): the player loop. Unity runs frames by itself; here
// the host program calls Engine.Frame. Awake, Start and Update are called as Unity calls them, and
// coroutines follow Unity's yield rules: null waits a frame, an IEnumerator runs nested, a
// Coroutine is waited for, WaitForSeconds waits game time, WaitWhile waits on its condition.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Unlike Unity's CustomYieldInstruction, which also implements IEnumerator, this stub gives
    /// only keepWaiting, so Engine.Step reaches it in its own switch case and re-checks the flag
    /// each frame.
    /// </summary>
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal object wait;
        internal float until;
        internal int frame;
        internal bool done;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        /// <summary>
        /// The load type is ignored: Engine.Boot runs every marked method at once, while Unity runs
        /// BeforeSceneLoad methods before the first scene loads and AfterSceneLoad methods after
        /// it.
        /// </summary>
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    /// <summary>
    /// What Unity's player does and has no public call for: boots the game code, runs frames and
    /// keeps the scene's objects. Prints go to Out.
    /// </summary>
    public static class Engine
    {
        static readonly object nextFrame = new object();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        public static TextWriter Out = Console.Out;
        public static readonly List<Exception> Errors = new List<Exception>();

        public static void Log(string line)
        {
            Out.WriteLine(line);
        }

        /// <summary>Runs every [RuntimeInitializeOnLoadMethod] of the game code, as before the first scene.</summary>
        public static void Boot(Assembly game)
        {
            foreach (var method in game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
                if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)))
                    method.Invoke(null, null);
        }

        /// <summary>Destroys every object of the scene, with their coroutines and pending Invokes.</summary>
        public static void Unload()
        {
            foreach (var go in Objects)
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            Objects.Clear();
            coroutines.Clear();
            invokes.Clear();
        }

        /// <summary>True while a coroutine waits on WaitForSeconds or an Invoke is pending.</summary>
        public static bool WaitsOnTime
        {
            get { return invokes.Count > 0 || coroutines.Any(c => c.wait is WaitForSeconds); }
        }

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            var behaviours = Objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components).OfType<MonoBehaviour>().ToList();
            foreach (var mb in behaviours.Where(b => !b.awoken))
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            foreach (var mb in behaviours.Where(b => b.enabled && !b.started && !b.destroyed))
            {
                mb.started = true;
                Call(mb, "Start");
            }
            foreach (var mb in behaviours.Where(b => b.enabled && b.started && !b.destroyed))
                Call(mb, "Update");
            foreach (var due in invokes.Where(i => i.at <= Time.time + 1e-4f).ToList())
            {
                invokes.Remove(due);
                if (!due.owner.destroyed) Call(due.owner, due.method);
            }
            // A coroutine is stepped even while its owner's object is inactive, and is dropped
            // only once it finishes or its owner is destroyed; Unity instead stops a behaviour's
            // coroutines when its GameObject is deactivated.
            foreach (var co in coroutines.ToList())
            {
                Step(co);
                if (co.done || co.owner.destroyed) coroutines.Remove(co);
            }
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            Step(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time)
        {
            invokes.Add((owner, method, Time.time + time));
        }

        static void Step(Coroutine co)
        {
            while (!co.done && !co.owner.destroyed)
            {
                if (co.wait is WaitForSeconds && Time.time + 1e-4f < co.until) return;
                if (co.wait is Coroutine inner && !inner.done) return;
                if (co.wait is CustomYieldInstruction custom && custom.keepWaiting) return;
                if (co.wait == nextFrame && Time.frameCount == co.frame) return;
                co.wait = null;

                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Fail(co.owner, e); co.done = true; return; }
                if (!more)
                {
                    co.stack.Pop();
                    co.done = co.stack.Count == 0;
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested: co.stack.Push(nested); break;
                    case WaitForSeconds seconds: co.wait = seconds; co.until = Time.time + seconds.seconds; break;
                    case Coroutine other: co.wait = other; break;
                    case CustomYieldInstruction condition: co.wait = condition; break;
                    default: co.wait = nextFrame; co.frame = Time.frameCount; break;
                }
            }
        }

        static void Call(MonoBehaviour mb, string method)
        {
            for (var type = mb.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (info == null) continue;
                try { info.Invoke(mb, null); }
                catch (TargetInvocationException e) { Fail(mb, e.InnerException); }
                return;
            }
        }

        /// <summary>Like Unity, an exception in a script is logged and play goes on.</summary>
        static void Fail(Object where, Exception e)
        {
            Errors.Add(e);
            Log("[exception] " + where.name + ": " + e.GetType().Name + ": " + e.Message);
        }
    }
}
