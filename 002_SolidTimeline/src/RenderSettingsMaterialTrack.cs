/*
 * Track for skybox material clips that needs no bound object; building its mixer copies each
 * clip's start, end, ease and duration onto its RenderSettingsMaterialAsset, then creates the
 * material mixer with inputCount inputs.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    [TrackColor(0.855f, 0.8623f, 0.87f)]
    [TrackClipType(typeof(RenderSettingsMaterialAsset))]
    [TrackBindingType(null)]
    public class RenderSettingsMaterialTrack : TrackAsset
    {
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            // The copy is redone on every mixer creation, so edited clip timings reach the
            // behaviours the next time the graph is built.
            foreach (TimelineClip clip in GetClips())
            {
                RenderSettingsMaterialAsset asset = clip.asset as RenderSettingsMaterialAsset;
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

            return ScriptPlayable<RenderSettingsMaterialMixerBehaviour>.Create(graph, inputCount);
        }
    }
}
