// Stand-in for spine-unity 3.x (SkeletonAnimation, SkeletonGraphic): behaviours that own an
// AnimationState and advance it each frame while they are active and enabled; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonAnimation : MonoBehaviour, ISkeletonUpdate
    {
        public float timeScale = 1f;

        public Spine.AnimationState AnimationState
        {
            get { return SkeletonLoop.StateOf(this); }
        }

        /// <summary>The name last set on track 0.</summary>
        public string AnimationName
        {
            get
            {
                TrackEntry entry = AnimationState.GetCurrent(0);
                return entry == null ? null : entry.name;
            }
        }

        private void OnEnable()
        {
            SkeletonLoop.Register(this);
        }

        private void OnDisable()
        {
            SkeletonLoop.Unregister(this);
        }

        void ISkeletonUpdate.Advance(float deltaTime)
        {
            AnimationState.Update(deltaTime * timeScale);
        }
    }

    public class SkeletonGraphic : MonoBehaviour, ISkeletonUpdate
    {
        public Spine.AnimationState AnimationState
        {
            get { return SkeletonLoop.StateOf(this); }
        }

        private void OnEnable()
        {
            SkeletonLoop.Register(this);
        }

        private void OnDisable()
        {
            SkeletonLoop.Unregister(this);
        }

        void ISkeletonUpdate.Advance(float deltaTime)
        {
            AnimationState.Update(deltaTime);
        }
    }

    internal interface ISkeletonUpdate
    {
        void Advance(float deltaTime);
    }

    /// <summary>
    /// Advances the enabled skeletons on PlayerLoop.TweenUpdate, after DOTween. Each behaviour's
    /// AnimationState is kept here, outside its fields, so an Instantiate clone gets its own.
    /// </summary>
    internal static class SkeletonLoop
    {
        private static readonly ConditionalWeakTable<MonoBehaviour, AnimationState> states = new ConditionalWeakTable<MonoBehaviour, AnimationState>();
        private static readonly List<ISkeletonUpdate> running = new List<ISkeletonUpdate>();

        static SkeletonLoop()
        {
            DG.Tweening.TweenManager.Hook();
            PlayerLoop.TweenUpdate += Update;
        }

        internal static AnimationState StateOf(MonoBehaviour owner)
        {
            return states.GetValue(owner, key => new AnimationState());
        }

        internal static void Register(ISkeletonUpdate skeleton)
        {
            if (!running.Contains(skeleton))
            {
                running.Add(skeleton);
            }
        }

        internal static void Unregister(ISkeletonUpdate skeleton)
        {
            running.Remove(skeleton);
        }

        private static void Update()
        {
            foreach (ISkeletonUpdate skeleton in running.ToArray())
            {
                // Skips skeletons disabled or destroyed by an earlier handler in this frame.
                if (!running.Contains(skeleton) || (UnityEngine.Object)skeleton == null)
                {
                    continue;
                }
                try
                {
                    skeleton.Advance(Time.deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
