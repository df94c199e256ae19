/*
 * Blends exposed properties of a bound VisualEffect (floats, Vector2/3/4, colors and textures)
 * from the clips of a Timeline track. The first frame that has a VisualEffect binding caches that
 * effect and copies each input clip's value infos into the helper, indexed by input. Each frame
 * then walks the inputs in order and asks MixerHelper where the timeline time lies relative to
 * each clip and its neighbours. From that it works out a per-property value, blends it with the
 * property's captured start value by the input weight, and folds it into per-type dictionaries
 * that are written to the effect at the end. Start values are read from the effect the first time
 * a property is touched, and ResetValues writes them back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.VFX;

namespace Solid.Timeline
{
    public class VFXMaterialMixerBehaviour2 : ResetablePlayableBehaviour
    {
        /// <summary>
        /// Shared state for the whole mixer: the captured start values, the per-input info lists
        /// and the per-clip Before/After/InClip data read in ProcessFrame.
        /// </summary>
        private VFXMaterialMixerPropertyHelper helper = new VFXMaterialMixerPropertyHelper();

        /// <summary>
        /// Mixed values for the current frame, keyed by exposed property name. They are cleared at
        /// the start of every ProcessFrame and written out by UpdateVisualEffect, so only
        /// properties touched in that frame are set.
        /// </summary>
        private Dictionary<string, float> valuesFloat;
        private Dictionary<string, Vector4> valuesVector4;
        private Dictionary<string, Vector3> valuesVector3;
        private Dictionary<string, Vector2> valuesVector2;
        private Dictionary<string, Color> valuesColor;

        /// <summary>
        /// The first VisualEffect binding seen. While it is non-null, CacheVisualEffect skips its
        /// setup, so it also acts as the "already initialised" flag.
        /// </summary>
        private VisualEffect cachedVisualEffect;
        /// <summary>
        /// Runs once when the playable is created, so the helper is initialised before any
        /// ProcessFrame call.
        /// </summary>
        public override void OnPlayableCreate(Playable playable)
        {
            base.OnPlayableCreate(playable);
            helper.Initialize();
        }

        /// <summary>
        /// Writes back the values captured before this mixer first changed each property. It does
        /// nothing until a frame has cached an effect. Colors are written with SetVector4 through
        /// Unity's implicit Color-to-Vector4 conversion, matching how they were read. Null captured
        /// textures are skipped, so those texture slots keep their current content.
        /// </summary>
        protected override void ResetValues()
        {
            if (cachedVisualEffect != null)
            {
                foreach (KeyValuePair<string, float> item in helper.StartValuesFloat)
                {
                    cachedVisualEffect.SetFloat(item.Key, item.Value);
                }

                foreach (KeyValuePair<string, Vector4> item in helper.StartValuesVector4)
                {
                    cachedVisualEffect.SetVector4(item.Key, item.Value);
                }

                foreach (KeyValuePair<string, Vector3> item in helper.StartValuesVector3)
                {
                    cachedVisualEffect.SetVector3(item.Key, item.Value);
                }

                foreach (KeyValuePair<string, Vector2> item in helper.StartValuesVector2)
                {
                    cachedVisualEffect.SetVector2(item.Key, item.Value);
                }

                foreach (KeyValuePair<string, Color> item in helper.StartValuesColor)
                {
                    cachedVisualEffect.SetVector4(item.Key, item.Value);
                }

                foreach (KeyValuePair<string, Texture> item in helper.StartValuesTexture)
                {
                    if (item.Value != null)
                    {
                        cachedVisualEffect.SetTexture(item.Key, item.Value);
                    }
                }
            }
        }

        /// <summary>
        /// One-time setup that only runs while no effect is cached. It resets the helper, allocates
        /// the per-frame dictionaries and rebuilds InfoMaterials so that list i holds the infos of
        /// input i, the index ProcessFrame later uses. Each input must be a
        /// ScriptPlayable&lt;VFXMaterialBehaviour2&gt;, or the cast fails. The lists are built only
        /// here, so later frames use this snapshot of the clip infos.
        /// </summary>
        private void CacheVisualEffect(VisualEffect visualEffect, Playable playable)
        {
            if (cachedVisualEffect == null)
            {
                cachedVisualEffect = visualEffect;
                helper.ResetValues();
                valuesFloat = new Dictionary<string, float>();
                valuesVector4 = new Dictionary<string, Vector4>();
                valuesVector3 = new Dictionary<string, Vector3>();
                valuesVector2 = new Dictionary<string, Vector2>();
                valuesColor = new Dictionary<string, Color>();

                int inputCount = playable.GetInputCount();
                // Cleared before refilling so the list count matches the current input count and
                // no entries are carried over from the helper's earlier state.
                helper.InfoMaterials.Clear();
                for (int i = 0; i < inputCount; i++)
                {
                    helper.InfoMaterials.Add(new List<MaterialClipValueInfo>());

                    ScriptPlayable<VFXMaterialBehaviour2> inputPlayable = (ScriptPlayable<VFXMaterialBehaviour2>)playable.GetInput(i);
                    VFXMaterialBehaviour2 input = inputPlayable.GetBehaviour();
                    foreach (MaterialClipValueInfo mInfo in input.Infos)
                    {
                        helper.InfoMaterials[i].Add(mInfo);
                    }
                }

                // Called only after every per-input list has been filled, so the merge sees the
                // infos of all inputs against the cached effect.
                helper.MergeInfosWithMultiMaterialProperties(cachedVisualEffect);
            }
        }

        private double lastTime;

        /// <summary>
        /// Turns time within a clip into a curve-shaped blend factor. For duration 4 and time 1,
        /// progress is 0.25 and the result is curve.Evaluate(0.25). With a duration of zero or
        /// less, progress stays 1 and the curve's end value is used. Progress is not clamped, so a
        /// negative time before the clip start reaches the curve unchanged.
        /// </summary>
        private float CalcWeight(double duration, double time, AnimationCurve curve)
        {
            float weight = 1.0f;
            if (duration > 0)
            {
                weight *= (float)(time / duration);
            }

            return curve.Evaluate(weight);
        }
        /// <summary>
        /// Neighbours of the input being processed. MixerHelper uses them to tell whether the time
        /// is before, after or inside a clip, or inside a blend with the previous or next clip.
        /// </summary>
        private VFXMaterialBehaviour2 previousInput;
        private VFXMaterialBehaviour2 nextInput;

        /// <summary>
        /// Computes this frame's value for every property named by the clip infos and then applies
        /// them in one pass. Inputs are handled in index order, and a later input blends over what
        /// earlier inputs left in the dictionaries.
        /// </summary>
        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            // playerData is the track binding. Any other binding type leaves the frame untouched.
            VisualEffect visualEffect = playerData as VisualEffect;
            if (visualEffect == null)
                return;

            // Must run before the dictionaries are cleared below, because on the first frame it is
            // what creates them.
            CacheVisualEffect(visualEffect, playable);

            int inputCount = playable.GetInputCount();
            // Uses the root playable's time, which is timeline time, not this playable's local
            // time. That lets it be compared directly with each clip's Start and End.
            double time = playable.GetGraph().GetRootPlayable(0).GetTime();
            lastTime = time;

            // Cleared every frame. A property no clip touches this frame is not written again and
            // keeps whatever value it last had.
            valuesFloat.Clear();
            valuesVector4.Clear();
            valuesVector3.Clear();
            valuesVector2.Clear();
            valuesColor.Clear();

            // The first input has no previous neighbour.
            previousInput = null;

            for (int i = 0; i < inputCount; i++)
            {
                ScriptPlayable<VFXMaterialBehaviour2> inputPlayable = (ScriptPlayable<VFXMaterialBehaviour2>)playable.GetInput(i);
                VFXMaterialBehaviour2 input = inputPlayable.GetBehaviour();

                // This local may be raised to 1 inside the item loop below. Because it is
                // reassigned there, a value set for one item carries over to the items processed
                // after it for the same input.
                float inputWeight = playable.GetInputWeight(i);

                if (input.Infos == null) continue;

                List<MaterialClipValueInfo> infos = helper.InfoMaterials[i];

                double duration = input.Duration;
                // Time since the clip start, clamped at the top to the clip length. For Start 2,
                // End 5 and time 7 it becomes 3. Before the clip start it stays negative.
                double relativeTime = time - input.Start;
                if (relativeTime > input.End - input.Start)
                {
                    relativeTime = input.End - input.Start;
                }

                // The last input has no next neighbour.
                if (i < inputCount - 1)
                {
                    ScriptPlayable<VFXMaterialBehaviour2> nextInputPlayable = (ScriptPlayable<VFXMaterialBehaviour2>)playable.GetInput(i + 1);
                    nextInput = nextInputPlayable.GetBehaviour();
                }
                else
                {
                    nextInput = null;
                }

                MixerHelper.TimelineRelativeToClipState timelineRelativeToClipState = MixerHelper.GetTimelineRelativeToClipState(time, input, previousInput, nextInput);
                if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InOtherClip)
                {
                    continue;
                }

                // Each info describes one property this clip drives. The infos come from the list
                // built in CacheVisualEffect, not straight from input.Infos.
                foreach (MaterialClipValueInfo item in infos)
                {
                    if (string.IsNullOrEmpty(item.PropertyName)) continue;

                    switch (item.Type)
                    {
                        // Material infos produce no value in this mixer and are passed over.
                        case MaterialClipValueInfo.ClipType.SetMaterial:
                            if (item.ValueMaterial == null) continue;

                            break;
                        case MaterialClipValueInfo.ClipType.SetFloat:
                            if (string.IsNullOrEmpty(item.PropertyName) || cachedVisualEffect.HasFloat(item.PropertyName) == false) continue;

                            // Captured only the first time the name is seen, before this mixer
                            // writes to it. The capture is keyed by name alone and shared by all
                            // inputs, and ResetValues restores it.
                            if (helper.StartValuesFloat.ContainsKey(item.PropertyName) == false)
                            {
                                helper.StartValuesFloat.Add(item.PropertyName, cachedVisualEffect.GetFloat(item.PropertyName));
                            }

                            float value = 0.0f;
                            // An animated info moves from FloatStart to FloatEnd along its curve
                            // over the clip. Otherwise the info's constant value is used.
                            if (item.Animate)
                            {
                                value = Mathf.Lerp(item.FloatStart, item.FloatEnd, CalcWeight(duration, relativeTime, item.AnimationCurve));
                            }
                            else
                            {
                                value = item.ValueFloat;
                            }

                            float startFloatValue = helper.StartValuesFloat[item.PropertyName];
                            // && binds tighter than ||, so this reads (Befor and OverrideStart) or
                            // MixesWithNextClip. Here the start is replaced by the clip value and
                            // the weight forced to 1, so the result is exactly the clip value.
                            // After with OverrideEnd also gives the clip value through weight 1.
                            // MixesWithPreviousClip makes start equal the value, so the actual
                            // cross-fade happens in the accumulation step below. A plain Befor or
                            // After takes the helper's stored Before or After value for this clip.
                            if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor && item.OverrideStart || timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithNextClip)
                            {
                                startFloatValue = value;
                                inputWeight = 1.0f;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After && item.OverrideEnd)
                            {
                                inputWeight = 1.0f;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip)
                            {
                                startFloatValue = value;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor || timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After)
                            {
                                if (helper.StartValuesFloat.ContainsKey(item.PropertyName) == false) continue;

                                inputWeight = 1.0f;
                                // The Before/After data for this input index and property. Value
                                // and start are both set from it, so the lerp below returns it
                                // unchanged.
                                ClipData<float> clipFloatValue = helper.GetClipFloatValue(i, item.PropertyName);

                                if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor)
                                {
                                    value = clipFloatValue.Before;
                                }
                                else
                                {
                                    value = clipFloatValue.After;
                                }

                                startFloatValue = value;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InOtherClip)
                            {
                                continue;
                            }

                            // Blend from the captured start toward this clip's value. For start 0,
                            // value 10 and weight 0.25 the result is 2.5.
                            float mixedFloatValue = Mathf.Lerp(startFloatValue, value, inputWeight);
                            // The first input to touch a name stores its result directly. Later
                            // inputs pull the stored value toward their own by their weight. For
                            // example, 2.5 from one clip and 8 at weight 0.5 from the next gives
                            // 5.25.
                            if (valuesFloat.ContainsKey(item.PropertyName) == false)
                            {
                                valuesFloat.Add(item.PropertyName, mixedFloatValue);
                            }
                            else
                            {
                                valuesFloat[item.PropertyName] = Mathf.Lerp(valuesFloat[item.PropertyName], mixedFloatValue, inputWeight);
                            }
                            break;
                        // Same state handling and accumulation as the float case, applied to
                        // Vector4 properties.
                        case MaterialClipValueInfo.ClipType.SetVector4:
                            if (cachedVisualEffect.HasVector4(item.PropertyName) == false) continue;

                            if (helper.StartValuesVector4.ContainsKey(item.PropertyName) == false)
                            {
                                helper.StartValuesVector4.Add(item.PropertyName, cachedVisualEffect.GetVector4(item.PropertyName));
                            }

                            Vector4 valueVector4 = Vector4.zero;
                            if (item.Animate)
                            {
                                valueVector4 = Vector4.Lerp(item.Vector4Start, item.Vector4End, CalcWeight(duration, relativeTime, item.AnimationCurve));
                            }
                            else
                            {
                                valueVector4 = item.ValueVector4;
                            }

                            // The start value comes from the capture above, which exists by this
                            // point for every name that reaches here.
                            Vector4 startValueVector4 = helper.StartValuesVector4[item.PropertyName];
                            if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor && item.OverrideStart || timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithNextClip)
                            {
                                startValueVector4 = valueVector4;
                                inputWeight = 1.0f;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After && item.OverrideEnd)
                            {
                                inputWeight = 1.0f;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip)
                            {
                                startValueVector4 = valueVector4;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor || timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After)
                            {
                                if (helper.StartValuesVector4.ContainsKey(item.PropertyName) == false) continue;

                                inputWeight = 1.0f;
                                ClipData<Vector4> clipVector4Value = helper.GetClipVector4Value(i, item.PropertyName);

                                if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor)
                                {
                                    valueVector4 = clipVector4Value.Before;
                                }
                                else
                                {
                                    valueVector4 = clipVector4Value.After;
                                }

                                startValueVector4 = valueVector4;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InOtherClip)
                            {
                                continue;
                            }

                            Vector4 mixedVector4Value = Vector4.Lerp(startValueVector4, valueVector4, inputWeight);
                            if (valuesVector4.ContainsKey(item.PropertyName) == false)
                            {
                                valuesVector4.Add(item.PropertyName, mixedVector4Value);
                            }
                            else
                            {
                                valuesVector4[item.PropertyName] = Vector4.Lerp(valuesVector4[item.PropertyName], mixedVector4Value, inputWeight);
                            }
                            break;
                        // Same flow as the float case for Vector3 properties.
                        case MaterialClipValueInfo.ClipType.SetVector3:
                            if (cachedVisualEffect.HasVector3(item.PropertyName) == false) continue;

                            if (helper.StartValuesVector3.ContainsKey(item.PropertyName) == false)
                            {
                                helper.StartValuesVector3.Add(item.PropertyName, cachedVisualEffect.GetVector3(item.PropertyName));
                            }

                            Vector3 valueVector3 = Vector3.zero;
                            if (item.Animate)
                            {
                                valueVector3 = Vector3.Lerp(item.Vector3Start, item.Vector3End, CalcWeight(duration, relativeTime, item.AnimationCurve));
                            }
                            else
                            {
                                valueVector3 = item.ValueVector3;
                            }

                            Vector3 startValueVector3 = helper.StartValuesVector3[item.PropertyName];
                            if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor && item.OverrideStart || timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithNextClip)
                            {
                                startValueVector3 = valueVector3;
                                inputWeight = 1.0f;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After && item.OverrideEnd)
                            {
                                inputWeight = 1.0f;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip)
                            {
                                startValueVector3 = valueVector3;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor || timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After)
                            {
                                if (helper.StartValuesVector3.ContainsKey(item.PropertyName) == false) continue;

                                inputWeight = 1.0f;
                                ClipData<Vector3> clipVector3Value = helper.GetClipVector3Value(i, item.PropertyName);

                                if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor)
                                {
                                    valueVector3 = clipVector3Value.Before;
                                }
                                else
                                {
                                    valueVector3 = clipVector3Value.After;
                                }

                                startValueVector3 = valueVector3;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InOtherClip)
                            {
                                continue;
                            }

                            // The Vector3 operands are widened to Vector4 with w = 0, and the
                            // result is narrowed back. That makes this equal to a Vector3 lerp
                            // with t clamped to 0..1.
                            Vector3 mixedVector3Value = Vector4.Lerp(startValueVector3, valueVector3, inputWeight);
                            if (valuesVector3.ContainsKey(item.PropertyName) == false)
                            {
                                valuesVector3.Add(item.PropertyName, mixedVector3Value);
                            }
                            else
                            {
                                valuesVector3[item.PropertyName] = Vector3.Lerp(valuesVector3[item.PropertyName], mixedVector3Value, inputWeight);
                            }

                            break;
                        // Same flow as the float case for Vector2 properties.
                        case MaterialClipValueInfo.ClipType.SetVector2:
                            if (cachedVisualEffect.HasVector2(item.PropertyName) == false) continue;

                            if (helper.StartValuesVector2.ContainsKey(item.PropertyName) == false)
                            {
                                helper.StartValuesVector2.Add(item.PropertyName, cachedVisualEffect.GetVector2(item.PropertyName));
                            }

                            Vector2 valueVector2 = Vector2.zero;
                            if (item.Animate)
                            {
                                valueVector2 = Vector2.Lerp(item.Vector2Start, item.Vector2End, CalcWeight(duration, relativeTime, item.AnimationCurve));
                            }
                            else
                            {
                                valueVector2 = item.ValueVector2;
                            }

                            Vector2 startValueVector2 = helper.StartValuesVector2[item.PropertyName];
                            if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor && item.OverrideStart || timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithNextClip)
                            {
                                startValueVector2 = valueVector2;
                                inputWeight = 1.0f;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After && item.OverrideEnd)
                            {
                                inputWeight = 1.0f;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip)
                            {
                                startValueVector2 = valueVector2;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor || timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After)
                            {
                                if (helper.StartValuesVector2.ContainsKey(item.PropertyName) == false) continue;

                                inputWeight = 1.0f;
                                ClipData<Vector2> clipVector2Value = helper.GetClipVector2Value(i, item.PropertyName);

                                if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor)
                                {
                                    valueVector2 = clipVector2Value.Before;
                                }
                                else
                                {
                                    valueVector2 = clipVector2Value.After;
                                }

                                startValueVector2 = valueVector2;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InOtherClip)
                            {
                                continue;
                            }

                            Vector2 mixedVector2Value = Vector2.Lerp(startValueVector2, valueVector2, inputWeight);
                            if (valuesVector2.ContainsKey(item.PropertyName) == false)
                            {
                                valuesVector2.Add(item.PropertyName, mixedVector2Value);
                            }
                            else
                            {
                                valuesVector2[item.PropertyName] = Vector2.Lerp(valuesVector2[item.PropertyName], mixedVector2Value, inputWeight);
                            }

                            break;
                        // Colors are exposed as Vector4 properties here. The existence check, the
                        // capture and the final write all use the Vector4 accessors, with implicit
                        // Color/Vector4 conversions on each side.
                        case MaterialClipValueInfo.ClipType.SetColor:
                            if (cachedVisualEffect.HasVector4(item.PropertyName) == false) continue;

                            if (helper.StartValuesColor.ContainsKey(item.PropertyName) == false)
                            {
                                helper.StartValuesColor.Add(item.PropertyName, cachedVisualEffect.GetVector4(item.PropertyName));
                            }

                            // Black is only a placeholder, because both branches below assign the
                            // value.
                            Color valueColor = Color.black;
                            if (item.Animate)
                            {
                                // Lerps the colors as Vector4s. Because Lerp clamps t to 0..1, the
                                // result stays between ColorStart and ColorEnd component by
                                // component.
                                valueColor = Vector4.Lerp(item.ColorStart, item.ColorEnd, CalcWeight(duration, relativeTime, item.AnimationCurve));
                            }
                            else
                            {
                                valueColor = item.ValueColor;
                            }

                            Color startValueColor = helper.StartValuesColor[item.PropertyName];
                            if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor && item.OverrideStart || timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithNextClip)
                            {
                                startValueColor = valueColor;
                                inputWeight = 1.0f;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After && item.OverrideEnd)
                            {
                                inputWeight = 1.0f;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip)
                            {
                                startValueColor = valueColor;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor || timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After)
                            {
                                if (helper.StartValuesColor.ContainsKey(item.PropertyName) == false) continue;

                                inputWeight = 1.0f;
                                ClipData<Color> clipColorValue = helper.GetClipColorValue(i, item.PropertyName);

                                if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor)
                                {
                                    valueColor = clipColorValue.Before;
                                }
                                else
                                {
                                    valueColor = clipColorValue.After;
                                }

                                startValueColor = valueColor;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InOtherClip)
                            {
                                continue;
                            }

                            Color mixedColorValue = Color.Lerp(startValueColor, valueColor, inputWeight);
                            if (valuesColor.ContainsKey(item.PropertyName) == false)
                            {
                                valuesColor.Add(item.PropertyName, mixedColorValue);
                            }
                            else
                            {
                                valuesColor[item.PropertyName] = Color.Lerp(valuesColor[item.PropertyName], mixedColorValue, inputWeight);
                            }
                            break;

                        // Textures are not blended or accumulated. One texture is chosen for the
                        // current state and set on the effect immediately, so a later input in the
                        // same frame can replace it.
                        case MaterialClipValueInfo.ClipType.SetTexture:
                            if (cachedVisualEffect.HasTexture(item.PropertyName))
                            {
                                if (helper.StartValuesTexture.ContainsKey(item.PropertyName) == false)
                                {
                                    // Captured once, like the other types, so ResetValues can
                                    // restore it. A null capture is kept but is not written back.
                                    helper.StartValuesTexture.Add(item.PropertyName, cachedVisualEffect.GetTexture(item.PropertyName));
                                }

                                // Only infos that carry a texture take part. The texture applied
                                // comes from the helper's per-clip data, not from this field.
                                if (item.ValueTexture != null)
                                {
                                    ClipData<Texture> clipTexture = helper.GetClipTextureValue(i, item.PropertyName);
                                    Texture texture = null;
                                    switch (timelineRelativeToClipState)
                                    {
                                        case MixerHelper.TimelineRelativeToClipState.Befor:
                                            texture = clipTexture.Before;
                                            break;
                                        case MixerHelper.TimelineRelativeToClipState.After:
                                            texture = clipTexture.After;
                                            break;
                                        case MixerHelper.TimelineRelativeToClipState.InClip:
                                            texture = clipTexture.InClip;
                                            break;
                                        // In mixing states no texture is chosen, so the effect
                                        // keeps its current texture.
                                        default:
                                            break;
                                    }

                                    if (texture != null)
                                    {
                                        cachedVisualEffect.SetTexture(item.PropertyName, texture);
                                    }
                                }
                            }

                            break;
                    }
                }

                // Only inputs that get this far become the previous neighbour. Inputs skipped
                // earlier in the loop (no infos, or time in another clip) leave the previous
                // neighbour as it was.
                previousInput = input;
            }

            // Writes every value gathered this frame in one pass after all inputs are processed,
            // so blended values are set once per property.
            UpdateVisualEffect(cachedVisualEffect);
        }

        /// <summary>
        /// Applies the per-frame dictionaries to the effect. Colors go through SetVector4 because
        /// they are exposed as Vector4 properties. Textures are not handled here because
        /// ProcessFrame sets them directly.
        /// </summary>
        private void UpdateVisualEffect(VisualEffect visualEffect)
        {
            foreach (KeyValuePair<string, float> item in valuesFloat)
            {
                visualEffect.SetFloat(item.Key, item.Value);
            }

            foreach (KeyValuePair<string, Vector4> item in valuesVector4)
            {
                visualEffect.SetVector4(item.Key, item.Value);
            }

            foreach (KeyValuePair<string, Vector3> item in valuesVector3)
            {
                visualEffect.SetVector3(item.Key, item.Value);
            }

            foreach (KeyValuePair<string, Vector2> item in valuesVector2)
            {
                visualEffect.SetVector2(item.Key, item.Value);
            }

            foreach (KeyValuePair<string, Color> item in valuesColor)
            {
                visualEffect.SetVector4(item.Key, item.Value);
            }
        }
    }
}
