/*
 * Timeline track that drives properties of a single bound Material using ProjectMaterialAsset
 * clips. CreateTrackMixer copies each clip's timing onto its asset and creates a
 * ProjectMaterialMixerBehaviour with the reset flag applied. GatherProperties refreshes each
 * entry's allowed clip types and property names from the bound material and checks whether a named
 * property exists.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    [TrackColor(0.855f, 0.8623f, 0.87f)]
    [TrackClipType(typeof(ProjectMaterialAsset))]
    [TrackBindingType(typeof(Material))]
    public class ProjectMaterialTrack : ResetableTrackAsset
    {
        /// <summary>
        /// SetMaterial is not offered here, as the binding is the material itself.
        /// </summary>
        private MaterialClipValueInfo.ClipType[] possibleClipTypes =
            new MaterialClipValueInfo.ClipType[] {
                MaterialClipValueInfo.ClipType.SetColor,
                MaterialClipValueInfo.ClipType.SetFloat,
                MaterialClipValueInfo.ClipType.SetTexture,
                MaterialClipValueInfo.ClipType.SetVector4
            };

        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            var clips = GetClips();

            // Timing is copied so that CreatePlayable hands each clip behaviour the clip's current
            // placement.
            foreach (TimelineClip clip in clips)
            {
                var asset = clip.asset as ProjectMaterialAsset;

                if (asset != null )
                {
                    asset.Start = clip.start;
                    asset.End = clip.end;
                    asset.EaseOutDuration = clip.easeOutDuration;
                    asset.EaseInDuration = clip.easeInDuration;
                    asset.Duration = clip.duration;
                }
            }

            ScriptPlayable<ProjectMaterialMixerBehaviour> scriptPlayable = ScriptPlayable<ProjectMaterialMixerBehaviour>.Create(graph, inputCount);

            resetablePlayableBehaviour = scriptPlayable.GetBehaviour();

            // Only the reset flag is pushed, since this mixer has no material-cache setting.
            UpdateResetMode();

            return scriptPlayable;
        }

        public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
            // Without a bound material, no entry is refreshed and the base implementation is
            // skipped.
            var trackMaterial = director.GetGenericBinding(this) as Material;
            if (trackMaterial == null)
                return;

            var clips = GetClips().ToArray();

            foreach (TimelineClip clip in clips)
            {
                var asset = clip.asset as ProjectMaterialAsset;

                if (asset != null && asset.Infos != null)
                {
                    foreach (var info in asset.Infos)
                    {
                        info.PossibleClipTypes = possibleClipTypes.ToList();
                        info.UnsetPossiblePropertyNames();
                        info.SetPossiblePropertyNames(trackMaterial, info.Type);
                        
                        // With an empty name, PropertyNameIsValid keeps whatever value it had
                        // before.
                        if(string.IsNullOrWhiteSpace(info.PropertyName) == false )
                        {
                            info.PropertyNameIsValid = trackMaterial.HasProperty(info.PropertyName);
                        }
                    }
                }
            }

            base.GatherProperties(director, driver);
        }
    }
}
