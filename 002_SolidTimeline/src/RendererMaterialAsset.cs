/*
 * Clip asset for the multi-renderer track, holding value entries that each carry a material slot
 * index, plus timing fields that the track fills before the graph is built. CreatePlayable copies
 * the entry list reference and the timing onto a new RendererMaterialBehaviour.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    [Serializable]
    public class RendererMaterialAsset : PlayableAsset, ITimelineClipAsset
    {
        /// <summary>
        /// Internal fields, not serialized by Unity, set by
        /// MultiRendererMaterialTrack.CreateTrackMixer.
        /// </summary>
        internal double Start;
        internal double End;
        internal double EaseOutDuration;
        internal double EaseInDuration;
        internal double Duration;

        public ClipCaps clipCaps
        {
            get { return ClipCaps.Blending; }
        }

        internal RendererMaterialBehaviour template = new RendererMaterialBehaviour();
        public Color ClipColor;
        public List<RendererMaterialClipValueInfo> Infos;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            ScriptPlayable<RendererMaterialBehaviour> playable = ScriptPlayable<RendererMaterialBehaviour>.Create(graph, template);
            RendererMaterialBehaviour clone = playable.GetBehaviour();

            // The entry list is shared by reference with the behaviour, not copied.
            clone.Infos = Infos;
            clone.Start = Start;
            clone.End = End;
            clone.EaseOutDuration = EaseOutDuration;
            clone.EaseInDuration = EaseInDuration;
            clone.Duration = Duration;

            return playable;
        }

        /// <summary>
        /// A new entry takes the first entry's property-name and clip-type lists, sharing them; on
        /// an empty list, it starts without them.
        /// </summary>
        public void AddNewInfoEntry()
        {
            var info = new RendererMaterialClipValueInfo();

            if (Infos.Count > 0)
            {
                info.PossiblePropertyNames = Infos[0].PossiblePropertyNames;
                info.PossibleClipTypes = Infos[0].PossibleClipTypes;
            }

            Infos.Add(info);
        }
    }
}
