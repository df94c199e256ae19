/*
 * Blends the float tweens of all clips on a track into a Renderer's property block each frame. For
 * each clip whose material slot exists, every named float property the material has gets a value
 * along StartValue to EndValue by clip progress. That value is then mixed from the material's
 * original value by the input weight. Only properties touched this frame are written, over the
 * renderer's existing block, so the shared materials are not modified.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace Solid.Timeline
{
    public class RendererFloatTweenMixerBehaviour : PlayableBehaviour
    {

        MaterialPropertyBlock block;

        /// <summary>
        /// Original material values keyed only by property name, captured the first time each name
        /// is seen and kept for the life of the playable.
        /// </summary>
        private Dictionary<string, float> startValues;

        private double lastTime;

        public override void OnPlayableCreate(Playable playable)
        {
            base.OnPlayableCreate(playable);
            startValues = new Dictionary<string, float>();
        }

        public override void ProcessFrame(Playable playable, FrameData frameData, object playerData)
        {
            if (playerData is not Renderer output)
            {
                return;
            }

            if (block == null)
            {
                block = new MaterialPropertyBlock();
            }

            // Reading the current block first keeps the values it already holds for other
            // properties.
            output.GetPropertyBlock(block);

            var inputCount = playable.GetInputCount();
            var graph = playable.GetGraph();
            var time = graph.GetRootPlayable(0).GetTime();
            lastTime = time;

            Dictionary<string, float> intermediateValues = new Dictionary<string, float>();

            for (int i = 0; i < inputCount; i++)
            {
                float inputWeight = playable.GetInputWeight(i);
                ScriptPlayable<RendererFloatTweenBehaviour> inputPlayable = (ScriptPlayable<RendererFloatTweenBehaviour>)playable.GetInput(i);
                RendererFloatTweenBehaviour input = inputPlayable.GetBehaviour();

                // Clips with no infos, or a material index outside the renderer's shared
                // materials or on an empty slot, are skipped.
                if (input.Infos != null && output.sharedMaterials.Length != 0 && input.MaterialIndex < output.sharedMaterials.Length && output.sharedMaterials[input.MaterialIndex] != null)
                {
                    Material material = output.sharedMaterials[input.MaterialIndex];
                    var clipDuration = input.Duration;
                    double localTime = time - input.Start;

                    if (localTime > input.End - input.Start)
                    {
                        localTime = input.End - input.Start;
                    }

                    foreach (var info in input.Infos)
                    {
                        if (!string.IsNullOrEmpty(info.PropertyName) && material.HasProperty(info.PropertyName))
                        {
                            // Read again for each property because OverrideEnd on the previous
                            // property may have forced it to 1.
                            inputWeight = playable.GetInputWeight(i);

                            if (!startValues.ContainsKey(info.PropertyName))
                            {
                                startValues.Add(info.PropertyName, material.GetFloat(info.PropertyName));
                            }

                            float normalizedTime = 1f;
                            if (clipDuration > 0)
                            {
                                // For example, a clip starting at 2 with duration 4, StartValue 0
                                // and EndValue 10 gives 0.75 at time 5 and a value of 7.5. A
                                // zero-length clip stays at 1 and so shows EndValue.
                                normalizedTime *= (float)(localTime / clipDuration);
                            }

                            // Mathf.Lerp clamps t, so times before the clip start give StartValue.
                            float value = Mathf.Lerp(info.StartValue, info.EndValue, normalizedTime);

                            float startValue = startValues[info.PropertyName];
                            float targetValue = value;

                            // This branch also covers times before the clip starts. With
                            // OverrideStart on the first input, the clip's value replaces the
                            // original, so there is no fade in. When ease in and ease out overlap,
                            // this branch wins.
                            if (input.Start + input.EaseInDuration >= time)
                            {
                                if (info.OverrideStart && i == 0)
                                {
                                    startValue = targetValue;
                                }
                            }
                            else if (input.End - input.EaseOutDuration <= time)
                            {
                                // OverrideEnd keeps full weight through the ease out, so the value
                                // stays at the clip's value instead of fading back.
                                if (info.OverrideEnd)
                                {
                                    inputWeight = 1.0f;
                                }
                            }

                            // For example, original 2, target 7.5 and weight 0.5 give 4.75.
                            float intermediateValue = Mathf.Lerp(startValue, targetValue, inputWeight);

                            if (!intermediateValues.ContainsKey(info.PropertyName))
                            {
                                intermediateValues.Add(info.PropertyName, intermediateValue);
                            }
                            else
                            {
                                // Later clips blend over earlier ones by their weight. For
                                // example, weight 0.25 moves 25% from the earlier value to this
                                // clip's value.
                                intermediateValues[info.PropertyName] =
                                    Mathf.Lerp(intermediateValues[info.PropertyName], targetValue, inputWeight);
                            }
                        }
                    }
                }
            }

            foreach (var pair in intermediateValues)
            {
                block.SetFloat(pair.Key, pair.Value);
            }

            output.SetPropertyBlock(block);
        }
    }
}
