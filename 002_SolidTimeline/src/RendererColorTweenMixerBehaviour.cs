/*
 * Blends the color tweens of all clips on a track into a Renderer's property block each frame. For
 * each clip whose material slot exists, every named color property the material has gets a color
 * along StartValue to EndValue by clip progress. That color is then mixed from the material's
 * original color by the input weight, and later clips lerp over earlier ones. Only properties
 * touched this frame are written, on top of the renderer's existing block, so the shared materials
 * themselves are not modified.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace Solid.Timeline
{
    public class RendererColorTweenMixerBehaviour : PlayableBehaviour
    {
        MaterialPropertyBlock block;

        /// <summary>
        /// Original material colors keyed only by property name, captured the first time each name
        /// is seen and kept for the life of the playable.
        /// </summary>
        private Dictionary<string, Color> startValues;

        private double lastTime;

        public override void OnPlayableCreate(Playable playable)
        {
            base.OnPlayableCreate(playable);
            startValues = new Dictionary<string, Color>();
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

            Dictionary<string, Color> intermediateColors = new Dictionary<string, Color>();

            for (int i = 0; i < inputCount; i++)
            {
                ScriptPlayable<RendererColorTweenBehaviour> inputPlayable = (ScriptPlayable<RendererColorTweenBehaviour>)playable.GetInput(i);
                RendererColorTweenBehaviour input = inputPlayable.GetBehaviour();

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
                            if (!startValues.ContainsKey(info.PropertyName))
                            {
                                startValues.Add(info.PropertyName, material.GetColor(info.PropertyName));
                            }

                            float weight = playable.GetInputWeight(i);

                            float normalizedTime = 1f;
                            if (clipDuration > 0)
                            {
                                // A zero-length clip keeps normalized time 1 and so shows
                                // EndValue. For example, a clip starting at 2 with duration 4
                                // gives 0.25 at time 3, a quarter of the way from StartValue to
                                // EndValue.
                                normalizedTime *= (float)(localTime / clipDuration);
                            }

                            // Color.Lerp clamps t, so times before the clip start give StartValue.
                            Color color = Color.Lerp(info.StartValue, info.EndValue, normalizedTime);

                            Color startColor = startValues[info.PropertyName];
                            Color targetColor = color;


                            // This branch also covers times before the clip starts. With
                            // OverrideStart on the first input, the clip's color replaces the
                            // original, so there is no fade in from the material color. When ease
                            // in and ease out overlap, this branch wins.
                            if (input.Start + input.EaseInDuration >= time)
                            {
                                if (info.OverrideStart && i == 0)
                                {
                                    startColor = targetColor;
                                }
                            }
                            else if (input.End - input.EaseOutDuration <= time)
                            {
                                // OverrideEnd keeps full weight through the ease out, so the color
                                // stays at the clip's value instead of fading back.
                                if (info.OverrideEnd)
                                {
                                    weight = 1.0f;
                                }
                            }

                            Color intermediateColor = Color.Lerp(startColor, targetColor, weight);

                            if (!intermediateColors.ContainsKey(info.PropertyName))
                            {
                                intermediateColors.Add(info.PropertyName, intermediateColor);
                            }
                            else
                            {
                                // Later clips blend from the value built so far toward their own
                                // color, not from the original color.
                                intermediateColors[info.PropertyName] = Color.Lerp(intermediateColors[info.PropertyName], targetColor, weight);
                            }
                        }
                    }
                }
            }

            foreach (var pair in intermediateColors)
            {
                block.SetColor(pair.Key, pair.Value);
            }

            output.SetPropertyBlock(block);
        }
    }
}
