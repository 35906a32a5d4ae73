// Stand-in for DOTween (Demigiant's tween engine): tweens, their settings and the manager that steps
// them once per frame on the engine loop with scaled delta time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        InCirc,
        InBounce,
        OutQuad
    }

    public enum LogBehaviour
    {
        Default,
        Verbose,
        ErrorsOnly
    }

    public static class DOTween
    {
        /// <summary>
        /// The settings are accepted and ignored: the stand-in always works as in safe mode (a tween
        /// whose target is destroyed dies quietly) and never recycles tweens.
        /// </summary>
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            TweenManager.Hook();
        }
    }

    /// <summary>
    /// A tween: moves a value from its start to its end over a duration. The start is read when it
    /// first steps unless ChangeStartValue set it. It ends exactly on the end value, then calls
    /// OnComplete once; with loops it restarts from the start value (-1: forever, never completes).
    /// </summary>
    public abstract class Tween
    {
        internal UnityEngine.Object target;
        internal float duration;
        internal int loops = 1;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal bool active = true;
        internal bool started;
        internal int createdFrame;
        private double elapsed;
        private int completedLoops;

        internal abstract void Startup();

        internal abstract void Apply(float ratio);

        internal abstract void ApplyEnd();

        internal void Rewind()
        {
            elapsed = 0;
            completedLoops = 0;
        }

        internal void Step(float deltaTime)
        {
            if (!started)
            {
                started = true;
                Startup();
            }
            elapsed += deltaTime;
            if (elapsed >= duration - TweenManager.Epsilon)
            {
                completedLoops++;
                if (loops >= 0 && completedLoops >= Math.Max(1, loops))
                {
                    Finish(true);
                    return;
                }
                elapsed = duration > TweenManager.Epsilon ? Math.Max(0, elapsed - duration) % duration : 0;
            }
            Apply(Evaluate(ease, duration > 0 ? (float)(elapsed / duration) : 1f));
        }

        internal void Finish(bool complete)
        {
            active = false;
            if (complete)
            {
                ApplyEnd();
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        }

        private static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InCirc:
                    return 1f - (float)Math.Sqrt(1f - t * t);
                case Ease.InBounce:
                    return 1f - OutBounce(1f - t);
                default:
                    return t * (2f - t);
            }
        }

        private static float OutBounce(float t)
        {
            if (t < 1f / 2.75f)
            {
                return 7.5625f * t * t;
            }
            if (t < 2f / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return 7.5625f * t * t + 0.75f;
            }
            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return 7.5625f * t * t + 0.9375f;
            }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }

    public abstract class Tweener : Tween
    {
        internal abstract void SetStart(object value);

        /// <summary>Sets a new start value (and duration when positive) and rewinds to it at once.</summary>
        public Tweener ChangeStartValue(object newStartValue, float newDuration = -1)
        {
            if (!active)
            {
                return this;
            }
            if (newDuration > 0)
            {
                duration = newDuration;
            }
            started = true;
            Rewind();
            SetStart(newStartValue);
            return this;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Stops the tween without OnComplete (unless complete is true). Harmless on null or finished tweens.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active)
            {
                return;
            }
            t.Finish(complete);
        }
    }

    /// <summary>Steps every live tween on PlayerLoop.TweenUpdate, in creation order.</summary>
    internal static class TweenManager
    {
        // UniRx timers use the same margin, so a tween and a timer of one duration end together.
        internal const double Epsilon = 1e-4;

        private static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager()
        {
            PlayerLoop.TweenUpdate += Update;
        }

        /// <summary>Hooks the manager into the frame loop (Spine calls it first to run after DOTween).</summary>
        internal static void Hook()
        {
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            tween.createdFrame = Time.frameCount;
            tweens.Add(tween);
            return tween;
        }

        internal static int Kill(UnityEngine.Object target, bool complete)
        {
            List<Tween> killed = tweens.FindAll(tween => tween.active && tween.target == target);
            killed.ForEach(tween => tween.Finish(complete));
            return killed.Count;
        }

        private static void Update()
        {
            float deltaTime = Time.deltaTime;
            int count = tweens.Count;
            for (int i = 0; i < count; i++)
            {
                Tween tween = tweens[i];
                // A tween starts in the frame after it was made, like the UniRx timers.
                if (!tween.active || tween.createdFrame == Time.frameCount)
                {
                    continue;
                }
                if (tween.target == null)
                {
                    tween.active = false;
                    continue;
                }
                try
                {
                    tween.Step(deltaTime);
                }
                catch (Exception e)
                {
                    tween.active = false;
                    Debug.LogException(e);
                }
            }
            tweens.RemoveAll(tween => !tween.active);
        }
    }
}
