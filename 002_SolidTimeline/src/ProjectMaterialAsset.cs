/*
 * Clip asset for the single-material track, holding a list of property value entries plus timing
 * fields that ProjectMaterialTrack fills before the graph is built. CreatePlayable turns it into a
 * ProjectMaterialBehaviour carrying that data to the mixer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    [Serializable]
    public class ProjectMaterialAsset : PlayableAsset, ITimelineClipAsset
    {
        /// <summary>
        /// These internal fields are not serialized by Unity; the track sets them in
        /// CreateTrackMixer.
        /// </summary>
        internal double Start;
        internal double End;
        internal double EaseOutDuration;
        internal double EaseInDuration;
        internal double Duration;

        public ClipCaps clipCaps
        {
            // Only blending is declared, so Timeline offers blend-in and blend-out between
            // overlapping clips.
            get { return ClipCaps.Blending; }
        }

        internal ProjectMaterialBehaviour template = new ProjectMaterialBehaviour();
        public List<MaterialClipValueInfo> Infos;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            ScriptPlayable<ProjectMaterialBehaviour> playable = ScriptPlayable<ProjectMaterialBehaviour>.Create(graph, template);
            ProjectMaterialBehaviour clone = playable.GetBehaviour();

            // The behaviour shares this asset's list by reference, so edits to the entries show up
            // in the playing clip.
            clone.Infos = Infos;
            clone.Start = Start;
            clone.End = End;
            clone.EaseOutDuration = EaseOutDuration;
            clone.EaseInDuration = EaseInDuration;
            clone.Duration = Duration;

            return playable;
        }

        /// <summary>
        /// A new entry takes the first entry's property-name and clip-type lists, sharing those
        /// list instances with it; on an empty list, it starts with neither.
        /// </summary>
        public void AddNewInfoEntry()
        {
            var info = new MaterialClipValueInfo();

            if (Infos.Count > 0)
            {
                info.PossiblePropertyNames = Infos[0].PossiblePropertyNames;
                info.PossibleClipTypes = Infos[0].PossibleClipTypes;
            }

            Infos.Add(info);
        }
    }
}
