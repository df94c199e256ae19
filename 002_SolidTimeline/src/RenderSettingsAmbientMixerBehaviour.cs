/*
 * Blends the scene's ambient equator, ground and sky colours and ambient intensity in
 * RenderSettings across a track's inputs each frame. On the first frame that meets an input with
 * Info, the current RenderSettings values are captured as start values. Each input then lerps from
 * those start values toward its own targets by its weight. Input 0 writes its results outright,
 * and each later input lerps the value already written toward its own result, so later inputs
 * layer over earlier ones.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Solid.Timeline
{
    public class RenderSettingsAmbientMixerBehaviour : PlayableBehaviour
    {
        private MaterialPropertyBlock block;

        //Start values
        private bool colorsSet = false;
        /// <summary>
        /// Captured once and never refreshed here, so these stay at what RenderSettings held when
        /// the first input with Info was processed.
        /// </summary>
        private Color equatorColor = new Color();
        private Color groundColor = new Color();
        private Color skyColor = new Color();
        private float intensity = new float();


        // NOTE: This function is called at runtime and edit time.  Keep that in mind when setting the values of properties.
        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            int inputCount = playable.GetInputCount();

            // Root playable time is used so it can be compared with the input's Start and End
            // values.
            double time = playable.GetGraph().GetRootPlayable(0).GetTime();

            for (int i = 0; i < inputCount; i++)
            {
                float inputWeight = playable.GetInputWeight(i);
                // The cast expects every input to be a RenderSettingsAmbientBehaviour playable;
                // any other input type throws here.
                ScriptPlayable<RenderSettingsAmbientBehaviour> inputPlayable = (ScriptPlayable<RenderSettingsAmbientBehaviour>)playable.GetInput(i);
                RenderSettingsAmbientBehaviour input = inputPlayable.GetBehaviour();

                // Inputs without Info are skipped and do not trigger the capture of start values.
                if(input.Info != null)
                {
                    if (!colorsSet)
                    {
                        equatorColor = RenderSettings.ambientEquatorColor;
                        groundColor = RenderSettings.ambientGroundColor;
                        skyColor = RenderSettings.ambientSkyColor;
                        intensity = RenderSettings.ambientIntensity;

                        colorsSet = true;
                    }

                    // From the start of the ease-out (End minus EaseOutDuration) onward,
                    // OverrideEnd pins the weight to 1, so the target holds through the fade-out.
                    // Example: End 10, ease-out 2, time 8.5 gives weight 1.
                    if (input.Info.OverrideEnd && input.End-input.EaseOutDuration <= time)
                    {
                        inputWeight = 1;
                    }

                    Color targetColor = CalculateColor(i, input.Info.EquatorColor, equatorColor, input, time, inputWeight);
                    // Example for later inputs: a written value of 0.2, a target of 1.0 and a
                    // weight of 0.25 give 0.4.
                    if (i == 0)
                    {
                        RenderSettings.ambientEquatorColor = targetColor;
                    }
                    else
                    {
                        RenderSettings.ambientEquatorColor = Color.Lerp(RenderSettings.ambientEquatorColor, targetColor, inputWeight);
                    }

                    targetColor = CalculateColor(i, input.Info.GroundColor, groundColor, input, time, inputWeight);
                    if (i == 0)
                    {
                        RenderSettings.ambientGroundColor = targetColor;
                    }
                    else
                    {
                        RenderSettings.ambientGroundColor = Color.Lerp(RenderSettings.ambientGroundColor, targetColor, inputWeight);
                    }

                    targetColor = CalculateColor(i, input.Info.SkyColor, skyColor, input, time, inputWeight);
                    if (i == 0)
                    {
                        RenderSettings.ambientSkyColor = targetColor;
                    }
                    else
                    {
                        RenderSettings.ambientSkyColor = Color.Lerp(RenderSettings.ambientSkyColor, targetColor, inputWeight);
                    }

                    float targetFloat = CalculateFloat(i, input.Info.Intensity, intensity, input, time, inputWeight);
                    if(i == 0)
                    {
                        RenderSettings.ambientIntensity = targetFloat;
                    }
                    else
                    {
                        RenderSettings.ambientIntensity = Mathf.Lerp(RenderSettings.ambientIntensity, targetFloat, inputWeight);
                    }
                }
            }
        }

        /// <summary>
        /// Lerps from startValue to target by inputWeight. At or before Start plus EaseInDuration,
        /// OverrideStart on input 0 makes the start equal to the target, so the target is returned
        /// at any weight.
        /// </summary>
        public Color CalculateColor(int i, Color target, Color startValue, RenderSettingsAmbientBehaviour input, double currentTime, float inputWeight)
        {
            Color currentValue = startValue;
            Color targetValue = target;

            if(input.Start+input.EaseInDuration >= currentTime)
            {
                if(input.Info.OverrideStart)
                {
                    if(i == 0)
                    {
                        currentValue = targetValue;
                    }
                }
            }
            return Color.Lerp(currentValue, targetValue, inputWeight);
        }

        /// <summary>
        /// Float form of CalculateColor with the same ease-in rule; start 1, target 3, weight 0.5
        /// gives 2.
        /// </summary>
        public float CalculateFloat(int i, float target, float startValue, RenderSettingsAmbientBehaviour input, double currentTime, float inputWeight)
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
