/*
 * Timeline track whose clips set skybox material properties. When the graph is built, it copies
 * each clip's timing onto its ProjectMaterialAsset and creates a SkyboxMaterialMixerBehaviour with
 * inputCount inputs. GatherProperties refreshes each clip entry's offered types and property names
 * from the current skybox.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    [TrackColor(0.855f, 0.8623f, 0.87f)]
    [TrackClipType(typeof(ProjectMaterialAsset))]
    public class SkyboxMaterialTrack : TrackAsset
    {
        /// <summary>
        /// SetMaterial is left out, so entries are offered only the four property types the mixer
        /// blends or sets.
        /// </summary>
        private MaterialClipValueInfo.ClipType[] possibleClipTypes = new MaterialClipValueInfo.ClipType[] {
            MaterialClipValueInfo.ClipType.SetColor,
            MaterialClipValueInfo.ClipType.SetFloat,
            MaterialClipValueInfo.ClipType.SetTexture,
            MaterialClipValueInfo.ClipType.SetVector4,
        };

        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            // Timing is copied when the mixer is created, so these asset fields reflect the clip
            // as it was at graph build. Clips with another asset type are skipped.
            foreach (TimelineClip clip in GetClips())
            {
                var asset = clip.asset as ProjectMaterialAsset;
                if (asset != null)
                {
                    asset.Start = clip.start;
                    asset.End = clip.end;
                    asset.EaseOutDuration = clip.easeOutDuration;
                    asset.EaseInDuration = clip.easeInDuration;
                    asset.Duration = clip.duration;
                }
            }

            return ScriptPlayable<SkyboxMaterialMixerBehaviour>.Create(graph, inputCount);
        }

        public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
            foreach (TimelineClip clip in GetClips())
            {
                var asset = clip.asset as ProjectMaterialAsset;
                if (asset != null)
                {
                    if (asset.Infos != null)
                    {
                        foreach (MaterialClipValueInfo item in asset.Infos)
                        {
                            // Each entry's lists are rebuilt on every call, so they follow the
                            // skybox as it is at that moment.
                            item.PossibleClipTypes = new List<MaterialClipValueInfo.ClipType>(possibleClipTypes);
                            item.UnsetPossiblePropertyNames();
                            item.SetPossiblePropertyNames(RenderSettings.skybox, item.Type);

                            // A blank name, or no skybox, leaves PropertyNameIsValid as it was.
                            if (!string.IsNullOrWhiteSpace(item.PropertyName) && RenderSettings.skybox != null)
                            {
                                item.PropertyNameIsValid = RenderSettings.skybox.HasProperty(item.PropertyName);
                            }
                        }
                    }
                }
            }

            base.GatherProperties(director, driver);
        }
    }
}
