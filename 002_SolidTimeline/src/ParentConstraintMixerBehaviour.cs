/*
 * Blends the parent-constraint clips on a track into the bound ParentConstraint. On the first
 * frame with a binding it snapshots the constraint's weight and sources into StartInfo. On each
 * bound frame it starts again from that snapshot and lerps the overall weight and each source
 * weight toward every active clip's values, in track order, then writes the result back. Past its
 * end, a clip without ease-out is held at full weight, so its values persist. ResetValues writes
 * the snapshot back to the first bound constraint.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

namespace Solid.Timeline
{
    public class ParentConstraintMixerBehaviour : ResetablePlayableBehaviour
    {
        public ParentConstraintStartInfo StartInfo;

        private double lastTime;
        private ParentConstraint cachedConstraint;

        private float targetWeight;
        private Dictionary<Transform, SourceInfo> sourceWeights;

        private List<ConstraintSource> wantedSources;

        protected override void ResetValues()
        {
            // Does nothing until StartInfo and cachedConstraint are set and resetOnPlayableDestroy
            // is true. ProcessFrame sets the first two on its first bound frame.
            if (StartInfo != null && cachedConstraint != null && resetOnPlayableDestroy)
            {
                cachedConstraint.weight = StartInfo.Weight;
                if (wantedSources == null)
                {
                    wantedSources = new List<ConstraintSource>();
                }
                wantedSources.Clear();

                foreach (var item in StartInfo.Sources)
                {
                    wantedSources.Add(new ConstraintSource()
                    {
                        sourceTransform = item.SourceTransform,
                        weight = item.TargetWeight,
                    });
                }

                // SetSources replaces the whole source list, so any sources added since the
                // snapshot are dropped.
                cachedConstraint.SetSources(wantedSources);
            }
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            ParentConstraint trackBinding = playerData as ParentConstraint;
            if (trackBinding == null)
            {
                // this happens when there is no parent constraint bound to the track.
                // or the track has been removed but the PlayableDirector has been left running in the editor.
                return;
            }

            if (cachedConstraint == null)
            {
                // Only the first binding is kept, and ResetValues restores that one even if the
                // binding changes later.
                cachedConstraint = trackBinding;
            }

            int inputCount = playable.GetInputCount();

            double currentTimelineTime = playable.GetGraph().GetRootPlayable(0).GetTime();
            lastTime = currentTimelineTime;

            if (StartInfo == null)
            {
                // save start values
                StartInfo = new ParentConstraintStartInfo(trackBinding);
            }

            targetWeight = StartInfo.Weight;
            // Built once from the snapshot and keyed by Transform; a Transform listed twice makes
            // Add throw. Later frames only reset the weights to the snapshot before blending.
            if (sourceWeights == null)
            {
                sourceWeights = new Dictionary<Transform, SourceInfo>();
                foreach (SourceInfo source in StartInfo.Sources)
                {
                    sourceWeights.Add(source.SourceTransform, source.Clone() as SourceInfo);
                }
            }
            else
            {
                foreach (SourceInfo source in StartInfo.Sources)
                {
                    sourceWeights[source.SourceTransform].TargetWeight = source.TargetWeight;
                }
            }

            for (int i = 0; i < inputCount; i++)
            {
                float inputWeight = playable.GetInputWeight(i);
                ScriptPlayable<ParentConstraintBehaviour> inputPlayable = (ScriptPlayable<ParentConstraintBehaviour>)playable.GetInput(i);
                ParentConstraintBehaviour input = inputPlayable.GetBehaviour();

                // Time into the clip, capped at the clip length. For a clip from 2 to 5, time 6
                // gives 3, and time 1 gives -1, so the clip is skipped.
                double clipPlayTime = currentTimelineTime - input.Clip.start;
                if (clipPlayTime > input.Clip.end - input.Clip.start)
                {
                    clipPlayTime = input.Clip.end - input.Clip.start;
                }

                if (clipPlayTime < 0)
                {
                    // not in clip
                    continue;
                }

                // A finished clip still counts while the next clip runs. It drops out once the
                // next clip has ended too, leaving later clips to set the values.
                if (currentTimelineTime > input.Clip.end && i + 1 < inputCount)
                {
                    var nextInputPlayable = (ScriptPlayable<ParentConstraintBehaviour>)playable.GetInput(i + 1);
                    var futureInput = nextInputPlayable.GetBehaviour();
                    if (currentTimelineTime > futureInput.Clip.end)
                    {
                        // Only use if futureInput is not longer then the current clip
                        continue;
                    }
                }

                double clipDuration = input.Clip.duration;

                // Fraction of the clip played; for example, 1.5 of 3 seconds gives 0.5. It reaches
                // 1 at the end and stays there, because play time is capped.
                float weight = (float)(clipPlayTime / clipDuration);

                double easeInDuration = input.Clip.easeInDuration;
                if (input.Clip.hasBlendIn)
                {
                    easeInDuration = 0;
                }
                double easeOutDuration = input.Clip.easeOutDuration;
                if (input.Clip.hasBlendOut)
                {
                    easeOutDuration = 0;
                }

                // The end of the clip
                float mixStartOffset = Mathf.Max((float)easeOutDuration, (float)input.Clip.mixOutDuration);

                // Forces weight 1 once the clip is done, so its values hold instead of fading.
                // This happens at the clip end when there is no ease-out, or, with a blend out,
                // from the start of the outgoing mix. A 4 s clip with a 1 s mix-out gets full
                // weight from 3 s.
                if (easeOutDuration == 0 && weight >= 1.0f)
                {
                    // Exact end of clip
                    inputWeight = 1.0f;
                }
                else if (input.Clip.hasBlendOut && (float)(clipPlayTime / (clipDuration - mixStartOffset)) >= 1.0f)
                {
                    // At end of mix
                    inputWeight = 1.0f;
                }

                // Each clip lerps from what earlier clips left, so later clips win by their
                // weight. Start weight 1, clip weight 0 and input weight 0.25 give 0.75.
                targetWeight = Mathf.Lerp(targetWeight, input.Info.Weight, inputWeight);
                foreach (var sourceInfo in sourceWeights.Values)
                {
                    // Sources the clip does not list move toward DefaultSourceWeight.
                    float sourceTargetWeight = input.Info.DefaultSourceWeight;
                    foreach (var inputSource in input.Info.Sources)
                    {
                        if (inputSource.SourceTransform == sourceInfo.SourceTransform)
                        {
                            sourceTargetWeight = inputSource.TargetWeight;
                        }
                    }

                    sourceInfo.TargetWeight = Mathf.Lerp(sourceInfo.TargetWeight, sourceTargetWeight, inputWeight);
                }
            }

            trackBinding.weight = targetWeight;

            // Reused across frames so the list is not reallocated each frame.
            if (wantedSources == null)
            {
                wantedSources = new List<ConstraintSource>();
            }
            wantedSources.Clear();
            foreach (var item in sourceWeights.Values)
            {
                wantedSources.Add(new ConstraintSource()
                {
                    sourceTransform = item.SourceTransform,
                    weight = item.TargetWeight,
                });
            }

            trackBinding.SetSources(wantedSources);
        }

    }
}
