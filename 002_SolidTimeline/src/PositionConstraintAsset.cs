/*
 * Defines the clips and the mixer that blend a PositionConstraint's weight and per-source weights
 * over time. The track fills each PositionConstraintAsset with its TimelineClip and resolved Info,
 * and CreatePlayable copies those references into a per-clip behaviour that the mixer reads every
 * frame. On its first frame the mixer captures the constraint's weight and sources as StartInfo.
 * Each frame it restarts from that captured state, lerps toward each active clip in input order,
 * and writes the result back with SetSources. ResetValues writes the captured state back.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    [System.Serializable]
    public class PositionConstraintAsset : PlayableAsset, ITimelineClipAsset
    {
        /// <summary>
        /// ScriptPlayable.Create clones this template, so each playable gets its own behaviour;
        /// only the fields assigned after cloning differ per clip.
        /// </summary>
        PositionConstraintBehaviour template = new PositionConstraintBehaviour();
        internal TimelineClip Clip;
        public Color ClipColor;
        public PositionConstraintInfo Info;

        public ClipCaps clipCaps
        {
            get { return ClipCaps.Blending; }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<PositionConstraintBehaviour>.Create(graph, template);
            PositionConstraintBehaviour clone = playable.GetBehaviour();
            // Info is a class, so the behaviour shares the asset's instance, including the
            // transforms the track resolved into it.
            clone.Info = Info;
            clone.Clip = Clip;
            return playable;
        }
    }

    [System.Serializable]
    public class PositionConstraintBehaviour : PlayableBehaviour
    {
        public TimelineClip Clip;
        public PositionConstraintInfo Info;
    }

    public class PositionConstraintStartInfo : System.ICloneable
    {
        public float Weight;
        public List<SourceInfo> Sources;

        public PositionConstraintStartInfo(PositionConstraint positionConstraint)
        {
            Weight = positionConstraint.weight;
            Sources = SourceInfo.GetSourceInfos(positionConstraint);
        }

        public PositionConstraintStartInfo()
        {
        }

        /// <summary>
        /// Each SourceInfo is cloned as well, so weights changed in the copy leave this instance's
        /// sources untouched.
        /// </summary>
        public object Clone()
        {
            return new PositionConstraintStartInfo
            {
                Weight = Weight,
                Sources = Sources.Select(source => source.Clone() as SourceInfo).ToList()
            };
        }
    }

    [System.Serializable]
    public class PositionConstraintInfo
    {
        public float Weight;
        [Tooltip("The weight all the sources that are NOT in the list will get")]
        public float DefaultSourceWeight;
        public List<SourceInfo> Sources;
        public PositionConstraint PositionConstraint;

        /// <summary>
        /// A newly constructed info starts at full constraint weight.
        /// </summary>
        public PositionConstraintInfo()
        {
            Weight = 1.0f;
        }

        /// <summary>
        /// True once the track has written the bound constraint into this info.
        /// </summary>
        public bool ShowPositionConstraintProperty
        {
            get { return PositionConstraint != null; }
        }
    }

    public class PositionConstraintMixerBehaviour : ResetablePlayableBehaviour
    {
        public PositionConstraintStartInfo StartInfo;

        /// <summary>
        /// Kept from the first bound frame so ResetValues can reach the constraint without
        /// playerData.
        /// </summary>
        private PositionConstraint cachedConstraint;
        private double lastTime;
        private float targetWeight;
        /// <summary>
        /// Working weights keyed by source transform, cloned from StartInfo so blending never
        /// changes the captured values.
        /// </summary>
        private Dictionary<Transform, SourceInfo> sourceWeights;
        private List<ConstraintSource> wantedSources;

        public override void OnPlayableCreate(Playable playable)
        {
            base.OnPlayableCreate(playable);
        }

        protected override void ResetValues()
        {
            // Does nothing until a frame has captured StartInfo and the constraint, or while the
            // inherited resetOnPlayableDestroy flag is off.
            if (StartInfo != null && cachedConstraint != null && resetOnPlayableDestroy)
            {
                cachedConstraint.weight = StartInfo.Weight;
                if (wantedSources == null)
                {
                    wantedSources = new List<ConstraintSource>();
                }
                else
                {
                    wantedSources.Clear();
                }

                foreach (var startValue in StartInfo.Sources)
                {
                    wantedSources.Add(new ConstraintSource
                    {
                        sourceTransform = startValue.SourceTransform,
                        weight = startValue.TargetWeight
                    });
                }

                // SetSources replaces the whole source list, restoring each captured transform
                // with its captured weight.
                cachedConstraint.SetSources(wantedSources);
            }
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            if (playerData is not PositionConstraint output)
            {
                return;
            }

            if (cachedConstraint == null)
            {
                cachedConstraint = output;
            }


            var inputCount = playable.GetInputCount();
            var graph = playable.GetGraph();
            // The root playable's time is the whole timeline's time, so it compares directly with
            // clip start and end.
            var time = graph.GetRootPlayable(0).GetTime();
            lastTime = time;

            if (StartInfo == null)
            {
                StartInfo = new PositionConstraintStartInfo(output);
            }

            // Every frame restarts from the captured weights, so blending does not accumulate
            // across frames.
            targetWeight = StartInfo.Weight;
            if (sourceWeights == null)
            {
                sourceWeights = new Dictionary<Transform, SourceInfo>();
                foreach (var sourceInfo in StartInfo.Sources)
                {
                    // A transform listed twice in the captured sources makes Add throw.
                    sourceWeights.Add(sourceInfo.SourceTransform, sourceInfo.Clone() as SourceInfo);
                }
            }
            else
            {
                foreach (var sourceInfo in StartInfo.Sources)
                {
                    sourceWeights[sourceInfo.SourceTransform].TargetWeight = sourceInfo.TargetWeight;
                }
            }


            for (int i = 0; i < inputCount; i++)
            {
                var clipWeight = playable.GetInputWeight(i);
                var inputPlayable = (ScriptPlayable<PositionConstraintBehaviour>)playable.GetInput(i);
                var input = inputPlayable.GetBehaviour();

                var localTime = time - input.Clip.start;

                // Clamped to the clip length, so an ended clip is evaluated at its last moment.
                if (localTime > input.Clip.end - input.Clip.start)
                {
                    localTime = input.Clip.end - input.Clip.start;
                }

                if (localTime < 0)
                {
                    continue;
                }


                // An ended clip keeps contributing until the next clip has also ended, and the
                // last input is never skipped here. For example, with clips 0–2 and 3–5 at time 4,
                // the first clip still applies and the second lerps over it; at time 6 only the
                // second applies.
                if (time > input.Clip.end)
                {
                    if (i + 1 < inputCount)
                    {
                        var nextInputPlayable = (ScriptPlayable<PositionConstraintBehaviour>)playable.GetInput(i + 1);
                        var nextInput = nextInputPlayable.GetBehaviour();
                        if (time > nextInput.Clip.end)
                        {
                            continue;
                        }
                    }
                }


                var duration = input.Clip.duration;
                var normalizedTime = (float)(localTime / duration);

                double easeIn = input.Clip.easeInDuration;
                if (input.Clip.hasBlendIn)
                {
                    easeIn = 0;
                }

                // With a blend out, the ease-out duration is dropped and the transition length
                // comes from mixOutDuration.
                double easeOut = input.Clip.easeOutDuration;
                if (input.Clip.hasBlendOut)
                {
                    easeOut = 0;
                }

                float transitionOut = Mathf.Max((float)easeOut, (float)input.Clip.mixOutDuration);


                // A finished clip with no ease out holds at full weight, whatever weight Timeline
                // reports for it.
                if (easeOut == 0 && normalizedTime >= 1f)
                {
                    clipWeight = 1f;
                }

                // Once the blend-out region starts, the outgoing clip stays at full weight and the
                // next clip layered over it does the fading. For example, duration 4 with a 1
                // second mix out gives full weight from local time 3 on.
                if (input.Clip.hasBlendOut)
                {
                    if ((float)(localTime / (duration - transitionOut)) >= 1f)
                    {
                        clipWeight = 1f;
                    }
                }


                // Inputs are applied in order, so later clips lerp over earlier ones. For example,
                // captured weight 1, clip Weight 0 and clipWeight 0.25 give 0.75.
                targetWeight = Mathf.Lerp(targetWeight, input.Info.Weight, clipWeight);
                foreach (var source in sourceWeights.Values)
                {
                    // Sources missing from this clip's list move toward DefaultSourceWeight, and
                    // when a transform appears twice the last entry wins. Clip entries whose
                    // transform was not captured at start are never applied.
                    var sourceTargetWeight = input.Info.DefaultSourceWeight;

                    foreach (var sourceInfo in input.Info.Sources)
                    {
                        if (sourceInfo.SourceTransform == source.SourceTransform)
                        {
                            sourceTargetWeight = sourceInfo.TargetWeight;
                        }
                    }

                    source.TargetWeight = Mathf.Lerp(source.TargetWeight, sourceTargetWeight, clipWeight);
                }
            }

            output.weight = targetWeight;
            if (wantedSources == null)
            {
                wantedSources = new List<ConstraintSource>();
            }
            else
            {
                wantedSources.Clear();
            }

            foreach (var sourceInfo in sourceWeights.Values)
            {
                wantedSources.Add(new ConstraintSource
                {
                    sourceTransform = sourceInfo.SourceTransform,
                    weight = sourceInfo.TargetWeight
                });
            }

            output.SetSources(wantedSources);
        }
    }
}
