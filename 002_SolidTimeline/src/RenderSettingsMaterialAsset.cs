/*
 * Clip asset for one skybox material property; CreatePlayable builds a behaviour from the template
 * and copies the property Info and the clip timings onto it.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    [Serializable]
    public class RenderSettingsMaterialAsset : PlayableAsset, ITimelineClipAsset
    {
        /// <summary>
        /// Set from the TimelineClip by RenderSettingsMaterialTrack.CreateTrackMixer, then passed
        /// on to each behaviour that is created.
        /// </summary>
        internal double Start;
        internal double End;
        internal double EaseOutDuration;
        internal double EaseInDuration;
        internal double Duration;

        public RenderSettingsMaterialInfo Info;
        internal RenderSettingsMaterialBehaviour template = new RenderSettingsMaterialBehaviour();


        /// <summary>
        /// Blending lets clips overlap and ease, which gives the mixer the fractional input weights
        /// it lerps by.
        /// </summary>
        public ClipCaps clipCaps
        {
            get { return ClipCaps.Blending; }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<RenderSettingsMaterialBehaviour>.Create(graph, template);
            RenderSettingsMaterialBehaviour clone = playable.GetBehaviour();
            clone.Info = Info;
            clone.Start = Start;
            clone.End = End;
            clone.EaseOutDuration = EaseOutDuration;
            clone.EaseInDuration = EaseInDuration;
            clone.Duration = Duration;
            return playable;
        }
    }
}
