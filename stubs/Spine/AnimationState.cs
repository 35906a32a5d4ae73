// Stand-in for the Spine runtime (spine-csharp 3.x): animation tracks with a fixed placeholder length
// that raise Complete at their end, without any skeleton data or drawing.
using System.Collections.Generic;

namespace Spine
{
    public class TrackEntry
    {
        // Every animation lasts this long: the stand-in has no skeleton data.
        internal const float Duration = 1f;

        internal readonly string name;
        internal readonly bool loop;

        internal TrackEntry(string name, bool loop)
        {
            this.name = name;
            this.loop = loop;
        }

        public float Time { get; set; }
    }

    public class AnimationState
    {
        public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

        private readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public AnimationState()
        {
            TimeScale = 1f;
        }

        /// <summary>Raised when a track reaches the end of its animation (each loop for looping ones).</summary>
        public event CompleteDelegate Complete;

        public float TimeScale { get; set; }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            while (tracks.Count <= trackIndex)
            {
                tracks.Add(null);
            }
            TrackEntry entry = new TrackEntry(animationName, loop);
            tracks[trackIndex] = entry;
            return entry;
        }

        internal TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < tracks.Count ? tracks[trackIndex] : null;
        }

        /// <summary>Advances every track; a handler may set animations or the time scale re-entrantly.</summary>
        internal void Update(float delta)
        {
            delta *= TimeScale;
            if (delta <= 0)
            {
                return;
            }
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry entry = tracks[i];
                if (entry == null)
                {
                    continue;
                }
                float previous = entry.Time;
                entry.Time = previous + delta;
                bool completed = entry.loop
                    ? (int)(entry.Time / TrackEntry.Duration) > (int)(previous / TrackEntry.Duration)
                    : previous < TrackEntry.Duration && entry.Time >= TrackEntry.Duration;
                if (completed && Complete != null)
                {
                    Complete(this, i, (int)(entry.Time / TrackEntry.Duration));
                }
            }
        }
    }
}
