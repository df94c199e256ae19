/*
 * Blends the value entries of all clips on a track into one bound Material each frame. On the
 * first frame that has a material, CacheMaterial records the material's current value of every
 * property that a clip names. Each frame then restores those start values and evaluates every
 * clip's entries, either as constants or along a curve. Each result is mixed against the start
 * value according to the clip's input weight and its timeline state from MixerHelper, and the
 * float, vector and colour results are written at the end. Textures are switched directly rather
 * than blended. With reset enabled, ResetValues writes the start values back when the playable is
 * destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace Solid.Timeline
{
    public class ProjectMaterialMixerBehaviour : ResetablePlayableBehaviour
    {
        /// <summary>
        /// Start values are keyed by property name and filled once by CacheMaterial; ProcessFrame
        /// indexes them directly, relying on every entry that passed HasProperty having been added
        /// there.
        /// </summary>
        private Dictionary<string, float> startValuesFloat;
        private Dictionary<string, Vector4> startValuesVector4;
        private Dictionary<string, Color> startValuesColor;
        private Dictionary<string, Texture> startValuesTexture;
        /// <summary>
        /// Per-frame accumulated results, cleared at the start of each ProcessFrame; textures have
        /// no such dictionary because they are written inside the clip loop.
        /// </summary>
        private Dictionary<string, float> valuesFloat;
        private Dictionary<string, Vector4> valuesVector4;
        private Dictionary<string, Color> valuesColor;
        /// <summary>
        /// The material bound on the most recent frame; ResetValues also uses it, so it is null if
        /// no frame ever had a binding.
        /// </summary>
        private Material material;
        /// <summary>
        /// The last clip with entries processed earlier in the current frame; the texture branch
        /// reads it to decide whether to keep an earlier clip's texture.
        /// </summary>
        private ProjectMaterialBehaviour previousInput;
        private double lastTime;
        /// <summary>
        /// Ensures the start values are captured only once per playable, so they reflect the
        /// material before this mixer first wrote to it.
        /// </summary>
        private bool startValuesCached;

        /// <summary>
        /// The dictionaries are allocated here because ProcessFrame and ResetValues use them
        /// without null checks.
        /// </summary>
        public override void OnPlayableCreate(Playable playable)
        {
            base.OnPlayableCreate(playable);

            startValuesColor = new Dictionary<string, Color>();
            startValuesFloat = new Dictionary<string, float>();
            startValuesVector4 = new Dictionary<string, Vector4>();
            startValuesTexture = new Dictionary<string, Texture>();

            valuesFloat = new Dictionary<string, float>();
            valuesVector4 = new Dictionary<string, Vector4>();
            valuesColor = new Dictionary<string, Color>();

            startValuesCached = false;
        }

        /// <summary>
        /// Runs on destroy when reset is enabled; a null start texture empties the property
        /// again.
        /// </summary>
        protected override void ResetValues()
        {
            // Without a material, nothing was ever cached or changed, so there is nothing to
            // restore.
            if (material != null)
            {

                foreach (KeyValuePair<string, float> entry in startValuesFloat)
                {
                    material.SetFloat(entry.Key, entry.Value);
                }

                foreach (KeyValuePair<string, Vector4> entry in startValuesVector4)
                {
                    material.SetVector(entry.Key, entry.Value);
                }

                foreach (KeyValuePair<string, Color> entry in startValuesColor)
                {
                    material.SetColor(entry.Key, entry.Value);
                }

                foreach (KeyValuePair<string, Texture> entry in startValuesTexture)
                {
                    material.SetTexture(entry.Key, entry.Value);
                }
            }
        }

        /// <summary>
        /// Maps clip-relative time to a 0 to 1 fraction and runs it through the entry's curve. For
        /// example, a duration of 4 and a time of 1 give 0.25, which goes to curve.Evaluate(0.25).
        /// A zero or negative duration leaves the fraction at 1, so the curve is read at its end.
        /// </summary>
        private float CalcWeight(double duration, double time, AnimationCurve curve)
        {
            float weight = 1f;

            if (duration > 0)
            {
                weight *= (float)(time / duration);
            }

            return curve.Evaluate(weight);
        }

        private void CacheMaterial(int inputCount, Playable playable)
        {
            // The flag is set before the loop, so a material that gains properties later is not
            // read again.
            if (material != null && startValuesCached == false)
            {
                startValuesCached = true;
                for (int i = 0; i < inputCount; i++)
                {
                    var input = (ScriptPlayable<ProjectMaterialBehaviour>)playable.GetInput(i);
                    var newInput = input.GetBehaviour();
                    // A clip without Infos adds no start values, as ProcessFrame skips it.
                    if (newInput.Infos == null)
                    {
                        continue;
                    }

                    foreach (var info in newInput.Infos)
                    {
                        // Only properties the material actually has are cached; for a repeated
                        // name, the first reading is kept, and SetMaterial entries are ignored.
                        if (material.HasProperty(info.PropertyName))
                        {
                            switch (info.Type)
                            {
                                case MaterialClipValueInfo.ClipType.SetMaterial:
                                    break;
                                case MaterialClipValueInfo.ClipType.SetFloat:
                                    if (!string.IsNullOrEmpty(info.PropertyName) && !startValuesFloat.ContainsKey(info.PropertyName))
                                    {
                                        startValuesFloat.Add(info.PropertyName, material.GetFloat(info.PropertyName));
                                    }
                                    break;
                                case MaterialClipValueInfo.ClipType.SetVector4:
                                    if (!string.IsNullOrEmpty(info.PropertyName) && !startValuesVector4.ContainsKey(info.PropertyName))
                                    {
                                        startValuesVector4.Add(info.PropertyName, material.GetVector(info.PropertyName));
                                    }
                                    break;
                                case MaterialClipValueInfo.ClipType.SetColor:
                                    if (!string.IsNullOrEmpty(info.PropertyName) && !startValuesColor.ContainsKey(info.PropertyName))
                                    {
                                        startValuesColor.Add(info.PropertyName, material.GetColor(info.PropertyName));
                                    }
                                    break;
                                case MaterialClipValueInfo.ClipType.SetTexture:
                                    if (!string.IsNullOrEmpty(info.PropertyName) && !startValuesTexture.ContainsKey(info.PropertyName))
                                    {
                                        startValuesTexture.Add(info.PropertyName, material.GetTexture(info.PropertyName));
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called each frame before the clips are applied, so a property that no clip writes this
        /// frame falls back to its original value instead of keeping the previous frame's result.
        /// </summary>
        private void SetStartValues()
        {
            foreach (KeyValuePair<string, float> entry in startValuesFloat)
            {
                material.SetFloat(entry.Key, entry.Value);
            }

            foreach (KeyValuePair<string, Vector4> entry in startValuesVector4)
            {
                material.SetVector(entry.Key, entry.Value);
            }

            foreach (KeyValuePair<string, Color> entry in startValuesColor)
            {
                material.SetColor(entry.Key, entry.Value);
            }

            foreach (KeyValuePair<string, Texture> entry in startValuesTexture)
            {
                material.SetTexture(entry.Key, entry.Value);
            }
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            // The mixer receives the track's bound object as player data; anything other than a
            // Material ends the frame with no change.
            material = playerData as Material;

            if (material == null)
                return;

            int inputCount = playable.GetInputCount();
            // Caching happens here rather than at creation because the bound material is only
            // known once a frame arrives.
            CacheMaterial(inputCount, playable);
            
            // Time is taken from the graph's first root playable, so it is on the same scale as
            // the clip Start and End values copied by the track.
            double time = playable.GetGraph().GetRootPlayable(0).GetTime();
            lastTime = time;

            valuesFloat.Clear();
            valuesVector4.Clear();
            valuesColor.Clear();
            
            // Start values are restored before any clip writes, and the clip chain starts fresh
            // for this frame.
            previousInput = null;
            SetStartValues();

            for (int i = 0; i < inputCount; i++)
            {
                var input = (ScriptPlayable<ProjectMaterialBehaviour>)playable.GetInput(i);
                var behaviour = input.GetBehaviour();

                // This is the weight Timeline assigns to the clip, including ease-in, ease-out and
                // blend overlap.
                float inputWeight = playable.GetInputWeight(i);

                if (behaviour.Infos != null)
                {
                    double clipDuration = behaviour.Duration;
                    // Time is clamped at the clip's end but not at its start. For example, Start
                    // 2, End 5 and time 7 give 3, while time 1 gives -1.
                    double timeRelativeToClip = time - behaviour.Start;
                    if (timeRelativeToClip > behaviour.End - behaviour.Start)
                    {
                        timeRelativeToClip = behaviour.End - behaviour.Start;
                    }

                    // The next input is taken regardless of whether it has entries; the last clip
                    // has no next input.
                    ProjectMaterialBehaviour nextInput = null;
                    if (i < inputCount - 1)
                    {
                        var nextInputRaw = (ScriptPlayable<ProjectMaterialBehaviour>)playable.GetInput(i + 1);
                        nextInput = nextInputRaw.GetBehaviour();
                    }

                    // The state tells whether the timeline is before, inside, after or in another
                    // clip, or overlapping the previous or next clip; the branches below decide
                    // weight and start value from it.
                    var timelineState = MixerHelper.GetTimelineRelativeToClipState(time, behaviour, previousInput, nextInput);
                    
                    foreach (var valueInfo in behaviour.Infos)
                    {
                        // Re-read for each entry, because an override on an earlier entry may
                        // have set it to 1.
                        inputWeight = playable.GetInputWeight(i);
                        if (material.HasProperty(valueInfo.PropertyName))
                        {
                            switch (valueInfo.Type)
                            {
                                case MaterialClipValueInfo.ClipType.SetMaterial:
                                    break;
                                case MaterialClipValueInfo.ClipType.SetFloat:
                                    if (!string.IsNullOrEmpty(valueInfo.PropertyName))
                                    {
                                        float value = 0;

                                        if (valueInfo.Animate)
                                        {
                                            // Animated entries interpolate between the start and
                                            // end values by the curve-shaped clip progress; others
                                            // use the fixed value.
                                            value = Mathf.Lerp(valueInfo.FloatStart, valueInfo.FloatEnd, CalcWeight(clipDuration, timeRelativeToClip, valueInfo.AnimationCurve));
                                        }
                                        else
                                        {
                                            value = valueInfo.ValueFloat;
                                        }

                                        float startValue = startValuesFloat[valueInfo.PropertyName];

                                        // Before the clip with OverrideStart, or while blending
                                        // into the next clip, the value is applied at full
                                        // strength, because the start value and the weight both
                                        // give the clip's value.
                                        if (timelineState == MixerHelper.TimelineRelativeToClipState.Befor && valueInfo.OverrideStart
                                            || timelineState == MixerHelper.TimelineRelativeToClipState.MixesWithNextClip)
                                        {
                                            startValue = value;
                                            inputWeight = 1;
                                        }
                                        else if (timelineState == MixerHelper.TimelineRelativeToClipState.After && valueInfo.OverrideEnd)
                                        {
                                            inputWeight = 1;
                                        }
                                        else if (timelineState == MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip)
                                        {
                                            startValue = value;
                                        }
                                        else if ((timelineState == MixerHelper.TimelineRelativeToClipState.InOtherClip || timelineState == MixerHelper.TimelineRelativeToClipState.Befor || timelineState == MixerHelper.TimelineRelativeToClipState.After)) 
                                        {
                                            continue;
                                        }

                                        // Inside the clip, the weight blends from the original
                                        // value. For example, a start of 0, a value of 10 and a
                                        // weight of 0.25 give 2.5.
                                        float mixedValue = Mathf.Lerp(startValue, value, inputWeight);

                                        if (!valuesFloat.ContainsKey(valueInfo.PropertyName))
                                        {
                                            valuesFloat.Add(valueInfo.PropertyName, mixedValue);
                                        }
                                        else
                                        {
                                            // A later clip blends over what earlier clips wrote.
                                            // For example, clip A forced to 10 while mixing into
                                            // the next clip, then clip B mixing with the previous
                                            // at value 20 and weight 0.3, gives Lerp(10, 20, 0.3)
                                            // = 13.
                                            valuesFloat[valueInfo.PropertyName] = Mathf.Lerp(valuesFloat[valueInfo.PropertyName], mixedValue, inputWeight);
                                        }
                                    }
                                    break;
                                // Follows the same state rules and accumulation as the float
                                // branch, using Vector4 interpolation.
                                case MaterialClipValueInfo.ClipType.SetVector4:
                                    if (!string.IsNullOrEmpty(valueInfo.PropertyName))
                                    {
                                        Vector4 value = Vector4.zero;

                                        if (valueInfo.Animate)
                                        {
                                            value = Vector4.Lerp(valueInfo.Vector4Start, valueInfo.Vector4End, CalcWeight(clipDuration, timeRelativeToClip, valueInfo.AnimationCurve));
                                        }
                                        else
                                        {
                                            value = valueInfo.ValueVector4;
                                        }

                                        Vector4 startValue = startValuesVector4[valueInfo.PropertyName];
                                        if (timelineState == MixerHelper.TimelineRelativeToClipState.Befor && valueInfo.OverrideStart
                                            || timelineState == MixerHelper.TimelineRelativeToClipState.MixesWithNextClip)
                                        {
                                            startValue = value;
                                            inputWeight = 1;
                                        }
                                        else if (timelineState == MixerHelper.TimelineRelativeToClipState.After && valueInfo.OverrideEnd)
                                        {
                                            inputWeight = 1;
                                        }
                                        else if (timelineState == MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip)
                                        {
                                            startValue = value;
                                        }
                                        else if ((timelineState == MixerHelper.TimelineRelativeToClipState.InOtherClip || timelineState == MixerHelper.TimelineRelativeToClipState.Befor || timelineState == MixerHelper.TimelineRelativeToClipState.After))
                                        {
                                            continue;
                                        }

                                        Vector4 mixedValue = Vector4.Lerp(startValue, value, inputWeight);

                                        if (!valuesVector4.ContainsKey(valueInfo.PropertyName))
                                        {
                                            valuesVector4.Add(valueInfo.PropertyName, mixedValue);
                                        }
                                        else
                                        {
                                            valuesVector4[valueInfo.PropertyName] = Vector4.Lerp(valuesVector4[valueInfo.PropertyName], mixedValue, inputWeight);
                                        }
                                    }
                                    break;
                                // Follows the same state rules as the float branch; animated
                                // colours go through Vector4.Lerp using Unity's implicit Color and
                                // Vector4 conversions.
                                case MaterialClipValueInfo.ClipType.SetColor:
                                    if (!string.IsNullOrEmpty(valueInfo.PropertyName))
                                    {
                                        Color value = Color.black;

                                        if (valueInfo.Animate)
                                        {
                                            value = Vector4.Lerp(valueInfo.ColorStart, valueInfo.ColorEnd, CalcWeight(clipDuration, timeRelativeToClip, valueInfo.AnimationCurve));
                                        }
                                        else
                                        {
                                            value = valueInfo.ValueColor;
                                        }

                                        Color startValue = startValuesColor[valueInfo.PropertyName];
                                        if (timelineState == MixerHelper.TimelineRelativeToClipState.Befor && valueInfo.OverrideStart
                                            || timelineState == MixerHelper.TimelineRelativeToClipState.MixesWithNextClip)
                                        {
                                            startValue = value;
                                            inputWeight = 1;
                                        }
                                        else if (timelineState == MixerHelper.TimelineRelativeToClipState.After && valueInfo.OverrideEnd)
                                        {
                                            inputWeight = 1;
                                        }
                                        else if (timelineState == MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip)
                                        {
                                            startValue = value;
                                        }
                                        else if ((timelineState == MixerHelper.TimelineRelativeToClipState.InOtherClip || timelineState == MixerHelper.TimelineRelativeToClipState.Befor || timelineState == MixerHelper.TimelineRelativeToClipState.After))
                                        {
                                            continue;
                                        }

                                        Color mixedValue = Color.Lerp(startValue, value, inputWeight);

                                        if (!valuesColor.ContainsKey(valueInfo.PropertyName))
                                        {
                                            valuesColor.Add(valueInfo.PropertyName, mixedValue);
                                        }
                                        else
                                        {
                                            valuesColor[valueInfo.PropertyName] = Color.Lerp(valuesColor[valueInfo.PropertyName], mixedValue, inputWeight);
                                        }
                                    }
                                    break;
                                case MaterialClipValueInfo.ClipType.SetTexture:
                                    // Entries with no texture are skipped entirely. Textures are
                                    // not blended: any positive weight switches to the clip's
                                    // texture.
                                    if (!string.IsNullOrEmpty(valueInfo.PropertyName) && valueInfo.ValueTexture != null )
                                    {
                                        bool doNothing = false;
                                        switch (timelineState)
                                        {
                                            case MixerHelper.TimelineRelativeToClipState.Befor:
                                                // With OverrideStart, the texture is shown before
                                                // the clip begins.
                                                if (valueInfo.OverrideStart)
                                                {
                                                    inputWeight = 1;
                                                }
                                                else
                                                {
                                                    // Looks up the previous clip's entry for the same
                                                    // texture property by name.
                                                    var previousInfo = previousInput?.Infos.Find(x => x.Type == valueInfo.Type && x.PropertyName == valueInfo.PropertyName);
                                                    // If the previous clip holds its texture past its
                                                    // end, nothing is written here, so that clip's
                                                    // texture, set earlier in this frame, stays visible;
                                                    // otherwise the start texture is restored.
                                                    if (previousInfo == null || previousInfo.OverrideEnd == false)
                                                    {
                                                        doNothing = true;
                                                    }
                                                }
                                                break;
                                            case MixerHelper.TimelineRelativeToClipState.After:
                                                // Without OverrideEnd, the original texture comes
                                                // back after the clip.
                                                if (valueInfo.OverrideEnd)
                                                {
                                                    inputWeight = 1;
                                                }
                                                else
                                                {
                                                   doNothing = true;
                                                }
                                                break;
                                        }

                                        if (inputWeight > 0f)
                                        {
                                            material.SetTexture(valueInfo.PropertyName, valueInfo.ValueTexture);
                                        }
                                        else if (doNothing && startValuesTexture.ContainsKey(valueInfo.PropertyName) )
                                        {
                                            material.SetTexture(valueInfo.PropertyName, startValuesTexture[valueInfo.PropertyName]);
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                    
                    // Only clips with entries become the previous input, so the lookup through
                    // previousInput never meets a null entry list.
                    previousInput = behaviour;
                }
            }

            // Accumulated values are written only after every clip has been processed, so the
            // final value reflects all overlapping clips.
            foreach (KeyValuePair<string, float> entry in valuesFloat)
            {
                material.SetFloat(entry.Key, entry.Value);
            }

            foreach (KeyValuePair<string, Vector4> entry in valuesVector4)
            {
                material.SetVector(entry.Key, entry.Value);
            }

            foreach (KeyValuePair<string, Color> entry in valuesColor)
            {
                material.SetColor(entry.Key, entry.Value);
            }
        }


    }
}
