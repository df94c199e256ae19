/*
 * Drives the materials of one bound Renderer from Timeline clips. The track copies each clip's
 * timing onto its asset, creates the mixer and passes on its caching flag. On its first frame the
 * mixer snapshots the renderer's shared materials, optionally swaps in copies, and sorts every
 * input's infos into per-slot lists on the helper. Each frame it then picks a material per slot
 * from where the timeline stands relative to each clip, blends float, vector, color and texture
 * values into end managers, and writes them onto the renderer's shared materials. In the editor,
 * GatherProperties checks the infos against the bound renderer and turns the clip color red when a
 * material is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    /// <summary>
    /// Mixer for a track bound to one Renderer. Its state is filled on the first processed frame
    /// and held until ResetValues clears the cached renderer, so CacheRenderer must run before any
    /// per-frame work reads helper.InfoMaterials or the end managers.
    /// </summary>
    public class SingleRendererMaterialMixerBehaviour : ResetablePlayableBehaviour
    {
        /// <summary>
        /// Holds the per-input, per-slot info lists and the start-value managers that ProcessFrame
        /// reads from; it is initialized once, when the playable is created.
        /// </summary>
        private MaterialMixerPropertyHelper helper = new MaterialMixerPropertyHelper();

        /// <summary>
        /// When true, the renderer gets copies of its materials, so property writes land on those
        /// copies and ResetValues can put the original assets back. The track pushes its own value
        /// in here after it creates the mixer.
        /// </summary>
        protected bool cacheMaterials = false;
        public bool CacheMaterials { get => cacheMaterials; set => cacheMaterials = value; }

        /// <summary>
        /// Per-frame targets, keyed by slot and property name. They are emptied at the start of
        /// every frame, filled while the inputs are walked, and applied by UpdateRenderer. The
        /// first dimension is 1 and every call uses row 0.
        /// </summary>
        private RendererValueManager<float> endValueManagerFloat;
        private RendererValueManager<Vector4> endValueManagerVector4;
        private RendererValueManager<Color> endValueManagerColor;
        private RendererValueManager<Texture> endValueManagerTexture;

        /// <summary>
        /// Non-null once CacheRenderer has run. While it stays set, the snapshot and the info lists
        /// are not rebuilt.
        /// </summary>
        private Renderer cachedRenderer;
        /// <summary>
        /// The renderer's shared materials as they were before any copies were swapped in.
        /// ResetValues restores them, and SetMaterial and the color branch read them as the
        /// fallback and base values.
        /// </summary>
        private List<Material> cachedMaterials;

        private double lastTime = 0f;


        /// <summary>
        /// The last input this frame that was not in another clip's range. It is reset to null at
        /// the start of each frame and handed to MixerHelper so the state of the next clip can
        /// account for it.
        /// </summary>
        private RendererMaterialBehaviour previousInput = null;
        /// <summary>
        /// The input after the current one, or null for the last input. It is set whether or not
        /// that input has infos.
        /// </summary>
        private RendererMaterialBehaviour nextInput = null;

        /// <summary>
        /// The helper is initialized here so its managers exist before the first ProcessFrame calls
        /// CacheRenderer.
        /// </summary>
        public override void OnPlayableCreate(Playable playable)
        {
            base.OnPlayableCreate(playable);
            helper.Initialize();
        }

        /// <summary>
        /// Restores the renderer's original materials and clears the cache, so the next
        /// ProcessFrame takes a fresh snapshot.
        /// </summary>
        protected override void ResetValues()
        {
            // All three conditions are required. If CacheMaterials is false, nothing was swapped
            // and cachedRenderer stays set.
            if (cachedRenderer != null && resetOnPlayableDestroy && CacheMaterials)
            {
                cachedRenderer.SetSharedMaterials(cachedMaterials.ToList());
                // Clearing this is what makes CacheRenderer rebuild the copies and the info lists
                // on the next frame.
                cachedRenderer = null;
            }
        }


        /// <summary>
        /// Builds the per-frame structures once for the renderer. It snapshots the materials,
        /// optionally swaps in copies, resets the helper, sizes the end managers to the slot count,
        /// and fills helper.InfoMaterials so that index [input][slot] holds that input's infos for
        /// that slot.
        /// </summary>
        private void CacheRenderer(Renderer renderer, Playable playable)
        {
            // It only runs while nothing is cached, so edits to clips or materials after the first
            // frame are not picked up until ResetValues clears the cache.
            if (cachedRenderer == null)
            {
                // ToList gives an independent list, so later swaps on the renderer do not change
                // this snapshot.
                cachedMaterials = renderer.sharedMaterials.ToList();
                Material[] mat = new Material[cachedMaterials.Count];
                // Each slot gets its own Material built from the original. The renderer then
                // points at these copies, and every later SetFloat, SetColor and so on changes
                // them rather than the original assets.
                if (CacheMaterials)
                {
                    for (int i = 0; i < cachedMaterials.Count; i++)
                    {
                        mat[i] = new Material(cachedMaterials[i]);
                    }
                    renderer.SetSharedMaterials(mat.ToList());
                }

                // The helper is reset against the renderer after any copies are in place, so it
                // sees the materials that will actually be written.
                helper.ResetValues(renderer);

                // Sized to the renderer's current slot count. For example, 3 slots give a 1×3
                // table for each value type.
                endValueManagerFloat = new RendererValueManager<float>(1, renderer.sharedMaterials.Length);
                endValueManagerVector4 = new RendererValueManager<Vector4>(1, renderer.sharedMaterials.Length);
                endValueManagerColor = new RendererValueManager<Color>(1, renderer.sharedMaterials.Length);
                endValueManagerTexture = new RendererValueManager<Texture>(1, renderer.sharedMaterials.Length);




                // Set before the info lists are built. Because of the null check above, the whole
                // block runs once per cache.
                cachedRenderer = renderer;

                int inputCount = playable.GetInputCount();

                // Cleared first so a rebuild after ResetValues does not add to lists left from the
                // last cache.
                helper.InfoMaterials.Clear();

                for (int i = 0; i < inputCount; i++)
                {
                    // One outer list per input, then one inner list per slot. This keeps [i][slot]
                    // valid even for slots no info targets.
                    helper.InfoMaterials.Add(new List<List<RendererMaterialClipValueInfo>>());

                    foreach (Material cachedMaterial in cachedMaterials)
                    {
                        helper.InfoMaterials[i].Add(new List<RendererMaterialClipValueInfo>());
                    }

                    // The cast assumes every input of this mixer is a RendererMaterialBehaviour
                    // playable, which ProcessFrame assumes too.
                    ScriptPlayable<RendererMaterialBehaviour> inputPlayable = (ScriptPlayable<RendererMaterialBehaviour>)playable.GetInput(i);

                    RendererMaterialBehaviour input = inputPlayable.GetBehaviour();

                    // info.Index is the slot index; an info whose slot the renderer lacks is kept
                    // off the lists.
                    foreach (RendererMaterialClipValueInfo info in input.Infos.Where(info => info.Index < cachedMaterials.Count))
                    {
                        helper.InfoMaterials[i][info.Index].Add(info);
                    }
                }

                // Called once all inputs are sorted, with the original material snapshot, so the
                // merge sees every input's infos at once.
                helper.MergeInfosWithMultiMaterialProperties(cachedMaterials);
            }
        }

        /// <summary>
        /// Swaps whole materials per slot for one clip. For each slot it takes the helper's Before,
        /// InClip or After material that matches the state. When that material is null, or the
        /// state is none of those three, it falls back to a fresh copy of the original. Slots are
        /// compared by material name, and the renderer is only written when a name differs.
        /// </summary>
        public void SetMaterial(int clipIndex, MixerHelper.TimelineRelativeToClipState timelineRelativeToClipState, Renderer renderer)
        {
            // Unity returns a new array from sharedMaterials, so changes to mat only take effect
            // when it is assigned back below.
            Material[] mat = renderer.sharedMaterials;
            bool hasChange = false;
            for (int i = 0; i < renderer.sharedMaterials.Length; i++)
            {
                ClipData<Material> clipMaterials = helper.GetClipMaterialValue(i, clipIndex);

                // The branches are tried in order. A state whose clip material is null drops
                // through to the fallback at the bottom.
                if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor
                    && clipMaterials.Before != null)
                {
                    if (mat[i].name != clipMaterials.Before.name)
                    {
                        mat[i] = clipMaterials.Before;
                        hasChange = true;
                    }
                }
                else
                if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InClip
                    && clipMaterials.InClip != null)
                {
                    if (mat[i].name != clipMaterials.InClip.name)
                    {
                        mat[i] = clipMaterials.InClip;
                        hasChange = true;
                    }
                }
                else
                if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After
                    && clipMaterials.After != null)
                {
                    if (mat[i].name != clipMaterials.After.name)
                    {
                        mat[i] = clipMaterials.After;
                        hasChange = true;
                    }
                }
                else
                if (mat[i].name != cachedMaterials[i].name)
                {
                    // The fallback also covers the mixing states and InClip without a clip
                    // material. It puts back a new copy of the original, because the name differs
                    // from what the slot holds now.
                    mat[i] = new Material(cachedMaterials[i]);
                    hasChange = true;
                }
            }

            // Assigning only on change avoids rewriting the renderer's array on frames where every
            // slot already has the right material.
            if (hasChange)
            {
                renderer.sharedMaterials = mat;
            }
        }


        /// <summary>
        /// Maps clip time onto the curve as the fraction time / duration. For example, duration 4
        /// and time 1 give 0.25, and curve.Evaluate(0.25) is the weight. A duration of zero or less
        /// evaluates the curve at 1.
        /// </summary>
        private float CalcWeight(double duration, double time, AnimationCurve curve)
        {
            float delta = 1.0f;

            // The caller caps time at the clip length but not below zero, so before the clip
            // starts the fraction can be negative.
            if (duration > 0)
            {

                delta *= (float)(time / duration);
            }

            return curve.Evaluate(delta);
        }

        /// <summary>
        /// Per frame: makes sure the cache exists, clears the end managers, then walks the inputs
        /// in order. For each input with infos it works out the timeline's state relative to that
        /// clip, swaps materials, and computes a value for each valid info. The weighted values go
        /// into the end managers, and UpdateRenderer writes them at the end.
        /// </summary>
        public override void ProcessFrame(Playable playable, FrameData frameData, object playerData)
        {
            // The track's binding type is Renderer. With no binding, or another kind of object,
            // the frame does nothing.
            Renderer renderer = playerData as Renderer;

            if (renderer == null)
            {
                return;
            }

            // This must come before anything that reads helper.InfoMaterials or the end managers,
            // since both are created there.
            CacheRenderer(renderer, playable);

            int inputCount = playable.GetInputCount();

            // Uses the root playable's time, which is the global timeline time, because clip Start
            // and End are stored in timeline time too.
            double timelineTime = playable.GetGraph().GetRootPlayable(0).GetTime();


            lastTime = timelineTime;

            // Emptied every frame so a property a clip stops driving does not keep last frame's
            // value.
            endValueManagerFloat.Clear();
            endValueManagerVector4.Clear();
            endValueManagerColor.Clear();
            endValueManagerTexture.Clear();

            // Reset here so the first input of each frame has no previous clip.
            previousInput = null;
            for (int k = 0; k < inputCount; k++)
            {

                ScriptPlayable<RendererMaterialBehaviour> inputPlayable = (ScriptPlayable<RendererMaterialBehaviour>)playable.GetInput(k);


                RendererMaterialBehaviour input = inputPlayable.GetBehaviour();

                float inputWeight = playable.GetInputWeight(k);

                // An input with null Infos is skipped entirely. It does not become previousInput.
                if (input.Infos != null)
                {
                    List<List<RendererMaterialClipValueInfo>> infos = helper.InfoMaterials[k];
                    double clipDuration = input.Duration;
                    double clipTime = timelineTime - input.Start;

                    // Clip-local time is capped at the clip length. For example, Start 2 and End 5
                    // at timeline time 7 give 5, not 3, so the animated value holds at the curve's
                    // end after the clip.
                    if (clipTime > (input.End - input.Start))
                    {
                        clipTime = input.End - input.Start;
                    }

                    // The next input is looked up by index, so this assumes inputs are ordered as
                    // the clips are along the timeline.
                    if (k < inputCount - 1)
                    {
                        ScriptPlayable<RendererMaterialBehaviour> inputPlayableNext = (ScriptPlayable<RendererMaterialBehaviour>)playable.GetInput(k + 1);
                        nextInput = inputPlayableNext.GetBehaviour();
                    }
                    else
                    {
                        nextInput = null;
                    }

                    // The state decides everything below: which material to show and how start,
                    // end and weight are chosen for each property.
                    MixerHelper.TimelineRelativeToClipState timelineRelativeToClipState = MixerHelper.GetTimelineRelativeToClipState(timelineTime, input, previousInput, nextInput);

                    // Inputs whose range is covered by another clip are skipped, and they are not
                    // recorded as previousInput.
                    if (timelineRelativeToClipState != MixerHelper.TimelineRelativeToClipState.InOtherClip)
                    {
                        // Materials are swapped before the property loop, so the HasProperty
                        // checks and the values read below use the material now in the slot.
                        SetMaterial(k, timelineRelativeToClipState, renderer);

                        foreach (List<RendererMaterialClipValueInfo> mats in infos)
                        {
                            foreach (RendererMaterialClipValueInfo info in mats)
                            {
                                // Infos are dropped when the slot index is out of range, the
                                // property name is empty, or the material in that slot lacks the
                                // property.
                                if (info.Index >= 0
                                    && info.Index < renderer.sharedMaterials.Length
                                    && !string.IsNullOrEmpty(info.PropertyName)
                                    && renderer.sharedMaterials[info.Index].HasProperty(info.PropertyName))
                                {
                                    switch (info.Type)
                                    {
                                        // Whole-material swaps were already done by SetMaterial,
                                        // so these infos add no property value. In C#, continue
                                        // here moves on to the next info in the enclosing foreach.
                                        case MaterialClipValueInfo.ClipType.SetMaterial:
                                            continue;
                                        case MaterialClipValueInfo.ClipType.SetFloat:
                                            // The current float on the slot's material is passed
                                            // to the helper's start manager. It is read back below
                                            // as the blend's start value.
                                            helper.StartValueManagerFloat.AddValue(0, info.Index, info.PropertyName, renderer.sharedMaterials[info.Index].GetFloat(info.PropertyName));

                                            float endFloat = 0;

                                            // An animated info lerps between FloatStart and
                                            // FloatEnd by the curve weight. For example, start 0,
                                            // end 10 and weight 0.25 give 2.5. Otherwise the fixed
                                            // ValueFloat is used.
                                            if (info.Animate)
                                            {
                                                endFloat = Mathf.Lerp(info.FloatStart, info.FloatEnd, CalcWeight(clipDuration, clipTime, info.AnimationCurve));
                                            }
                                            else
                                            {
                                                endFloat = info.ValueFloat;
                                            }

                                            // Start, end and inputWeight are set by the chain
                                            // below. Note that inputWeight is shared by all infos
                                            // of this input, so once it is set to 1 it stays 1 for
                                            // the rest of them this frame.
                                            float startFloat = helper.StartValueManagerFloat.GetValue(0, info.Index, info.PropertyName);
                                            float lerpFloat;


                                            // Before the clip with OverrideStart, or while
                                            // blending into the next clip, the clip's end value is
                                            // applied in full: start equals end and the weight is
                                            // 1.
                                            if ((timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor && info.OverrideStart)
                                                || timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithNextClip)
                                            {
                                                startFloat = endFloat;
                                                inputWeight = 1f;
                                            }
                                            else
                                            if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After && info.OverrideEnd)
                                            {
                                                // After the clip with OverrideEnd, the weight is
                                                // forced to 1, so the lerp below returns the end
                                                // value as computed from the capped clip time.
                                                inputWeight = 1f;
                                            }
                                            else
                                            if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip)
                                            {
                                                // While blending from the previous clip, start
                                                // equals end, so this input's lerp yields its own
                                                // end value. The accumulated blend below still uses
                                                // inputWeight.
                                                startFloat = endFloat;
                                            }
                                            else
                                            if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor
                                                  || timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After)
                                            {
                                                // Before or after the clip without overrides, the
                                                // value comes from the helper's stored Before or
                                                // After value for this input. The info is skipped if
                                                // the start manager has nothing stored for the key.
                                                if (!helper.StartValueManagerFloat.HasValue(0, info.Index, info.PropertyName))
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    // Start and end are both set to the stored value,
                                                    // and with weight 1 the result is exactly that
                                                    // value.
                                                    inputWeight = 1f;
                                                    ClipData<float> values = helper.GetClipFloatValue(info.Index, k, info.PropertyName);
                                                    if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor)
                                                    {
                                                        endFloat = values.Before;

                                                    }
                                                    else
                                                    {
                                                        endFloat = values.After;
                                                    }
                                                    startFloat = endFloat;
                                                }
                                            }
                                            else
                                            if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InOtherClip)
                                            {
                                                continue;
                                            }

                                            // For example, in the clip with start 4, end 8 and
                                            // inputWeight 0.5, the result is 6.
                                            lerpFloat = Mathf.Lerp(startFloat, endFloat, inputWeight);

                                            // The first input to drive a key sets it outright.
                                            // Later inputs blend toward their value by their own
                                            // weight. For example, stored 2, new 6 and weight 0.25
                                            // give 3.
                                            if (!endValueManagerFloat.HasValue(0, info.Index, info.PropertyName))
                                            {
                                                endValueManagerFloat.SetValue(0, info.Index, info.PropertyName, lerpFloat);
                                            }
                                            else
                                            {
                                                endValueManagerFloat.SetValue(0, info.Index, info.PropertyName, Mathf.Lerp(endValueManagerFloat.GetValue(0, info.Index, info.PropertyName), lerpFloat, inputWeight));

                                            }

                                            // Every case ends in continue rather than break, which
                                            // moves straight on to the next info.
                                            continue;
                                        case MaterialClipValueInfo.ClipType.SetVector4:

                                            // The Vector4 branch follows the float branch step for
                                            // step, using GetVector on the current slot material
                                            // and the Vector4 start, end and lerp helpers.
                                            helper.StartValueManagerVector4.AddValue(0, info.Index, info.PropertyName, renderer.sharedMaterials[info.Index].GetVector(info.PropertyName));

                                            Vector4 end = Vector4.zero;

                                            if (info.Animate)
                                            {
                                                end = Vector4.Lerp(info.Vector4Start, info.Vector4End, CalcWeight(clipDuration, clipTime, info.AnimationCurve));
                                            }
                                            else
                                            {
                                                end = info.ValueVector4;
                                            }

                                            Vector4 start = helper.StartValueManagerVector4.GetValue(0, info.Index, info.PropertyName);
                                            Vector4 lerpVector4;

                                            // The same state table as for floats: override-before
                                            // and mix-into-next apply end in full, override-after
                                            // forces weight 1, and mix-from-previous sets start to
                                            // end.
                                            if ((timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor && info.OverrideStart) || timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithNextClip)
                                            {
                                                start = end;
                                                inputWeight = 1f;
                                            }
                                            else
                                            if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After && info.OverrideEnd)
                                            {
                                                inputWeight = 1f;
                                            }
                                            else
                                            if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip)
                                            {
                                                start = end;
                                            }
                                            else

                                            if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor
                                                  || timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After)
                                            {
                                                if (!helper.StartValueManagerVector4.HasValue(0, info.Index, info.PropertyName))
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    inputWeight = 1f;
                                                    ClipData<Vector4> values = helper.GetClipVector4Value(info.Index, k, info.PropertyName);
                                                    if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor)
                                                    {
                                                        end = values.Before;

                                                    }
                                                    else
                                                    {
                                                        end = values.After;
                                                    }
                                                    start = end;
                                                }
                                            }
                                            else

                                            if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InOtherClip)
                                            {
                                                continue;
                                            }

                                            // Blends start to end by the current input weight. In
                                            // the Before and After cases above both ends hold the
                                            // stored value, so the result is that value.
                                            lerpVector4 = Vector4.Lerp(start, end, inputWeight);

                                            if (!endValueManagerVector4.HasValue(0, info.Index, info.PropertyName))
                                            {
                                                endValueManagerVector4.SetValue(0, info.Index, info.PropertyName, lerpVector4);
                                            }
                                            else
                                            {
                                                endValueManagerVector4.SetValue(0, info.Index, info.PropertyName, Vector4.Lerp(endValueManagerVector4.GetValue(0, info.Index, info.PropertyName), lerpVector4, inputWeight));

                                            }

                                            continue;
                                        case MaterialClipValueInfo.ClipType.SetColor:

                                            // Unlike the float and vector branches, the color
                                            // start value is read from the original cached
                                            // material, not from the material currently in the
                                            // slot.
                                            helper.StartValueManagerColor.AddValue(0, info.Index, info.PropertyName, cachedMaterials[info.Index].GetColor(info.PropertyName));

                                            Color endColor = Color.black;

                                            if (info.Animate)
                                            {
                                                // Colors convert implicitly to and from Vector4, so
                                                // this lerps the four channels by the curve weight.
                                                endColor = Vector4.Lerp(info.ColorStart, info.ColorEnd, CalcWeight(clipDuration, clipTime, info.AnimationCurve));
                                            }
                                            else
                                            {
                                                endColor = info.ValueColor;
                                            }

                                            // Blends start from the original material's color. A
                                            // clip inside its range therefore fades from the
                                            // original toward its target, not from the previous
                                            // frame's color.
                                            Color startColor = cachedMaterials[info.Index].GetColor(info.PropertyName);
                                            Color lerpColor;

                                            if ((timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor && info.OverrideStart) || timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithNextClip)
                                            {
                                                startColor = endColor;
                                                inputWeight = 1f;
                                            }
                                            else
                                            if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After && info.OverrideEnd)
                                            {
                                                inputWeight = 1f;
                                            }
                                            else
                                            if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip)
                                            {
                                                startColor = endColor;
                                            }
                                            else

                                            if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor
                                                  || timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After)
                                            {
                                                if (!helper.StartValueManagerColor.HasValue(0, info.Index, info.PropertyName))
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    inputWeight = 1f;
                                                    ClipData<Color> values = helper.GetClipColorValue(info.Index, k, info.PropertyName);
                                                    if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor)
                                                    {
                                                        endColor = values.Before;

                                                    }
                                                    else
                                                    {
                                                        endColor = values.After;
                                                    }
                                                    startColor = endColor;
                                                }
                                            }
                                            else

                                            if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InOtherClip)
                                            {
                                                continue;
                                            }

                                            // For example, start black (0,0,0,1), end white and
                                            // weight 0.5 give mid grey (0.5,0.5,0.5,1).
                                            lerpColor = Color.Lerp(startColor, endColor, inputWeight);

                                            if (!endValueManagerColor.HasValue(0, info.Index, info.PropertyName))
                                            {
                                                endValueManagerColor.SetValue(0, info.Index, info.PropertyName, lerpColor);
                                            }
                                            else
                                            {
                                                // Accumulation across inputs works as for floats,
                                                // going through Vector4 with implicit Color
                                                // conversions.
                                                endValueManagerColor.SetValue(0, info.Index, info.PropertyName, Vector4.Lerp(endValueManagerColor.GetValue(0, info.Index, info.PropertyName), lerpColor, inputWeight));

                                            }

                                            continue;
                                        case MaterialClipValueInfo.ClipType.SetTexture:

                                            // A texture info with no texture set is ignored
                                            // completely, so it neither stores a start value nor
                                            // writes anything.
                                            if (info.ValueTexture == null)
                                            {
                                                continue;
                                            }

                                            // The slot's current texture is passed to the start
                                            // manager the same way as the other types. Nothing
                                            // reads it back in this branch.
                                            helper.StartValueManagerTexture.AddValue(0, info.Index, info.PropertyName, renderer.sharedMaterials[info.Index].GetTexture(info.PropertyName));

                                            ClipData<Texture> textures = helper.GetClipTextureValue(info.Index, k, info.PropertyName);

                                            // Textures are not blended. Only the Before, After and
                                            // InClip states pick a texture, and in the mixing
                                            // states textureCurrent stays null, so nothing is
                                            // written.
                                            Texture textureCurrent = null;
                                            switch (timelineRelativeToClipState)
                                            {
                                                case MixerHelper.TimelineRelativeToClipState.Befor:
                                                    textureCurrent = textures.Before;
                                                    break;

                                                case MixerHelper.TimelineRelativeToClipState.After:
                                                    textureCurrent = textures.After;
                                                    break;

                                                case MixerHelper.TimelineRelativeToClipState.InClip:
                                                    textureCurrent = textures.InClip;
                                                    break;
                                            }

                                            // A null texture for the state leaves the key unset.
                                            // The value is written without any weight.
                                            if (textureCurrent != null)
                                            {
                                                endValueManagerTexture.SetValue(0, info.Index, info.PropertyName, textureCurrent);
                                            }

                                            continue;
                                    }
                                }
                            }
                        }
                        // Only inputs that took part this frame become previous for the next
                        // iteration.
                        previousInput = input;
                    }
                }
            }

            // All inputs are walked before anything is applied, so the writes reflect the blended
            // result of every clip.
            UpdateRenderer(renderer);
        }

        /// <summary>
        /// Writes every collected value onto the renderer's shared materials, slot by slot. When
        /// CacheMaterials is true these are the copies from CacheRenderer or SetMaterial. Otherwise
        /// they are the material assets the renderer references.
        /// </summary>
        private void UpdateRenderer(Renderer renderer)
        {
            // Each array holds one dictionary per slot, keyed by property name, in row 0. A slot
            // that received no values may be null or empty.
            Dictionary<string, float>[,] values = endValueManagerFloat.GetValues();
            Dictionary<string, Vector4>[,] values2 = endValueManagerVector4.GetValues();
            Dictionary<string, Color>[,] values3 = endValueManagerColor.GetValues();
            Dictionary<string, Texture>[,] values4 = endValueManagerTexture.GetValues();


            // Loops over the renderer's current slot count, so the end managers must have been
            // sized for at least this many slots.
            for (int z = 0; z < renderer.sharedMaterials.Length; z++)
            {
                // A slot is touched only when at least one of the four value types has entries for
                // it. In this condition && binds tighter than ||, so the last pair is grouped as
                // intended.
                if ((values[0, z] != null && values[0, z].Count > 0) || (values2[0, z] != null && values2[0, z].Count > 0) || (values3[0, z] != null && values3[0, z].Count > 0) || values4[0, z] != null && values4[0, z].Count > 0)
                {
                    if (values[0, z] != null && values[0, z].Count > 0)
                    {
                        foreach (KeyValuePair<string, float> pair in values[0, z])
                        {
                            // Each sharedMaterials read returns a new array, but its elements are
                            // the renderer's Material objects, so SetFloat changes the material
                            // itself.
                            renderer.sharedMaterials[z].SetFloat(pair.Key, pair.Value);

                        }
                    }

                    if (values2[0, z] != null && values2[0, z].Count > 0)
                    {
                        foreach (KeyValuePair<string, Vector4> pair in values2[0, z])
                        {
                            renderer.sharedMaterials[z].SetVector(pair.Key, pair.Value);

                        }
                    }

                    if (values3[0, z] != null && values3[0, z].Count > 0)
                    {
                        foreach (KeyValuePair<string, Color> pair in values3[0, z])
                        {
                            renderer.sharedMaterials[z].SetColor(pair.Key, pair.Value);

                        }
                    }

                    if (values4[0, z] != null && values4[0, z].Count > 0)
                    {
                        foreach (KeyValuePair<string, Texture> pair in values4[0, z])
                        {
                            renderer.sharedMaterials[z].SetTexture(pair.Key, pair.Value);

                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The clip type and binding type attributes tie this track to RendererMaterialAsset clips and
    /// a Renderer binding, which ProcessFrame and GatherProperties rely on.
    /// </summary>
    [TrackColor(0.855f, 0.8623f, 0.87f)]
    [TrackClipType(typeof(RendererMaterialAsset))]
    [TrackBindingType(typeof(Renderer))]
    public class SingleRendererMaterialTrack : ResetableTrackAsset, IColoredTrackAsset
    {
        /// <summary>
        /// The default tint reported by GetClipColor while no material is missing.
        /// </summary>
        [SerializeField] private Color ClipColor = new Color(0.5137255f, 0.227451f, 0.5176471f);

        /// <summary>
        /// The track's caching setting, true by default, while the mixer's own default is false. It
        /// only reaches the mixer through UpdateCacheMaterials.
        /// </summary>
        [SerializeField] protected bool cacheMaterials = true;
        protected bool CacheMaterials
        {
            get => cacheMaterials;
            set
            {
                cacheMaterials = value;
                UpdateCacheMaterials();
            }
        }
        /// <summary>
        /// Copies the track's flag onto the current mixer behaviour, if one has been created. It is
        /// called from the setter and again after each mixer is built.
        /// </summary>
        protected void UpdateCacheMaterials()
        {
            if (resetablePlayableBehaviour != null)
            {
                (resetablePlayableBehaviour as SingleRendererMaterialMixerBehaviour).CacheMaterials = CacheMaterials;
            }
        }

        /// <summary>
        /// Copies each clip's timing onto its asset before the mixer is created. ProcessFrame reads
        /// Start, End and Duration from each input behaviour, so these must reflect the clips as
        /// they stand when the graph is built.
        /// </summary>
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            // Clips whose asset is not a RendererMaterialAsset are skipped, and their assets get
            // no timing.
            foreach (TimelineClip clip in GetClips())
            {
                RendererMaterialAsset meshrendererAsset = clip.asset as RendererMaterialAsset;
                if (meshrendererAsset != null)
                {
                    meshrendererAsset.Start = clip.start;
                    meshrendererAsset.End = clip.end;
                    meshrendererAsset.EaseOutDuration = clip.easeOutDuration;
                    meshrendererAsset.EaseInDuration = clip.easeInDuration;
                    meshrendererAsset.Duration = clip.duration;
                }
            }

            // One mixer input is created per clip input that the timeline passes in as inputCount.
            ScriptPlayable<SingleRendererMaterialMixerBehaviour> playable = ScriptPlayable<SingleRendererMaterialMixerBehaviour>.Create(graph, inputCount);
            // The behaviour is kept on the base class so the reset mode and cache flag can be
            // pushed to it now and on later changes.
            resetablePlayableBehaviour = playable.GetBehaviour() as SingleRendererMaterialMixerBehaviour;
            UpdateResetMode();
            // Done after the behaviour is stored, because UpdateCacheMaterials does nothing while
            // no behaviour exists.
            UpdateCacheMaterials();
            return playable;
        }

        /// <summary>
        /// All five clip types are offered to every info, and GatherProperties hands each info its
        /// own list copy.
        /// </summary>
        private MaterialClipValueInfo.ClipType[] possibleClipTypes = new MaterialClipValueInfo.ClipType[]
        {
            MaterialClipValueInfo.ClipType.SetColor,
            MaterialClipValueInfo.ClipType.SetFloat,
            MaterialClipValueInfo.ClipType.SetTexture,
            MaterialClipValueInfo.ClipType.SetVector4,
            MaterialClipValueInfo.ClipType.SetMaterial,
        };

        /// <summary>
        /// One flag for the whole track. After GatherProperties it tells whether any info with a
        /// valid index found no material.
        /// </summary>
        bool materialIsMissing = false;

        /// <summary>
        /// Editor-time check of every info against the bound renderer: it sets each info's validity
        /// flags and candidate property names, and flags a missing material for the clip color. It
        /// then sorts each clip's infos and defers to the base class.
        /// </summary>
        public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
            // With no Renderer bound, nothing is checked and materialIsMissing keeps its previous
            // value.
            Renderer renderer = director.GetGenericBinding(this) as Renderer;
            if (renderer == null)
                return;

            // Reset before the scan, so the flag reflects only this pass over all clips.
            materialIsMissing = false;
            foreach (TimelineClip clip in GetClips().ToArray())
            {
                RendererMaterialAsset meshRendererAsset = clip.asset as RendererMaterialAsset;
                if (meshRendererAsset != null && meshRendererAsset.Infos != null)
                {
                    List<RendererMaterialClipValueInfo> list = meshRendererAsset.Infos;
                    foreach (RendererMaterialClipValueInfo item in list)
                    {
                        // Flags and candidate names are cleared first, so an info that fails the
                        // index check ends up marked invalid with no names.
                        item.PossibleClipTypes = possibleClipTypes.ToList();
                        item.IsIndexValid = false;
                        item.PropertyNameIsValid = false;
                        item.UnsetPossiblePropertyNames();
                        // Only infos whose slot exists on the renderer are checked further. A
                        // negative or too-large index leaves IsIndexValid false.
                        if (item.Index >= 0 && item.Index < renderer.sharedMaterials.Length)
                        {
                            item.IsIndexValid = true;
                            // The material checked is the one a SetMaterial info in the same clip
                            // would put in the slot, if any, so property names are validated
                            // against what will actually be shown.
                            Material material = GetMaterialForIndex(item.Index, renderer, list);
                            if (material != null)
                            {
                                item.SetPossiblePropertyNames(material, item.Type);
                                if (!string.IsNullOrWhiteSpace(item.PropertyName))
                                {
                                    // An empty or whitespace-only property name leaves
                                    // PropertyNameIsValid false.
                                    item.PropertyNameIsValid = material.HasProperty(item.PropertyName);
                                }
                            }
                            else
                            {
                                // A null slot material with no SetMaterial replacement marks the
                                // whole track, which GetClipColor then shows in red.
                                materialIsMissing = true;
                                Debug.LogError("Missing material on Gameobject: " + renderer.gameObject.name);
                            }
                        }
                    }

                    // The infos are sorted in place after validation, using the ordering that
                    // RendererMaterialClipValueInfo defines.
                    list.Sort();
                }
            }

            // The base class still gathers its own properties after the infos are updated.
            base.GatherProperties(director, driver);
        }

        /// <summary>
        /// Red while the last GatherProperties found a missing material, otherwise the serialized
        /// clip color.
        /// </summary>
        public Color GetClipColor()
        {
            if (materialIsMissing)
            {
                return Color.red;
            }

            return ClipColor;
        }


        /// <summary>
        /// Returns the material a slot would show for this clip. It starts from the renderer's own
        /// material, and any SetMaterial info for the same index with a non-null material replaces
        /// it.
        /// </summary>
        private Material GetMaterialForIndex(int index, Renderer renderer, List<RendererMaterialClipValueInfo> list)
        {
            Material material = renderer.sharedMaterials[index];
            // Later infos overwrite earlier ones, so with two SetMaterial infos for slot 1, A then
            // B, the result is B.
            foreach (RendererMaterialClipValueInfo item in list)
            {
                if (item.Type == MaterialClipValueInfo.ClipType.SetMaterial && item.Index == index && item.ValueMaterial != null)
                {
                    material = item.ValueMaterial;
                }
            }

            return material;
        }
    }
}
