/*
 * Builds the mixer for a Timeline track bound to a Transform, and prepares every TransformAsset
 * clip on the track before doing so. For each such clip it copies the clip's timing into the asset
 * and resolves the asset's exposed transform references through the graph's PlayableDirector, so
 * the clip data holds concrete scene transforms before playback. It then creates a
 * TransformMixerBehaviour, stores it as the resettable behaviour, hands it the debug flag and
 * calls UpdateResetMode. A fixed clip colour is served through IColoredTrackAsset.
 */
using UnityEngine;

using UnityEngine.Timeline;

using UnityEngine.Playables;

namespace Solid.Timeline
{
    [TrackColor(0.855f, 0.8623f, 0.87f)]
    [TrackClipType(typeof(TransformAsset))]
    [TrackBindingType(typeof(Transform))]
    public class TransformTrack : ResetableTrackAsset, IColoredTrackAsset
    {
        [SerializeField] protected bool ShowDebug = false;
        /// <summary>
        /// Default colour given as 0–255 components divided by 255, because Color expects each
        /// channel in the 0 to 1 range.
        /// </summary>
        [SerializeField] private Color ClipColor = new Color(60.0f / 255.0f, 80.0f / 255.0f, 130.0f / 255.0f);

        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            var clips = GetClips();      
            foreach (var clip in clips)
            {
                var asset = clip.asset as TransformAsset;
                if(asset != null)
                {
                    asset.Start = clip.start;
                    asset.End = clip.end;
                    asset.EaseOutDuration = clip.easeOutDuration;
                    asset.EaseInDuration = clip.easeInDuration;
                    asset.Duration = clip.duration;
                    asset.Clip = clip; // Workaround to access clip.mixInTime. At this point not available through timelineClipAsset
                    // The resolver is cast to PlayableDirector, and both the track's own binding
                    // and every exposed reference below are looked up on that director.
                    var director = graph.GetResolver() as PlayableDirector;
                    asset.Info.TargetTransform = director.GetGenericBinding(this) as Transform;
                    asset.Info.StartPositionTransform = asset.Info.ExposedStartPositionTransform.Resolve(director);
                    asset.Info.TargetPositionTransform = asset.Info.ExposedTargetPositionTransform.Resolve(director);
                    asset.Info.StartRotationTransform = asset.Info.ExposedStartRotationTransform.Resolve(director);
                    asset.Info.TargetRotationTransform = asset.Info.ExposedTargetRotationTransform.Resolve(director);
                    asset.Info.StartScaleTransform = asset.Info.ExposedStartScaleTransform.Resolve(director);
                    asset.Info.TargetScaleTransform = asset.Info.ExposedTargetScaleTransform.Resolve(director);
                    asset.Info.RotateAroundTransform = asset.Info.ExposedRotateAroundTransform.Resolve(director);
                }
            }
            var result = ScriptPlayable<TransformMixerBehaviour>.Create(graph, inputCount);
            // Assigned before UpdateResetMode runs; the cast on the next line holds because Create
            // above always builds a TransformMixerBehaviour.
            resetablePlayableBehaviour = result.GetBehaviour();
            (resetablePlayableBehaviour as TransformMixerBehaviour).ShowDebug = ShowDebug;
            UpdateResetMode();

            return result;
        }

        public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
            base.GatherProperties(director, driver);
        }

        public Color GetClipColor()
        {
            return ClipColor;
        }
    }
}
