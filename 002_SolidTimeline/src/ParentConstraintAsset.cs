/*
 * Creates the playable for one parent-constraint clip and hands it this clip's settings and
 * TimelineClip.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    [Serializable]
    public class ParentConstraintAsset : PlayableAsset, ITimelineClipAsset
    {
        public ClipCaps clipCaps => ClipCaps.None | ClipCaps.Blending;
        private ParentConstraintBehaviour template = new ParentConstraintBehaviour();
        internal TimelineClip Clip;
        public Color ClipColor;

        public ParentConstraintInfo Info;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            // Create copies the template, so the fields below are set on that copy and not on the
            // template.
            var playable = ScriptPlayable<ParentConstraintBehaviour>.Create(graph, template);
            ParentConstraintBehaviour clone = playable.GetBehaviour();

            // Info is a class, so the behaviour shares this asset's object instead of holding a
            // copy.
            clone.Info = this.Info;
            clone.Clip = this.Clip;
            return playable;
        }
    }
}
