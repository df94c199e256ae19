using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    [TrackColor(0.855f, 0.8623f, 0.87f)]
    [TrackClipType(typeof(PositionConstraintAsset))]
    [TrackBindingType(typeof(PositionConstraint))]
    public class PositionConstraintTrack : ResetableTrackAsset, IColoredTrackAsset
    {
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            var timelineClips = GetClips();
            foreach (var timelineClip in timelineClips)
            {
                if (timelineClip.asset is PositionConstraintAsset asset)
                {
                    asset.Clip = timelineClip;
                    var director = graph.GetResolver() as PlayableDirector;
                    asset.Info.PositionConstraint = director.GetGenericBinding(this) as PositionConstraint;
                    if (asset.Info.Sources != null)
                    {
                        foreach (var sourceInfo in asset.Info.Sources)
                        {
                            sourceInfo.SourceTransform = sourceInfo.ExposedSourceTransform.Resolve(director);
                        }
                    }
                }
            }

            var playable = ScriptPlayable<PositionConstraintMixerBehaviour>.Create(graph, inputCount);

            resetablePlayableBehaviour = playable.GetBehaviour();
            UpdateResetMode();
            return playable;
        }

        public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
            base.GatherProperties(director, driver);
        }

        [SerializeField]
        private Color ClipColor = new Color(0.4901961f, 0.2745098f, 0.1568628f);

        public Color GetClipColor()
        {
            return ClipColor;
        }
    }
}
