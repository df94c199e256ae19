/*
 * Clip asset for VFX property animation: it keeps the list of VFXAnimationInfo entries and the
 * timing values the track fills in, and hands both to a new VFXAnimationBehaviour when the clip's
 * playable is created.
 */
using UnityEngine;

using UnityEngine.VFX;

using UnityEngine.Timeline;

using UnityEngine.Playables;

namespace Solid.Timeline
{
    [System.Serializable]
    public class VFXAnimationAsset : PlayableAsset, ITimelineClipAsset
    {
        internal VFXAnimationBehaviour template = new VFXAnimationBehaviour();

        /// <summary>
        /// These stay zero until VFXAnimationTrack.CreateTrackMixer copies the clip's timeline
        /// times in.
        /// </summary>
        internal double Start = 0.0;
        internal double End = 0.0;
        internal double EaseOutDuration = 0.0;
        internal double EaseInDuration = 0.0;
        internal double Duration = 0.0;

        public System.Collections.Generic.List<VFXAnimationInfo> Infos;
        /// <summary>
        /// Blending lets clips overlap, so the mixer sees input weights between 0 and 1.
        /// </summary>
        public ClipCaps clipCaps => ClipCaps.Blending;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<VFXAnimationBehaviour>.Create(graph, template);
            var playableBehaviour = playable.GetBehaviour();

            playableBehaviour.Infos = Infos;
            playableBehaviour.Start = Start;
            playableBehaviour.End = End;
            playableBehaviour.EaseOutDuration = EaseOutDuration;
            playableBehaviour.EaseInDuration = EaseInDuration;
            playableBehaviour.Duration = Duration;

            return playable;
        }
    }
}
