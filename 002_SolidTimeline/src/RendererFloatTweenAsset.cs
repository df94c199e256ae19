/*
 * Defines a blendable clip that tweens float properties on one material slot of a Renderer. The
 * track writes the clip timing into the internal fields. CreatePlayable copies them, the material
 * index and the Infos list into a clone of the template, which RendererFloatTweenMixerBehaviour
 * reads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    [System.Serializable]
    public class RendererFloatTweenAsset : PlayableAsset, ITimelineClipAsset
    {
        /// <summary>
        /// ScriptPlayable.Create clones this template, and the clone's MaterialIndex is then
        /// replaced by the asset's value.
        /// </summary>
        readonly RendererFloatTweenBehaviour template = new RendererFloatTweenBehaviour(){MaterialIndex = 0 };
        internal double Start;
        internal double End;
        internal double EaseOutDuration;
        internal double EaseInDuration;
        internal double Duration;
        internal int MaterialIndex;
        public List<RendererFloatTweenInfo> Infos;

        public ClipCaps clipCaps
        {
            get { return ClipCaps.Blending; }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<RendererFloatTweenBehaviour>.Create(graph, template);
            var clone = playable.GetBehaviour();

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
    public class RendererFloatTweenBehaviour : PlayableBehaviour
    {
        public double Start;
        public double End;
        public double EaseOutDuration;
        public double EaseInDuration;
        public double Duration;
        public int MaterialIndex;
        public List<RendererFloatTweenInfo> Infos;
    }
}
