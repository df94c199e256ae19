/*
 * Clip asset for a timeline-player action; CreatePlayable builds a behaviour from the template and
 * hands it the action Info, the clip timings and the TimelineClip itself.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    [Serializable]
    public class TimelinePlayerActionAsset : PlayableAsset, ITimelineClipAsset
    {
        internal double Start;
        internal double End;
        internal double EaseOutDuration;
        internal double EaseInDuration;
        internal double Duration;
        /// <summary>
        /// The owning clip, set by TimelinePlayerActionTrack.CreateTrackMixer along with the
        /// timings.
        /// </summary>
        internal TimelineClip Clip;

        public TimelinePlayerActionInfo Info;
        /// <summary>
        /// Private with no SerializeField, so Unity does not serialize it; each clip's behaviour is
        /// created from it and then filled in.
        /// </summary>
        private TimelinePlayerActionBehaviour template = new TimelinePlayerActionBehaviour();

        public ClipCaps clipCaps
        {
            get { return ClipCaps.Blending; }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<TimelinePlayerActionBehaviour>.Create(graph, template);
            TimelinePlayerActionBehaviour clone = playable.GetBehaviour();
            clone.Start = Start;
            clone.End = End;
            clone.EaseOutDuration = EaseOutDuration;
            clone.EaseInDuration = EaseInDuration;
            clone.Duration = Duration;
            clone.Info = Info;
            clone.Clip = Clip;
            return playable;
        }
    }
}
