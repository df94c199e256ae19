/*
 * Defines a blendable clip carrying ambient lighting settings in Info plus clip timing.
 * CreatePlayable copies Info and the timing fields into a clone of the template behaviour, one per
 * clip.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    [System.Serializable]
    public class RenderSettingsAmbientAsset : PlayableAsset, ITimelineClipAsset
    {
        internal RenderSettingsAmbientBehaviour template = new RenderSettingsAmbientBehaviour();
        /// <summary>
        /// These internal fields are not serialized by Unity, so they hold only what is written at
        /// runtime and must be set before CreatePlayable copies them.
        /// </summary>
        internal double Start;
        internal double End;
        internal double EaseOutDuration;
        internal double EaseInDuration;
        internal double Duration;

        public RenderSettingsAmbientInfo Info;

        public ClipCaps clipCaps
        {
            get { return ClipCaps.Blending; }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<RenderSettingsAmbientBehaviour>.Create(graph, template);
            RenderSettingsAmbientBehaviour clone = playable.GetBehaviour();
            // The behaviour shares this Info instance rather than a copy.
            clone.Info = Info;
            clone.Start = Start;
            clone.End = End;
            clone.EaseOutDuration = EaseOutDuration;
            clone.EaseInDuration = EaseInDuration;
            clone.Duration = Duration;
            return playable;
        }
    }

    [System.Serializable]
    public class RenderSettingsAmbientBehaviour : PlayableBehaviour
    {
        public RenderSettingsAmbientInfo Info;
        public double Start;
        public double End;
        public double EaseOutDuration;
        public double EaseInDuration;
        public double Duration;
    }
}
