/*
 * Defines a Timeline track bound to a VisualEffect whose clips are VFXMaterialAsset2. When the
 * graph is built, it copies each clip's timing into its asset and creates the mixer playable. When
 * properties are gathered, it refreshes each clip info's allowed setter kinds and property names
 * from the bound effect.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.VFX;

namespace Solid.Timeline
{
    [TrackColor(0.855f, 0.8623f, 0.870f)]
    [TrackClipType(typeof(VFXMaterialAsset2))]
    [TrackBindingType(typeof(VisualEffect))]
    public class VFXMaterialTrack2 : ResetableTrackAsset
    {
        /// <summary>
        /// The setter kinds offered to every clip info in GatherProperties.
        /// </summary>
        private MaterialClipValueInfo.ClipType[] possibleClipTypes = new MaterialClipValueInfo.ClipType[] {
            MaterialClipValueInfo.ClipType.SetColor,    
            MaterialClipValueInfo.ClipType.SetFloat,    
            MaterialClipValueInfo.ClipType.SetTexture,    
            MaterialClipValueInfo.ClipType.SetVector2,    
            MaterialClipValueInfo.ClipType.SetVector3,    
            MaterialClipValueInfo.ClipType.SetVector4
        };

        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            foreach (var clip in GetClips())
            {
                var materialAsset = (clip.asset as VFXMaterialAsset2);
                if (materialAsset != null)
                {
                    // Copies the clip's placement and easing onto the asset, since those values
                    // live on the TimelineClip rather than on the asset.
                    materialAsset.Start = clip.start;
                    materialAsset.End = clip.end;
                    materialAsset.EaseOutDuration = clip.easeOutDuration;
                    materialAsset.EaseInDuration = clip.easeInDuration;
                    materialAsset.Duration = clip.duration;
                }
            }

            var scriptPlayable = ScriptPlayable<VFXMaterialMixerBehaviour2>.Create(graph, inputCount);
            // The mixer behaviour is stored in the inherited field before UpdateResetMode is
            // called.
            resetablePlayableBehaviour = scriptPlayable.GetBehaviour();
            UpdateResetMode();
            return scriptPlayable;
        }

        public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
            // Without a bound VisualEffect the method returns early, and base.GatherProperties is
            // skipped as well.
            var visualEffect = director.GetGenericBinding(this) as VisualEffect;
            if(visualEffect == null)
            {
                return;
            }

            var clips = GetClips().ToArray();
            foreach (var clip in clips)
            {
                var materialAsset = (clip.asset as VFXMaterialAsset2);
                if (materialAsset != null && materialAsset.Infos != null)
                {
                    foreach (var info in materialAsset.Infos)
                    {
                        info.PossibleClipTypes = possibleClipTypes.ToList();
                        // Clears the old name list before rebuilding it for the info's current
                        // Type against the bound effect.
                        info.UnsetPossiblePropertyNames();
                        info.SetPossiblePropertyNames(visualEffect, info.Type);

                        // Only marks the name as valid when it is non-blank; a blank name leaves
                        // PropertyNameIsValid unchanged.
                        if(!string.IsNullOrWhiteSpace(info.PropertyName))
                        {
                            info.PropertyNameIsValid = true;
                        }
                    }
                }
            }

            base.GatherProperties(director, driver);
        }
    }
}
