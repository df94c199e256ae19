/*
 * Defines a blendable clip that tweens color properties on one material slot of a Renderer. The
 * track writes the clip timing into the internal fields. CreatePlayable copies them, the material
 * index and the Infos list into a clone of the template behaviour, which
 * RendererColorTweenMixerBehaviour reads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    [System.Serializable]
    public class RendererColorTweenAsset : PlayableAsset, ITimelineClipAsset
    {
        internal RendererColorTweenBehaviour template = new RendererColorTweenBehaviour();
        internal double Start;
        internal double End;
        internal double EaseOutDuration;
        internal double EaseInDuration;
        internal double Duration;
        /// <summary>
        /// Internal, so not serialized; it is copied to the behaviour as it stands when
        /// CreatePlayable runs.
        /// </summary>
        internal int MaterialIndex;
        public List<RendererColorTweenInfo> Infos;

        public ClipCaps clipCaps
        {
            get { return ClipCaps.Blending; }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<RendererColorTweenBehaviour>.Create(graph, template);
            RendererColorTweenBehaviour clone = playable.GetBehaviour();
            // The list is shared with the asset, not copied.
            clone.Infos = Infos;
            clone.Start = Start;
            clone.End = End;
            clone.EaseOutDuration = EaseOutDuration;
            clone.EaseInDuration = EaseInDuration;
            clone.Duration = Duration;
            clone.MaterialIndex = MaterialIndex;
            return playable;
        }
    }

    [System.Serializable]
    public class RendererColorTweenBehaviour : PlayableBehaviour
    {
        public double Start;
        public double End;
        public double EaseOutDuration;
        public double EaseInDuration;
        public double Duration;
        public int MaterialIndex;
        public List<RendererColorTweenInfo> Infos;
    }
}
