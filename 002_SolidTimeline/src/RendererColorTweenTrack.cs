/*
 * Sets up a timeline track bound to a Renderer whose clips tween material colors. Each
 * RendererColorTweenAsset first gets its clip's start, end, ease durations and duration, and its
 * CreatePlayable then copies them into the clip behaviour. The mixer has one input per clip.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    [TrackColor(0.855f, 0.8623f, 0.87f)]
    [TrackClipType(typeof(RendererColorTweenAsset))]
    [TrackBindingType(typeof(Renderer))]
    public class RendererColorTweenTrack : TrackAsset
    {
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            var timelineClips = GetClips();
            foreach (var timelineClip in timelineClips)
            {
                // Only timing is written here; MaterialIndex is left as it is.
                if (timelineClip.asset is RendererColorTweenAsset asset)
                {
                    asset.Start = timelineClip.start;
                    asset.End = timelineClip.end;
                    asset.EaseOutDuration = timelineClip.easeOutDuration;
                    asset.EaseInDuration = timelineClip.easeInDuration;
                    asset.Duration = timelineClip.duration;
                }
            }

            return ScriptPlayable<RendererColorTweenMixerBehaviour>.Create(graph, inputCount);
        }

        public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
            base.GatherProperties(director, driver);
        }
    }
}
