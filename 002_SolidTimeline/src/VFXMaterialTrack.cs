/*
 * Timeline track that binds a VisualEffect and holds VFXMaterialAsset clips. While building the
 * mixer, it copies each clip's start, end, ease and duration onto its asset. It then creates a
 * VFXMaterialMixerBehaviour and stores it as the track's resetable behaviour before calling
 * UpdateResetMode. GatherProperties, given a bound effect, rebuilds each entry's offered types and
 * property names against that effect.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.VFX;

namespace Solid.Timeline {
  [TrackColor(0.855f, 0.8623f, 0.87f)]
  [TrackClipType(typeof(VFXMaterialAsset))]
  [TrackBindingType(typeof(VisualEffect))]
  public class VFXMaterialTrack : ResetableTrackAsset {
    /// <summary>
    /// Value types offered in each entry's type choice; SetMaterial is not among them.
    /// </summary>
    private MaterialClipValueInfo.ClipType[] possibleClipTypes = new MaterialClipValueInfo.ClipType[] {
      MaterialClipValueInfo.ClipType.SetColor,
      MaterialClipValueInfo.ClipType.SetFloat,
      MaterialClipValueInfo.ClipType.SetTexture,
      MaterialClipValueInfo.ClipType.SetVector2,
      MaterialClipValueInfo.ClipType.SetVector3,
      MaterialClipValueInfo.ClipType.SetVector4,
    };

    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) {
      foreach (TimelineClip clip in GetClips()) {
        VFXMaterialAsset asset = clip.asset as VFXMaterialAsset;
        if (asset != null) {
          // The asset timing is refreshed from the clip's placement each time the mixer is built,
          // so moved or resized clips reach the mixer's timing maths.
          asset.Start = clip.start;
          asset.End = clip.end;
          asset.EaseOutDuration = clip.easeOutDuration;
          asset.EaseInDuration = clip.easeInDuration;
          asset.Duration = clip.duration;
        }
      }

      var scriptPlayable = ScriptPlayable<VFXMaterialMixerBehaviour>.Create(graph, inputCount);

      this.resetablePlayableBehaviour = scriptPlayable.GetBehaviour();
      UpdateResetMode();

      return scriptPlayable;
    }

    public override void GatherProperties(PlayableDirector director, IPropertyCollector driver) {
      VisualEffect visualEffect = director.GetGenericBinding(this) as VisualEffect;
      if (visualEffect == null)
        return;

      var clips = GetClips().ToArray();
      for (var i = 0; i < clips.Length; i++) {
        VFXMaterialAsset asset = clips[i].asset as VFXMaterialAsset;
        if (asset != null && asset.Infos != null) {
          foreach (MaterialClipValueInfo info in asset.Infos) {
            // Each entry gets its own new list of types, then its name choices are rebuilt for its
            // current type from the bound effect.
            info.PossibleClipTypes = possibleClipTypes.ToList();
            info.UnsetPossiblePropertyNames();
            info.SetPossiblePropertyNames(visualEffect, info.Type);
            // A non-blank name marks the entry valid; a blank one leaves the flag as it was.
            if (!string.IsNullOrWhiteSpace(info.PropertyName)) {
              info.PropertyNameIsValid = true;
            }
          }
        }
      }

      base.GatherProperties(director, driver);
    }
  }
}
