/*
 * Track bound to a TimelinePlayerWithTrackChapter whose clips trigger player actions. Building the
 * mixer copies each clip's timings and the clip itself onto its asset. It then creates the action
 * mixer, stores it in the inherited resetablePlayableBehaviour field, gives it the serialized
 * ResetAction and calls UpdateResetMode.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    [TrackColor(0.855f, 0.8623f, 0.87f)]
    [TrackClipType(typeof(TimelinePlayerActionAsset))]
    [TrackBindingType(typeof(TimelinePlayerWithTrackChapter))]
    public class TimelinePlayerActionTrack : ResetableTrackAsset
    {
        [SerializeField]
        protected TimelinePlayerActionInfo ResetAction;

        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            foreach (TimelineClip clip in GetClips())
            {
                TimelinePlayerActionAsset asset = clip.asset as TimelinePlayerActionAsset;
                if (asset != null)
                {
                    // Pass through duration to clip at runtime
                    asset.Start = clip.start;
                    asset.End = clip.end;
                    asset.EaseOutDuration = clip.easeOutDuration;
                    asset.EaseInDuration = clip.easeInDuration;
                    asset.Duration = clip.duration;
                    asset.Clip = clip;
                }
            }



            var scriptPlayable = ScriptPlayable<TimelinePlayerActionMixerBehaviour>.Create(graph, inputCount);
            // Each graph build creates a new mixer instance, so ResetAction is handed over again
            // every time.
            resetablePlayableBehaviour = scriptPlayable.GetBehaviour();
            ((TimelinePlayerActionMixerBehaviour)resetablePlayableBehaviour).ResetAction = ResetAction;
            UpdateResetMode();
            return scriptPlayable;
        }

        public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
            base.GatherProperties(director, driver);
        }
    }
}
