/*
 * Drives material properties on a set of renderers from a Timeline track whose clips are
 * RendererMaterialAsset entries and whose binding is a MaterialTrackInfo. CreateTrackMixer first
 * copies each clip's placement onto its asset. It then creates a
 * MultiRendererMaterialMixerBehaviour and pushes the reset and material-cache flags into it.
 * GatherProperties re-validates every clip entry against the bound renderers each time the
 * director gathers properties. It refreshes the allowed clip types, checks whether the material
 * slot index exists on some renderer, and lists the property names that slot's material offers.
 * During that check, a SetMaterial entry in the same clip stands in for the renderer's own
 * material at that slot.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    [TrackColor(0.855f, 0.8623f, 0.87f)]
    [TrackClipType(typeof(RendererMaterialAsset))]
    [TrackBindingType(typeof(MaterialTrackInfo))]
    public class MultiRendererMaterialTrack : ResetableTrackAsset, IColoredTrackAsset
    {
        /// <summary>
        /// Serialized colour handed out by GetClipColor.
        /// </summary>
        [SerializeField]
        private Color ClipColor = new Color(0.5137255f, 0.227451f, 0.5176471f);
        /// <summary>
        /// Serialized default for the mixer's material caching; it reaches the mixer only through
        /// UpdateCacheMaterials.
        /// </summary>
        [SerializeField]
        protected bool cacheMaterials = true;

        /// <summary>
        /// Setting this forwards the flag at once, so an already created mixer sees the change
        /// without being rebuilt.
        /// </summary>
        protected bool CacheMaterials {
            get { return cacheMaterials; }
            set {
                cacheMaterials = value;
                UpdateCacheMaterials();
            }
        }

        /// <summary>
        /// Does nothing until CreateTrackMixer has stored the mixer, which is why CreateTrackMixer
        /// calls it again after creation.
        /// </summary>
        protected void UpdateCacheMaterials() {
            if( resetablePlayableBehaviour != null ) {
                ( resetablePlayableBehaviour as MultiRendererMaterialMixerBehaviour ).CacheMaterials = CacheMaterials;
            }
        }

        /// <summary>
        /// Clip types offered to each entry in the editor; unlike the single-material track, this
        /// list includes SetMaterial.
        /// </summary>
        private MaterialClipValueInfo.ClipType[] possibleClipTypes =
            new MaterialClipValueInfo.ClipType[] {
                MaterialClipValueInfo.ClipType.SetColor,
                MaterialClipValueInfo.ClipType.SetFloat,
                MaterialClipValueInfo.ClipType.SetTexture,
                MaterialClipValueInfo.ClipType.SetVector4,
                MaterialClipValueInfo.ClipType.SetMaterial
            };

        private bool materialIsMissing;

        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            // Each asset gets the clip's current start, end, eases and duration, so that
            // CreatePlayable, which copies these fields onto the clip behaviour, works with
            // up-to-date timing.
            var clips = GetClips();

            foreach (TimelineClip clip in clips)
            {
                var asset = clip.asset as RendererMaterialAsset;

                if (asset != null)
                {
                    asset.Start = clip.start;
                    asset.End = clip.end;
                    asset.EaseOutDuration = clip.easeOutDuration;
                    asset.EaseInDuration = clip.easeInDuration;
                    asset.Duration = clip.duration;
                }
            }

            // The mixer gets one input per clip; its behaviour is kept so the flag setters can
            // reach it later.
            ScriptPlayable<MultiRendererMaterialMixerBehaviour> scriptPlayable = ScriptPlayable<MultiRendererMaterialMixerBehaviour>.Create(graph, inputCount);

            resetablePlayableBehaviour = scriptPlayable.GetBehaviour();

            // Both flags are pushed here because their setters may have run while no mixer
            // existed.
            UpdateResetMode();
            UpdateCacheMaterials();

            return scriptPlayable;
        }

        public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
            // Without a MaterialTrackInfo binding, no entry is validated and the base
            // implementation is skipped.
            var trackBinding = director.GetGenericBinding(this) as MaterialTrackInfo;
            if (trackBinding == null)
                return;

            var clips = GetClips().ToArray();

            foreach (TimelineClip clip in clips)
            {
                var asset = clip.asset as RendererMaterialAsset;

                if (asset != null && asset.Infos != null)
                {
                    var infos = asset.Infos;
                    foreach (var info in infos)
                    {
                        // The flags and property names are cleared before the renderer loop, so an
                        // entry only ends up valid if some bound renderer confirms it.
                        info.PossibleClipTypes = possibleClipTypes.ToList();
                        info.IsIndexValid = false;
                        info.PropertyNameIsValid = false;
                        info.UnsetPossiblePropertyNames();

                        // An index counts as valid if any renderer has that many slots. For
                        // example, index 2 with renderers of 2 and 3 slots fails on the first
                        // renderer and is set valid by the second.
                        foreach (Renderer renderer in trackBinding.Renderers)
                        {
                            if (info.Index >= 0 && info.Index < renderer.sharedMaterials.Length)
                            {
                                info.IsIndexValid = true;
                                // The slot's material may be replaced by a SetMaterial entry of
                                // the same clip, so names are listed for the material the clip
                                // will actually use.
                                var material = GetMaterialForIndex(info.Index, renderer, infos);

                                if (material != null)
                                {
                                    info.SetPossiblePropertyNames(material, info.Type);

                                    // The first renderer that yields a usable material decides
                                    // validity for a non-empty name; with an empty name, the loop
                                    // goes on to the next renderer.
                                    if(string.IsNullOrWhiteSpace(info.PropertyName) == false )
                                    {
                                        info.PropertyNameIsValid = material.HasProperty(info.PropertyName);
                                        break;
                                    }
                                }
                                else
                                {
                                    materialIsMissing = true;
                                    Debug.LogError("Missing material on Gameobject: " + renderer.gameObject.name);
                                }
                            }
                        }
                    }
                }
            }

            base.GatherProperties(director, driver);
        }

        public Color GetClipColor()
        {
            return ClipColor;
        }

        /// <summary>
        /// Starts from the renderer's shared material at the index, then takes the value of every
        /// SetMaterial entry with the same index and a non-null material, so the last such entry in
        /// the list wins. For example, entries for index 1 with materials A and then B give B.
        /// </summary>
        private Material GetMaterialForIndex(int index, Renderer renderer, List<RendererMaterialClipValueInfo> list)
        {
            Material material = renderer.sharedMaterials[index];
            foreach (var info in list)
            {
                if (info.Type == MaterialClipValueInfo.ClipType.SetMaterial && info.Index == index && info.ValueMaterial != null)
                {
                    material = info.ValueMaterial;
                }
            }
            return material;
        }
    }
}
