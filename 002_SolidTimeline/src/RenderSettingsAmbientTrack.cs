/*
 * Track for ambient-lighting clips that needs no bound object; building its mixer writes each
 * clip's timing onto its asset and then returns the ambient mixer.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    [TrackColor(0.855f, 0.8623f, 0.87f)]
    [TrackClipType(typeof(RenderSettingsAmbientAsset))]
    [TrackBindingType(null)]
    public class RenderSettingsAmbientTrack : TrackAsset
    {
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            // Runs each time the mixer is created, so timings are refreshed from the clips on
            // every graph build; clips whose asset is not a RenderSettingsAmbientAsset are
            // skipped.
            foreach (TimelineClip clip in GetClips())
            {
                RenderSettingsAmbientAsset asset = clip.asset as RenderSettingsAmbientAsset;
                if (asset != null)
                {
                    // Pass through duration to clip at runtime
                    asset.Start = clip.start;
                    asset.End = clip.end;
                    asset.EaseOutDuration = clip.easeOutDuration;
                    asset.EaseInDuration = clip.easeInDuration;
                    asset.Duration = clip.duration;
                }
            }

            return ScriptPlayable<RenderSettingsAmbientMixerBehaviour>.Create(graph, inputCount);
        }
    }
}
