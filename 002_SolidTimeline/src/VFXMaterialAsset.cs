/*
 * Clip asset for VFX material values: like VFXAnimationAsset, it carries track-filled timing and a
 * list of MaterialClipValueInfo entries into a new VFXMaterialBehaviour in CreatePlayable.
 * AddNewInfoEntry appends an entry that takes its property-name and clip-type choices from the
 * first entry.
 */
using UnityEngine;

using UnityEngine.Timeline;

using UnityEngine.Playables;


using UnityEngine.VFX;

using System.Collections.Generic;

namespace Solid.Timeline
{
    [System.Serializable]
    public class VFXMaterialAsset : PlayableAsset, ITimelineClipAsset
    {
        internal VFXMaterialBehaviour template = new VFXMaterialBehaviour();

        /// <summary>
        /// Zero unless the owning track copies the clip's timing in before CreatePlayable reads
        /// these values.
        /// </summary>
        internal double Start = 0.0;
        internal double End = 0.0;
        internal double EaseOutDuration = 0.0;
        internal double EaseInDuration = 0.0;
        internal double Duration = 0.0;

        public System.Collections.Generic.List<MaterialClipValueInfo> Infos;
        public ClipCaps clipCaps => ClipCaps.Blending;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<VFXMaterialBehaviour>.Create(graph, template);
            var playableBehaviour = playable.GetBehaviour();

            playableBehaviour.Infos = Infos;
            playableBehaviour.Start = Start;
            playableBehaviour.End = End;
            playableBehaviour.EaseOutDuration = EaseOutDuration;
            playableBehaviour.EaseInDuration = EaseInDuration;
            playableBehaviour.Duration = Duration;

            return playable;
        }

        /// <summary>
        /// With an empty list the new entry keeps its defaults; otherwise it takes the first
        /// entry's choice lists, so every entry offers the same options.
        /// </summary>
        public void AddNewInfoEntry() // Easy editor fix to not copy properties manually by user/data creator
        {
            MaterialClipValueInfo newInfo = new MaterialClipValueInfo();
            if (Infos.Count > 0)
            {
                newInfo.PossiblePropertyNames = Infos[0].PossiblePropertyNames;
                newInfo.PossibleClipTypes = Infos[0].PossibleClipTypes;
            }
            Infos.Add(newInfo);
        }
    }
}
