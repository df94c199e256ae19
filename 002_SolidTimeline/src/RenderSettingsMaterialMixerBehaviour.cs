/*
 * Blends named properties of RenderSettings.skybox across a track's inputs each frame. For each
 * input with Info, the property's value is read from the skybox the first time that name is seen,
 * and it is cached by name. Each input's result is a lerp from that cached value toward its target
 * by its weight. Input 0 sets the property outright, and later inputs lerp the current material
 * value toward their own result.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace Solid.Timeline
{
    public class RenderSettingsMaterialMixerBehaviour : PlayableBehaviour
    {
        private MaterialPropertyBlock block;

        //Start values, per property
        Dictionary<string, float> floatValues = new Dictionary<string, float>();
        /// <summary>
        /// Keyed by property name and never cleared here, so the first value read stays the start
        /// value while this behaviour lives; colour and float names are cached separately.
        /// </summary>
        Dictionary<string, Color> colorValues = new Dictionary<string, Color>();

        // NOTE: This function is called at runtime and edit time.  Keep that in mind when setting the values of properties.
        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            int inputCount = playable.GetInputCount();

            double time = playable.GetGraph().GetRootPlayable(0).GetTime();

            for (int i = 0; i < inputCount; i++)
            {
                float inputWeight = playable.GetInputWeight(i);
                ScriptPlayable<RenderSettingsMaterialBehaviour> inputPlayable = (ScriptPlayable<RenderSettingsMaterialBehaviour>)playable.GetInput(i);
                RenderSettingsMaterialBehaviour input = inputPlayable.GetBehaviour();

                if (input.Info != null)
                {
                    // From End minus EaseOutDuration onward, OverrideEnd forces weight 1, which
                    // holds the target through the fade-out.
                    if(input.Info.OverrideEnd && input.End - input.EaseOutDuration <= time)
                    {
                        inputWeight = 1;
                    }

                    // Any type other than Color is handled as Float.
                    if(input.Info.PropertyType == RenderSettingsMaterialInfo.Type.Color)
                    {
                        // Read once per property from RenderSettings.skybox. The edits go to the
                        // skybox material itself, so values changed in the editor can remain on
                        // the material.
                        if (!colorValues.ContainsKey(input.Info.PropertyName))
                        {
                            colorValues[input.Info.PropertyName] = RenderSettings.skybox.GetColor(input.Info.PropertyName);
                        }

                        Color targetColor = CalculateColor(i, input.Info.Color, colorValues[input.Info.PropertyName], input, time, inputWeight);
                        if(i == 0)
                        {
                            RenderSettings.skybox.SetColor(input.Info.PropertyName, targetColor);
                        }
                        else
                        {
                            RenderSettings.skybox.SetColor(input.Info.PropertyName, Color.Lerp(RenderSettings.skybox.GetColor(input.Info.PropertyName), targetColor, inputWeight));
                        }
                        
                    }
                    else
                    {
                        if (!floatValues.ContainsKey(input.Info.PropertyName))
                        {
                            floatValues[input.Info.PropertyName] = RenderSettings.skybox.GetFloat(input.Info.PropertyName);
                        }

                        float targetFloat = CalculateFloat(i, input.Info.Float, floatValues[input.Info.PropertyName], input, time, inputWeight);
                        // Input 1 reads the value input 0 has just written; for example, 0 lerped
                        // toward 1 at weight 0.5 gives 0.5.
                        if (i == 0)
                        {
                            RenderSettings.skybox.SetFloat(input.Info.PropertyName, targetFloat);
                        }
                        else
                        {
                            RenderSettings.skybox.SetFloat(input.Info.PropertyName, Mathf.Lerp(RenderSettings.skybox.GetFloat(input.Info.PropertyName), targetFloat, inputWeight));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lerps from the cached start value toward target by weight. At or before Start plus
        /// EaseInDuration, OverrideStart on input 0 starts from the target, so it shows the target
        /// at any weight.
        /// </summary>
        public Color CalculateColor(int i, Color target, Color startValue, RenderSettingsMaterialBehaviour input, double currentTime, float inputWeight)
        {
            Color currentValue = startValue;
            Color targetValue = target;

            if (input.Start + input.EaseInDuration >= currentTime)
            {
                if (input.Info.OverrideStart)
                {
                    if (i == 0)
                    {
                        currentValue = targetValue;
                    }
                }
            }
            return Color.Lerp(currentValue, targetValue, inputWeight);
        }

        /// <summary>
        /// Float form of CalculateColor with the same ease-in rule; start 0, target 4, weight 0.25
        /// gives 1.
        /// </summary>
        public float CalculateFloat(int i, float target, float startValue, RenderSettingsMaterialBehaviour input, double currentTime, float inputWeight)
        {
            float currentValue = startValue;

            float targetValue = target;

            if (input.Start + input.EaseInDuration >= currentTime)
            {
                if (input.Info.OverrideStart)
                {
                    if (i == 0)
                    {
                        currentValue = targetValue;
                    }
                }
            }
            return Mathf.Lerp(currentValue, targetValue, inputWeight);
        }
    }
}
