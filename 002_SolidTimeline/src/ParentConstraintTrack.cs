/*
 * Sets up a timeline track bound to a ParentConstraint. When the graph is built, CreateTrackMixer
 * gives each ParentConstraintAsset clip its TimelineClip and the track's bound constraint. It also
 * resolves every listed source's exposed transform through the playing director. It then creates a
 * ParentConstraintMixerBehaviour mixer with one input per clip, stores it in the inherited reset
 * field and calls UpdateResetMode.
 */
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    [TrackColor(0.855f, 0.8623f, 0.87f)]
    [TrackClipType(typeof(ParentConstraintAsset))]
    [TrackBindingType(typeof(ParentConstraint))]
    public class ParentConstraintTrack : ResetableTrackAsset, IColoredTrackAsset
    {
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            var timelineClips = GetClips();
            foreach (var timelineClip in timelineClips)
            {
                if (timelineClip.asset is ParentConstraintAsset asset)
                {
                    asset.Clip = timelineClip;
                    // The graph's resolver is cast to a PlayableDirector, which supplies both the
                    // track binding and the exposed-reference table that Resolve reads from.
                    var director = graph.GetResolver() as PlayableDirector;
                    asset.Info.ParentConstraint = director.GetGenericBinding(this) as ParentConstraint;
                    if (asset.Info.Sources != null)
                    {
                        foreach (var sourceInfo in asset.Info.Sources)
                        {
                            sourceInfo.SourceTransform = sourceInfo.ExposedSourceTransform.Resolve(director);
                        }
                    }
                }
            }

            var playable = ScriptPlayable<ParentConstraintMixerBehaviour>.Create(graph, inputCount);

            resetablePlayableBehaviour = playable.GetBehaviour();
            UpdateResetMode();
            return playable;
        }

        public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
            base.GatherProperties(director, driver);
        }

        /// <summary>
        /// Serialized per track; GetClipColor returns it unchanged.
        /// </summary>
        [SerializeField]
        private Color ClipColor = new Color(0.4901961f, 0.2745098f, 0.1568628f);

        public Color GetClipColor()
        {
            return ClipColor;
        }
    }
}
