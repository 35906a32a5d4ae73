// Stand-in for Unity's player loop (the engine's frame loop, Time, Input and coroutines): plain C# that runs
// the game scripts here at a fixed 60 frames a second. PlayerLoop and Input.PressKey are stand-in only.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        public const int FrameRate = 60;
        public static event Action TweenUpdate;
        public static event Action Update;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static bool building;
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();
        static readonly List<Action> operations = new List<Action>();

        // Every live scene object (also inactive ones), in creation order.
        public static IEnumerable<GameObject> Objects => objects.ToArray();

        public static void Frame()
        {
            Time.Advance();
            Input.BeginFrame();
            RunOperations();
            foreach (Behaviour b in Behaviours())
            {
                if (b.live && !b.started && !b.destroyed)
                {
                    b.started = true;
                    Lifecycle.Send(b, "Start");
                }
            }
            Raise(TweenUpdate);
            CallStarted("Update");
            Raise(Update);
            ResumeCoroutines(false);
            CallStarted("LateUpdate");
            ResumeCoroutines(true);
            RunDestroys();
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds * FrameRate);
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        public static Coroutine StartCoroutine(IEnumerator routine, GameObject owner)
        {
            return StartCoroutine(routine, owner, null);
        }

        public static void StopCoroutine(Coroutine c)
        {
            if (c != null)
            {
                c.done = true;
            }
        }

        public static void ApplicationPause(bool paused)
        {
            foreach (Behaviour b in Behaviours())
            {
                if (b.live)
                {
                    Lifecycle.Send(b, "OnApplicationPause", paused);
                }
            }
        }

        internal static IEnumerable<Behaviour> Behaviours()
        {
            foreach (GameObject go in objects.ToArray())
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is Behaviour)
                    {
                        yield return (Behaviour)c;
                    }
                }
            }
        }

        static void CallStarted(string message)
        {
            foreach (Behaviour b in Behaviours())
            {
                if (b.live && b.started && Lifecycle.Find(b.GetType(), message, 0) != null)
                {
                    Lifecycle.Send(b, message);
                }
            }
        }

        static void Raise(Action handler)
        {
            if (handler != null)
            {
                Lifecycle.Call(handler);
            }
        }

        // Resource and scene loads requested before this frame complete now.
        internal static void Enqueue(Action operation) => operations.Add(operation);

        static void RunOperations()
        {
            Action[] due = operations.ToArray();
            operations.Clear();
            foreach (Action op in due)
            {
                Lifecycle.Call(op);
            }
        }

        // Runs a scene builder with Awake/OnEnable deferred, then wakes the active objects in creation order.
        internal static void Build(Action build)
        {
            building = true;
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                building = false;
            }
            foreach (GameObject go in objects.ToArray())
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is Behaviour && go.activeInHierarchy)
                    {
                        Lifecycle.Wake((Behaviour)c);
                    }
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroys.Add(new KeyValuePair<Object, double>(obj, Time.timeAsDouble + delay));
        }

        static void RunDestroys()
        {
            while (true)
            {
                var due = destroys.FindAll(d => d.Value <= Time.timeAsDouble + 1e-9);
                if (due.Count == 0)
                {
                    return;
                }
                destroys.RemoveAll(d => d.Value <= Time.timeAsDouble + 1e-9);
                foreach (KeyValuePair<Object, double> d in due)
                {
                    Lifecycle.DestroyNow(d.Key);
                }
            }
        }

        internal static Coroutine StartCoroutine(IEnumerator routine, GameObject owner, Behaviour behaviour)
        {
            if (routine == null)
            {
                Debug.LogError("Coroutine routine is null");
                return null;
            }
            if (owner != null && !owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(routine, owner, behaviour);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(GameObject owner, Behaviour behaviour)
        {
            foreach (Coroutine c in coroutines)
            {
                if ((owner != null && ReferenceEquals(c.owner, owner))
                    || (behaviour != null && ReferenceEquals(c.behaviour, behaviour)))
                {
                    c.done = true;
                }
            }
        }

        // Runs the coroutine to its next yield; a yielded IEnumerator runs nested.
        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    break;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        c.done = true;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator)
                {
                    c.stack.Push((IEnumerator)current);
                    continue;
                }
                c.wait = current;
                c.yieldFrame = Time.frameCount;
                if (current is WaitForSeconds)
                {
                    c.waitUntil = Time.timeAsDouble + ((WaitForSeconds)current).seconds;
                }
                break;
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done)
                {
                    continue;
                }
                if ((c.owner != null && !c.owner.activeInHierarchy) || (c.behaviour != null && c.behaviour.destroyed))
                {
                    c.done = true;
                    continue;
                }
                bool ready;
                if (c.wait is WaitForEndOfFrame)
                {
                    ready = endOfFrame;
                }
                else if (endOfFrame || c.yieldFrame >= Time.frameCount)
                {
                    ready = false;
                }
                else if (c.wait is WaitForSeconds)
                {
                    ready = Time.timeAsDouble + 1e-9 >= c.waitUntil;
                }
                else if (c.wait is Coroutine)
                {
                    ready = ((Coroutine)c.wait).done;
                }
                else if (c.wait is AsyncOperation)
                {
                    ready = ((AsyncOperation)c.wait).isDone;
                }
                else
                {
                    ready = true;
                }
                if (ready)
                {
                    Step(c);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly GameObject owner;
        internal readonly Behaviour behaviour;
        internal bool done;
        internal object wait;
        internal int yieldFrame;
        internal double waitUntil;

        internal Coroutine(IEnumerator routine, GameObject owner, Behaviour behaviour)
        {
            stack.Push(routine);
            this.owner = owner;
            this.behaviour = behaviour;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public static class Time
    {
        static double scaledTime;
        static double unscaledTimeTotal;

        public static int frameCount { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float time => (float)scaledTime;
        public static float unscaledTime => (float)unscaledTimeTotal;
        internal static double timeAsDouble => scaledTime;

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = 1f / PlayerLoop.FrameRate;
            deltaTime = unscaledDeltaTime * timeScale;
            scaledTime += (double)timeScale / PlayerLoop.FrameRate;
            unscaledTimeTotal += 1.0 / PlayerLoop.FrameRate;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        // Stand-in only: the key is down during the next frame.
        public static void PressKey(KeyCode key) => pressed.Add(key);

        internal static void BeginFrame()
        {
            down.Clear();
            down.UnionWith(pressed);
            pressed.Clear();
        }
    }
}
