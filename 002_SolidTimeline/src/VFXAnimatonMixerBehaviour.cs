/*
 * Mixes the color and float properties of a bound VisualEffect from all overlapping VFXAnimation
 * clips each frame. For every clip and property entry it computes a value along the clip from the
 * timeline time. It blends that value by the clip's input weight against a baseline, which is the
 * property value the effect held when the mixer first saw it. Later clips are lerped onto the
 * running result for the same name, and the results are written to the effect at the end of the
 * frame. ResetValues writes the remembered baselines back onto the cached effect.
 */
using UnityEngine;

using UnityEngine.VFX;

using UnityEngine.Playables;

using System.Collections.Generic;

using UnityEngine.Timeline;

using Sirenix.Utilities;

namespace Solid.Timeline
{
    public class VFXAnimatonMixerBehaviour : ResetablePlayableBehaviour
    {
        /// <summary>
        /// Baseline per property name, added only the first time the name is seen and never
        /// overwritten afterwards, so it keeps the pre-animation value.
        /// </summary>
        private Dictionary<string, Color> startValuesColor;
        private Dictionary<string, float> startValuesFloat;
        /// <summary>
        /// Filled from the first frame's bound object and replaced only while it is null;
        /// ResetValues needs it to restore baselines.
        /// </summary>
        private VisualEffect cachedVisualEffect = null;
        /// <summary>
        /// Root playable time of the most recently processed frame.
        /// </summary>
        private double lastTime = 0.0;

        public override void OnPlayableCreate(Playable playable)
        {
            base.OnPlayableCreate(playable);
            startValuesColor = new Dictionary<string, Color>();
            startValuesFloat = new Dictionary<string, float>();
        }

        /// <summary>
        /// Writes each stored baseline color and float back to the cached effect; nothing happens
        /// if no effect has been cached yet.
        /// </summary>
        protected override void ResetValues()
        {
            // Workaround for missing properties (if playmode with rec, close scene and open it again -> MixerBehaviour does not submit data to visual effect)
            if (cachedVisualEffect != null)
            {
                startValuesColor.ForEach(sc => cachedVisualEffect.SetVector4(sc.Key, sc.Value));
                startValuesFloat.ForEach(sf => cachedVisualEffect.SetFloat(sf.Key, sf.Value));
            }
        }
        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {

            // bind object
            VisualEffect vfx = playerData as VisualEffect;

            if(cachedVisualEffect == null)
            {
                cachedVisualEffect = vfx;
            }

            if (vfx == null)
            {
                return;
            }

            var inputPlayableCount = playable.GetInputCount<Playable>();
            // Root playable time is used rather than this playable's time because clip Start and
            // End were copied as timeline times.
            var timelineTime = playable.GetGraph().GetRootPlayable(0).GetTime<Playable>();
            lastTime = timelineTime;

            // Rebuilt every frame, so only properties touched by a clip this frame are written to
            // the effect.
            var dictionary = new Dictionary<string, Color>();
            var dictionaryFloat = new Dictionary<string, float>();
            for (int i = 0; i < inputPlayableCount; i++)
            {
                // Every input is cast to a VFXAnimationBehaviour playable, matching the track's
                // single clip type VFXAnimationAsset.
                var scriptPlayable = (ScriptPlayable<VFXAnimationBehaviour>)playable.GetInput<Playable>(i);
                var input = scriptPlayable.GetBehaviour();
                // complete data taken
                if (input.Infos != null)
                {
                    double duration = input.Duration;
                    // Clip-local time, clamped above to clip length. Example: Start 2, End 6, time
                    // 3 gives 1; time 9 gives 4. Before the clip it is negative, and Lerp clamps t
                    // to 0, which yields the start value.
                    double timeDelta = (timelineTime - input.Start);
                    if (timeDelta > (input.End - input.Start))
                    {
                        timeDelta = (input.End - input.Start);
                    }
                    foreach (VFXAnimationInfo animationInfo in input.Infos)
                    {
                        string name = animationInfo.PropertyName;

                        if (!string.IsNullOrEmpty(name))
                        {
                            // Weight of clip i in the current blend, from 0 to 1; it may be forced
                            // to 1 by the override-end branch below.
                            float inputWeight = playable.GetInputWeight<Playable>(i);
                            if (animationInfo.Type == Type.Color)
                            {
                                if (vfx.HasVector4(name))
                                {
                                    if (!startValuesColor.ContainsKey(name))
                                    {
                                        // First sight of this property: remember the effect's
                                        // current value as the baseline for blending and for
                                        // ResetValues.
                                        startValuesColor.Add(name, vfx.GetVector4(name));
                                    }
                                    // get t
                                    float t = 1f;
                                    // only accept positive time
                                    if (duration > 0)
                                    {
                                        // duration
                                        t *= (float)(timeDelta / duration);
                                    }

                                    // interpolate
                                    Color value = Color.Lerp(animationInfo.StartColor, animationInfo.EndColor, t);
                                    Color startBindingValue = startValuesColor[name];
                                    Color processedValue = value;

                                    // While inside the clip's ease-in window, an OverrideStart
                                    // entry on input 0 replaces the baseline with the clip value,
                                    // so the result equals the clip value whatever the weight.
                                    if (input.Start + input.EaseInDuration >= timelineTime) // Return start value if we are before ease in of clip
                                    {
                                        if (animationInfo.OverrideStart && i == 0) // Only apply start value on single clip templates -> 1st item should always be the "initial" clip (not checking for gap clips)
                                        {
                                            startBindingValue = processedValue;
                                        }
                                    }
                                    else if (animationInfo.OverrideEnd && input.End - input.EaseOutDuration <= timelineTime) // Lerp to very next start value if override end is true
                                    {
                                        // Inside the ease-out window an OverrideEnd entry is
                                        // applied at full weight instead of fading back to the
                                        // baseline.
                                        inputWeight = 1;
                                    }
                                    // Example: baseline 10, clip value 2, weight 0.7 gives 10 + (2
                                    // − 10) × 0.7 = 4.4 for the first clip using this name.
                                    var currentSum = Color.Lerp(startBindingValue, processedValue, inputWeight);

                                    // do ltp
                                    if (!dictionary.ContainsKey(name))
                                    {
                                        dictionary.Add(name, currentSum);
                                    }
                                    else
                                    {
                                        // Later clips lerp from the running result; continuing the
                                        // example, value 8 at weight 0.3 gives 4.4 + (8 − 4.4) ×
                                        // 0.3 = 5.48.
                                        dictionary[name] = Color.Lerp(dictionary[name], processedValue, inputWeight);
                                    }
                                }
                            }
                            else if (animationInfo.Type == Type.Float)
                            {
                                if (vfx.HasFloat(name))
                                {
                                    if (!startValuesFloat.ContainsKey(name))
                                    {
                                        // Same baseline capture as for colors, kept in the float
                                        // dictionary.
                                        startValuesFloat.Add(name, vfx.GetFloat(name));
                                    }
                                    // get t
                                    float t = 1f;
                                    // only accept positive time
                                    if (duration > 0)
                                    {
                                        // duration
                                        t *= (float)(timeDelta / duration);
                                    }

                                    // interpolate
                                    var value = Mathf.Lerp(animationInfo.StartFloat, animationInfo.EndFloat, t);
                                    var startBindingValue = startValuesFloat[name];
                                    var processedValue = value;

                                    if (input.Start + input.EaseInDuration >= timelineTime) // Return start value if we are before ease in of clip
                                    {
                                        if (animationInfo.OverrideStart && i == 0) // Only apply start value on single clip templates -> 1st item should always be the "initial" clip (not checking for gap clips)
                                        {
                                            startBindingValue = processedValue;
                                        }
                                    }
                                    else if (animationInfo.OverrideEnd && input.End - input.EaseOutDuration <= timelineTime) // Lerp to very next start value if override end is true
                                    {
                                        inputWeight = 1;
                                    }
                                    // Same weight blend as the color branch, using Mathf.Lerp,
                                    // which clamps the weight to 0–1.
                                    var currentSum = Mathf.Lerp(startBindingValue, processedValue, inputWeight);

                                    // do ltp
                                    if (!dictionaryFloat.ContainsKey(name))
                                    {
                                        dictionaryFloat.Add(name, currentSum);
                                    }
                                    else
                                    {
                                        dictionaryFloat[name] = Mathf.Lerp(dictionaryFloat[name], processedValue, inputWeight);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // submit to bound object
            foreach (KeyValuePair<string, Color> pair in dictionary)
            {
                // Colors are sent as Vector4 because the property check above used HasVector4.
                vfx.SetVector4(pair.Key, pair.Value);
            }
            foreach (KeyValuePair<string, float> pair in dictionaryFloat)
            {
                vfx.SetFloat(pair.Key, pair.Value);
            }

        }
    }
}
