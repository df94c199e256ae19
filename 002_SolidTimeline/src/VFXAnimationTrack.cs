/*
 * Timeline track bound to a VisualEffect whose clips are VFXAnimationAssets. Before creating the
 * mixer it copies each clip's start, end, ease durations and duration into its asset. The asset
 * passes those values on to its behaviour in CreatePlayable. The track then creates a
 * VFXAnimatonMixerBehaviour with one input per clip and registers it as the resettable behaviour.
 */
using UnityEngine;

using UnityEngine.VFX;

using UnityEngine.Timeline;

using UnityEngine.Playables;

namespace Solid.Timeline
{
    [TrackColor(0.855f, 0.8623f, 0.87f)]
    [TrackClipType(typeof(VFXAnimationAsset))]
    [TrackBindingType(typeof(VisualEffect))]
    public class VFXAnimationTrack : ResetableTrackAsset
    {
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            var clips = GetClips();
            foreach (var clip in clips)
            {
                var asset = clip.asset as VFXAnimationAsset;
                if(asset != null)
                {
                    asset.Start = clip.start;
                    asset.End = clip.end;
                    asset.EaseOutDuration = clip.easeOutDuration;
                    asset.EaseInDuration = clip.easeInDuration;
                    asset.Duration = clip.duration;
                }
            }
            var result = ScriptPlayable<VFXAnimatonMixerBehaviour>.Create(graph, inputCount);
            resetablePlayableBehaviour = result.GetBehaviour();
            UpdateResetMode();

            return result;
        }
    }
}
