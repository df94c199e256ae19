/*
 * Clip asset for transform clips; CreatePlayable builds a TransformBehaviour from the template and
 * copies the Info, the clip timings and the owning TimelineClip onto it.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    [Serializable]
    public class TransformAsset : PlayableAsset, ITimelineClipAsset
    {
        /// <summary>
        /// These are internal and not serialized by Unity, so they hold values only after code in
        /// this assembly sets them.
        /// </summary>
        internal double Start;
        internal double End;
        internal double EaseOutDuration;
        internal double EaseInDuration;
        internal double Duration;
        internal TimelineClip Clip;

        public Color ClipColor;

        public TransformInfo Info;

        private TransformBehaviour template = new TransformBehaviour();


        /// <summary>
        /// Blending lets overlapping clips cross-fade, which gives the mixer fractional weights.
        /// </summary>
        public ClipCaps clipCaps
        {
            get { return ClipCaps.Blending; }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<TransformBehaviour>.Create(graph, template);
            TransformBehaviour clone = playable.GetBehaviour();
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
