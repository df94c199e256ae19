/*
 * Mixes a timeline track of material clips onto the renderers listed in the MaterialTrackInfo it
 * receives as player data. On the first frame that has this data, it records each renderer's
 * original materials and can swap in copies. It also sorts every clip's entries by renderer and
 * material slot and sizes the per-frame result stores. Each frame it places the playhead against
 * every clip and its neighbours, swaps slot materials, blends float, vector, colour and texture
 * targets into the stores, and writes them to the renderers' materials. ResetValues puts the
 * recorded originals back and clears the cache, so the next frame builds it again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
namespace Solid.Timeline
{
    public class MultiRendererMaterialMixerBehaviour : ResetablePlayableBehaviour
    {
        //Cache materials

        protected bool cacheMaterials;
        /// <summary>
        /// When true, caching gives every renderer its own copies of its materials, so property
        /// writes change only those copies, and ResetValues can restore the originals. When false,
        /// writes go to the materials the renderers already had.
        /// </summary>
        public bool CacheMaterials { get { return cacheMaterials; } set { cacheMaterials = value; } }
        /// <summary>
        /// Per-frame results keyed by renderer, slot and property name. They are cleared at the
        /// start of each frame, filled input by input and read by UpdateRenderer.
        /// </summary>
        private RendererValueManager<float> endValueManagerFloat;
        private RendererValueManager<Vector4> endValueManagerVector4;
        private RendererValueManager<Color> endValueManagerColor;
        private RendererValueManager<Texture> endValueManagerTexture;
        /// <summary>
        /// Graph time seen by the latest ProcessFrame.
        /// </summary>
        private double lastTime;
        /// <summary>
        /// The clips before and after the current input, passed to GetTimelineRelativeToClipState
        /// to classify the playhead.
        /// </summary>
        private RendererMaterialBehaviour previousInput;
        private RendererMaterialBehaviour nextInput;
        public bool ClearPropertyBlockEveryFrame;
        /// <summary>
        /// The helper is set up here, when the playable is created and before any frame is
        /// processed.
        /// </summary>
        public override void OnPlayableCreate(Playable playable)
        {
            base.OnPlayableCreate(playable);
            helper.Initialize();
        }

        /// <summary>
        /// Restores the original materials recorded by CacheRendererMaterials, but only when
        /// resetOnPlayableDestroy and CacheMaterials are both on. Renderer i gets
        /// cachedMaterials[i], so the renderer list must keep its length and order from the time of
        /// caching. Clearing cachedTrackInfo makes the next ProcessFrame cache again.
        /// </summary>
        protected override void ResetValues()
        {
            if(cachedTrackInfo != null && resetOnPlayableDestroy && CacheMaterials)
            {
                for (int i = 0; i < cachedTrackInfo.Renderers.Count; i++)
                {
                    cachedTrackInfo.Renderers[i].SetSharedMaterials(cachedMaterials[i]);
                }
                cachedTrackInfo = null;
            }
        }
        /// <summary>
        /// The binding that caching ran for; null means the cache still has to be built.
        /// </summary>
        MaterialTrackInfo cachedTrackInfo;
        /// <summary>
        /// The original shared materials of each renderer, indexed [renderer][slot] and captured
        /// before any copies. They are used to restore the renderers and as the fallback material
        /// in SetMaterial.
        /// </summary>
        List<List<Material>> cachedMaterials;

        /// <summary>
        /// The body runs only while cachedTrackInfo is null. It is built once and is not rebuilt
        /// for a different MaterialTrackInfo until ResetValues clears it. The lists are captured
        /// before copies are assigned, so they hold the materials the renderers started with.
        /// </summary>
        private void CacheRendererMaterials(MaterialTrackInfo materialTrackInfo, Playable playable)
        {
            if (cachedTrackInfo == null)
            {
                cachedTrackInfo = materialTrackInfo;
                cachedMaterials = new List<List<Material>>();
                for (int i = 0; i < materialTrackInfo.Renderers.Count; i++)
                {
                    cachedMaterials.Add(materialTrackInfo.Renderers[i].sharedMaterials.ToList());
                    // Each copy is a new Material built from the original, so later property
                    // writes change only this renderer's copy.
                    if (CacheMaterials)
                    {
                        Material[] mats = new Material[cachedMaterials[i].Count];
                        for (int j = 0; j < cachedMaterials[i].Count; j++)
                        {
                            mats[j] = new Material(cachedMaterials[i][j]);
                        }

                        materialTrackInfo.Renderers[i].SetSharedMaterials(mats.ToList());
                    }
                }
                //for each property get initial start and end
                helper.ResetValues(materialTrackInfo);

                // The stores are sized as renderers by the widest slot count, so renderers with 2
                // and 3 materials give a 2 by 3 grid. UpdateRenderer reads slots by each
                // renderer's current count, so slot counts must not grow after caching.
                int maxLength = 0;
                for (int i = 0; i < materialTrackInfo.Renderers.Count; i++)
                {
                    if (materialTrackInfo.Renderers[i].sharedMaterials.Length > maxLength)
                    {
                        maxLength = materialTrackInfo.Renderers[i].sharedMaterials.Length;
                    }

                }
                endValueManagerFloat = new RendererValueManager<float>(materialTrackInfo.Renderers.Count, maxLength);
                endValueManagerVector4 = new RendererValueManager<Vector4>(materialTrackInfo.Renderers.Count, maxLength);
                endValueManagerColor = new RendererValueManager<Color>(materialTrackInfo.Renderers.Count, maxLength);
                endValueManagerTexture = new RendererValueManager<Texture>(materialTrackInfo.Renderers.Count, maxLength);

                // InfoMaterials is rebuilt as [input][renderer][slot] lists of entries, in the
                // same input order that ProcessFrame uses to index it.
                int inputCount = playable.GetInputCount();

                //set infoMaterials
                helper.InfoMaterials.Clear();
                for (int i = 0; i < inputCount; i++)
                {
                    helper.InfoMaterials.Add(new List<List<List<RendererMaterialClipValueInfo>>>());
                    for (int j = 0; j < materialTrackInfo.Renderers.Count; j++)
                    {
                        helper.InfoMaterials[i].Add(new List<List<RendererMaterialClipValueInfo>>());
                        // One slot list per material of renderer j; info.Index is the slot index,
                        // and an entry whose slot renderer j lacks is kept off its lists.
                        foreach (Material material in cachedMaterials[j])
                        {
                            helper.InfoMaterials[i][j].Add(new List<RendererMaterialClipValueInfo>());
                        }

                        // Every input is cast to a RendererMaterialBehaviour playable, so the
                        // track must feed only clips of that kind.
                        ScriptPlayable<RendererMaterialBehaviour> input = (ScriptPlayable<RendererMaterialBehaviour>)playable.GetInput(i);
                        foreach (RendererMaterialClipValueInfo info in input.GetBehaviour().Infos.Where(info => info.Index < cachedMaterials[j].Count))
                        {
                            helper.InfoMaterials[i][j][info.Index].Add(info);
                        }
                    }
                }
                // Runs once all inputs are sorted, and receives the original materials rather than
                // the copies.
                helper.MergeInfosWithMultiMaterialProperties(cachedMaterials);
            }
        }

        /// <summary>
        /// Sets each material slot of one renderer to the material the helper stores for this clip
        /// and state: Before for Befor, InClip for InClip, After for After. When that entry is
        /// null, or the state is one of the mixing states, the slot falls back to its original
        /// material. Slots are compared by name, so a slot whose material already has the wanted
        /// name is left alone.
        /// </summary>
        public void SetMaterial(int rendererIndex, int clipIndex,
            List<RendererMaterialClipValueInfo> Infos, MixerHelper.TimelineRelativeToClipState timelineRelativeToClipState, float inputWeight, Renderer renderer, RendererMaterialBehaviour input, RendererMaterialBehaviour previousInput)
        {
            // sharedMaterials returns a copy of the array, so changes are collected here and
            // assigned back once. dirty skips that assignment when no slot changed.
            Material[] sharedMaterials = renderer.sharedMaterials;
            bool dirty = false;
            for (int j = 0; j < renderer.sharedMaterials.Length; j++)
            {
                ClipData<Material> materialValue = helper.GetClipMaterialValue(rendererIndex, j, clipIndex);
                if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor && materialValue.Before != null)
                {
                    if (sharedMaterials[j].name != materialValue.Before.name)
                    {
                        sharedMaterials[j] = materialValue.Before;
                        dirty = true;
                    }
                }
                else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InClip && materialValue.InClip != null)
                {
                    if (sharedMaterials[j].name != materialValue.InClip.name)
                    {
                        sharedMaterials[j] = materialValue.InClip;
                        dirty = true;
                    }
                }
                else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After && materialValue.After != null)
                {
                    if (sharedMaterials[j].name != materialValue.After.name)
                    {
                        sharedMaterials[j] = materialValue.After;
                        dirty = true;
                    }
                }
                else if (sharedMaterials[j].name != cachedMaterials[rendererIndex][j].name)
                {
                    sharedMaterials[j] = new Material(cachedMaterials[rendererIndex][j]);
                    dirty = true;
                }
            }
            if (dirty)
            {
                renderer.sharedMaterials = sharedMaterials;
            }

        }

        /// <summary>
        /// Samples curve at the clip's normalized time; time 1 of duration 4 samples at 0.25. A
        /// zero or negative duration samples at 1, the curve's end.
        /// </summary>
        float CalcWeight(double duration, double time, AnimationCurve curve)
        {
            float p = 1;

            if (duration > 0)
            {
                p *= (float)(time / duration);
            }
            return curve.Evaluate(p);
        }

        /// <summary>
        /// Does nothing unless the player data is a MaterialTrackInfo. Inputs are handled in order,
        /// and each applied input writes the stores to the renderers at once. A later input
        /// therefore blends over what earlier inputs left in the stores this frame.
        /// </summary>
        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            MaterialTrackInfo materialTrackInfo = playerData as MaterialTrackInfo;
            if (materialTrackInfo == null) return;

            CacheRendererMaterials(materialTrackInfo, playable);


            int inputCount = playable.GetInputCount();
            // Uses the root playable's time, a position on the whole timeline, because the clips'
            // Start and End are compared against it.
            double graphTime = playable.GetGraph().GetRootPlayable(0).GetTime();
            lastTime = graphTime;
            // Clearing here means values build up only across the inputs of this frame.
            endValueManagerFloat.Clear();
            endValueManagerVector4.Clear();
            endValueManagerColor.Clear();
            endValueManagerTexture.Clear();

            // The first input has no previous clip; later ones get the last input that was
            // applied.
            previousInput = null;
            for (int i = 0; i < inputCount; i++)
            {
                ScriptPlayable<RendererMaterialBehaviour> inputPlayable = (ScriptPlayable<RendererMaterialBehaviour>)playable.GetInput(i);
                RendererMaterialBehaviour input = inputPlayable.GetBehaviour();
                float inputWeight = playable.GetInputWeight(i);
                if (input.Infos != null)
                {
                    double duration = input.Duration;
                    // Local time in the clip, capped at the clip's length. Before Start it is
                    // negative.
                    double time = (graphTime - input.Start);
                    if (time > (input.End - input.Start))
                    {
                        time = input.End - input.Start;
                    }
                    // Index i matches the input order used when InfoMaterials was built.
                    List<List<List<RendererMaterialClipValueInfo>>> infoMaterials = helper.InfoMaterials[i];
                    if (i < inputCount - 1)
                    {
                        ScriptPlayable<RendererMaterialBehaviour> nextInputPlayable = (ScriptPlayable<RendererMaterialBehaviour>)playable.GetInput(i + 1);
                        nextInput = nextInputPlayable.GetBehaviour();
                    }
                    else
                    {
                        nextInput = null;
                    }
                    MixerHelper.TimelineRelativeToClipState timelineRelativeToClipState = MixerHelper.GetTimelineRelativeToClipState(graphTime, input,
                        previousInput, nextInput);
                    // A time covered by a neighbouring clip is left to that clip, so this input
                    // changes nothing this frame.
                    if (timelineRelativeToClipState != MixerHelper.TimelineRelativeToClipState.InOtherClip)
                    {
                        for (int j = 0; j < infoMaterials.Count; j++)
                        {
                            // Renderers are indexed by j in the same order as cachedMaterials and
                            // the stores.
                            Renderer renderer = materialTrackInfo.Renderers[j];

                            SetMaterial(j, i, input.Infos, timelineRelativeToClipState, inputWeight, renderer, input, previousInput);
                            foreach (List<RendererMaterialClipValueInfo> multiMaterialProperty in infoMaterials[j])
                            {
                                foreach (RendererMaterialClipValueInfo rendererMaterialClipValueInfo in multiMaterialProperty)
                                {
                                    // Skips entries whose slot, property name or material property
                                    // is missing, so the getters below read only properties the
                                    // material has.
                                    if (rendererMaterialClipValueInfo.Index >= 0 &&
                                        rendererMaterialClipValueInfo.Index < renderer.sharedMaterials.Length &&
                                        !string.IsNullOrEmpty(rendererMaterialClipValueInfo.PropertyName) &&
                                        renderer.sharedMaterials[rendererMaterialClipValueInfo.Index].HasProperty(rendererMaterialClipValueInfo.PropertyName))
                                    {
                                        switch (rendererMaterialClipValueInfo.Type)
                                        {
                                            // Material swaps are done by SetMaterial, so there is
                                            // nothing to blend here.
                                            case MaterialClipValueInfo.ClipType.SetMaterial:
                                                break;

                                            case MaterialClipValueInfo.ClipType.SetFloat:

                                                // The material's current value is passed to the
                                                // start-value store before the start value is read
                                                // back from it.
                                                helper.StartValueManagerFloat.AddValue(j, rendererMaterialClipValueInfo.Index, rendererMaterialClipValueInfo.PropertyName, renderer.sharedMaterials[rendererMaterialClipValueInfo.Index].GetFloat(rendererMaterialClipValueInfo.PropertyName));
                                                float targetValueFloat = 0.0f;
                                                // Animated entries follow the curve between
                                                // FloatStart and FloatEnd at the clip's local time;
                                                // other entries use a fixed value.
                                                if (rendererMaterialClipValueInfo.Animate)
                                                {
                                                    targetValueFloat = Mathf.Lerp(rendererMaterialClipValueInfo.FloatStart, rendererMaterialClipValueInfo.FloatEnd, CalcWeight(duration, time, rendererMaterialClipValueInfo.AnimationCurve));
                                                }
                                                else
                                                {
                                                    targetValueFloat = rendererMaterialClipValueInfo.ValueFloat;
                                                }

                                                float startValueFloat = helper.StartValueManagerFloat.GetValue(j, rendererMaterialClipValueInfo.Index, rendererMaterialClipValueInfo.PropertyName);

                                                // Befor with OverrideStart, or an overlap with the
                                                // next clip, sets start to target and weight to 1,
                                                // so the result is exactly the target. inputWeight
                                                // belongs to this input's whole loop, so once it is
                                                // forced to 1 it stays 1 for the remaining entries
                                                // and renderers of this input.
                                                if ((timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor && rendererMaterialClipValueInfo.OverrideStart)
                                                    || timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithNextClip)
                                                {
                                                    startValueFloat = targetValueFloat;
                                                    inputWeight = 1;
                                                }
                                                else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After && rendererMaterialClipValueInfo.OverrideEnd)
                                                {
                                                    // After with OverrideEnd: a weight of 1 makes the
                                                    // lerp return the target.
                                                    inputWeight = 1;
                                                }
                                                else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip)
                                                {
                                                    // Overlapping the previous clip: start equals
                                                    // target, so the lerp gives the target whatever the
                                                    // weight. The weight still applies when the value is
                                                    // folded into the end store.
                                                    startValueFloat = targetValueFloat;
                                                }
                                                else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor || timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After)
                                                {
                                                    // Outside the clip without an override, entries that
                                                    // have no start value are skipped. Otherwise the
                                                    // clip's stored Before or After value is used as is,
                                                    // with weight 1.
                                                    if (!helper.StartValueManagerFloat.HasValue(j, rendererMaterialClipValueInfo.Index, rendererMaterialClipValueInfo.PropertyName))
                                                    {
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        inputWeight = 1;
                                                        ClipData<float> clipFloatValue = helper.GetClipFloatValue(j, rendererMaterialClipValueInfo.Index, i, rendererMaterialClipValueInfo.PropertyName);
                                                        if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor)
                                                        {
                                                            targetValueFloat = clipFloatValue.Before;
                                                        }
                                                        else
                                                        {
                                                            targetValueFloat = clipFloatValue.After;
                                                        }
                                                        startValueFloat = targetValueFloat;
                                                    }
                                                }
                                                else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InOtherClip)
                                                {
                                                    continue;
                                                }
                                                // In the InClip case, start 0, target 10 and weight
                                                // 0.3 give 3.
                                                float mixedValueFloat = Mathf.Lerp(startValueFloat, targetValueFloat, inputWeight);
                                                // The first input to write a property sets it. A
                                                // later input lerps the stored value toward its own
                                                // by its weight: stored 2, new 10 and weight 0.5
                                                // give 6.
                                                if (!endValueManagerFloat.HasValue(j, rendererMaterialClipValueInfo.Index, rendererMaterialClipValueInfo.PropertyName))
                                                {
                                                    endValueManagerFloat.SetValue(j, rendererMaterialClipValueInfo.Index, rendererMaterialClipValueInfo.PropertyName, mixedValueFloat);
                                                }
                                                else
                                                {
                                                    endValueManagerFloat.SetValue(j, rendererMaterialClipValueInfo.Index, rendererMaterialClipValueInfo.PropertyName,
                                                         Mathf.Lerp(endValueManagerFloat.GetValue(j, rendererMaterialClipValueInfo.Index, rendererMaterialClipValueInfo.PropertyName), mixedValueFloat, inputWeight));

                                                }

                                                break;
                                            // Same rules as the float case, applied to
                                            // four-component vectors read with GetVector.
                                            case MaterialClipValueInfo.ClipType.SetVector4:
                                                helper.StartValueManagerVector4.AddValue(j, rendererMaterialClipValueInfo.Index, rendererMaterialClipValueInfo.PropertyName, renderer.sharedMaterials[rendererMaterialClipValueInfo.Index].GetVector(rendererMaterialClipValueInfo.PropertyName));
                                                Vector4 targetValueVector4 = Vector4.zero;
                                                if (rendererMaterialClipValueInfo.Animate)
                                                {

                                                    targetValueVector4 = Vector4.Lerp(rendererMaterialClipValueInfo.Vector4Start, rendererMaterialClipValueInfo.Vector4End, CalcWeight(duration, time, rendererMaterialClipValueInfo.AnimationCurve));

                                                }
                                                else
                                                {
                                                    targetValueVector4 = rendererMaterialClipValueInfo.ValueVector4;
                                                }
                                                Vector4 startValueVector4 = helper.StartValueManagerVector4.GetValue(j, rendererMaterialClipValueInfo.Index, rendererMaterialClipValueInfo.PropertyName);
                                                if ((timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor && rendererMaterialClipValueInfo.OverrideStart)
                                                    || timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithNextClip)
                                                {
                                                    startValueVector4 = targetValueVector4;
                                                    inputWeight = 1;
                                                }
                                                else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After && rendererMaterialClipValueInfo.OverrideEnd)
                                                {
                                                    inputWeight = 1;
                                                }
                                                else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip)
                                                {
                                                    startValueVector4 = targetValueVector4;
                                                }
                                                else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor || timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After)
                                                {
                                                    if (!helper.StartValueManagerVector4.HasValue(j, rendererMaterialClipValueInfo.Index, rendererMaterialClipValueInfo.PropertyName))
                                                    {
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        inputWeight = 1;
                                                        ClipData<Vector4> clipVector4Value = helper.GetClipVector4Value(j, rendererMaterialClipValueInfo.Index, i, rendererMaterialClipValueInfo.PropertyName);
                                                        if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor)
                                                        {
                                                            targetValueVector4 = clipVector4Value.Before;
                                                        }
                                                        else
                                                        {
                                                            targetValueVector4 = clipVector4Value.After;
                                                        }
                                                        startValueVector4 = targetValueVector4;
                                                    }
                                                }
                                                else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InOtherClip)
                                                {
                                                    continue;
                                                }
                                                Vector4 mixedValueVector4 = Vector4.Lerp(startValueVector4, targetValueVector4, inputWeight);
                                                if (!endValueManagerVector4.HasValue(j, rendererMaterialClipValueInfo.Index, rendererMaterialClipValueInfo.PropertyName))
                                                {
                                                    endValueManagerVector4.SetValue(j, rendererMaterialClipValueInfo.Index, rendererMaterialClipValueInfo.PropertyName, mixedValueVector4);
                                                }
                                                else
                                                {
                                                    endValueManagerVector4.SetValue(j, rendererMaterialClipValueInfo.Index, rendererMaterialClipValueInfo.PropertyName,
                                                         Vector4.Lerp(endValueManagerVector4.GetValue(j, rendererMaterialClipValueInfo.Index, rendererMaterialClipValueInfo.PropertyName), mixedValueVector4, inputWeight));

                                                }
                                                break;
                                            // Same rules as the float case. Colours are lerped
                                            // through Vector4 and converted back to Color.
                                            case MaterialClipValueInfo.ClipType.SetColor:

                                                helper.StartValueManagerColor.AddValue(j, rendererMaterialClipValueInfo.Index, rendererMaterialClipValueInfo.PropertyName, renderer.sharedMaterials[rendererMaterialClipValueInfo.Index].GetColor(rendererMaterialClipValueInfo.PropertyName));
                                                Color targetValueColor = Color.black;
                                                if (rendererMaterialClipValueInfo.Animate)
                                                {
                                                    targetValueColor = Vector4.Lerp(rendererMaterialClipValueInfo.ColorStart, rendererMaterialClipValueInfo.ColorEnd, CalcWeight(duration, time, rendererMaterialClipValueInfo.AnimationCurve));
                                                }
                                                else
                                                {
                                                    targetValueColor = rendererMaterialClipValueInfo.ValueColor;
                                                }
                                                Color startValueColor = helper.StartValueManagerColor.GetValue(j, rendererMaterialClipValueInfo.Index, rendererMaterialClipValueInfo.PropertyName);

                                                if ((timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor && rendererMaterialClipValueInfo.OverrideStart)
                                                    || timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithNextClip)
                                                {
                                                    startValueColor = targetValueColor;
                                                    inputWeight = 1;
                                                }
                                                else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After && rendererMaterialClipValueInfo.OverrideEnd)
                                                {
                                                    inputWeight = 1;
                                                }
                                                else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip)
                                                {
                                                    startValueColor = targetValueColor;
                                                }
                                                else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor || timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After)
                                                {
                                                    if (!helper.StartValueManagerColor.HasValue(j, rendererMaterialClipValueInfo.Index, rendererMaterialClipValueInfo.PropertyName))
                                                    {
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        inputWeight = 1;
                                                        ClipData<Color> clipColorValue = helper.GetClipColorValue(j, rendererMaterialClipValueInfo.Index, i, rendererMaterialClipValueInfo.PropertyName);
                                                        if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor)
                                                        {
                                                            targetValueColor = clipColorValue.Before;
                                                        }
                                                        else
                                                        {
                                                            targetValueColor = clipColorValue.After;
                                                        }
                                                        startValueColor = targetValueColor;
                                                    }
                                                }
                                                else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InOtherClip)
                                                {
                                                    continue;
                                                }

                                                Color mixedValueColor = Color.Lerp(startValueColor, targetValueColor, inputWeight);
                                                if (!endValueManagerColor.HasValue(j, rendererMaterialClipValueInfo.Index, rendererMaterialClipValueInfo.PropertyName))
                                                {
                                                    endValueManagerColor.SetValue(j, rendererMaterialClipValueInfo.Index, rendererMaterialClipValueInfo.PropertyName, mixedValueColor);
                                                }
                                                else
                                                {
                                                    endValueManagerColor.SetValue(j, rendererMaterialClipValueInfo.Index, rendererMaterialClipValueInfo.PropertyName,
                                                        (Color)Vector4.Lerp(endValueManagerColor.GetValue(j, rendererMaterialClipValueInfo.Index, rendererMaterialClipValueInfo.PropertyName), mixedValueColor, inputWeight));

                                                }
                                                break;
                                            // Textures are not blended. An entry with a texture
                                            // picks the clip's Before, InClip or After texture by
                                            // state, and the mixing states pick none.
                                            case MaterialClipValueInfo.ClipType.SetTexture:
                                                if (rendererMaterialClipValueInfo.ValueTexture != null)
                                                {
                                                    helper.StartValueManagerTexture.AddValue(j, rendererMaterialClipValueInfo.Index, rendererMaterialClipValueInfo.PropertyName, renderer.sharedMaterials[rendererMaterialClipValueInfo.Index].GetTexture(rendererMaterialClipValueInfo.PropertyName));
                                                    ClipData<Texture> clipTextureValue = helper.GetClipTextureValue(j, rendererMaterialClipValueInfo.Index, i, rendererMaterialClipValueInfo.PropertyName);
                                                    Texture targetValueTexture = null;
                                                    switch (timelineRelativeToClipState)
                                                    {
                                                        case MixerHelper.TimelineRelativeToClipState.Befor:

                                                            targetValueTexture = clipTextureValue.Before;
                                                            break;
                                                        case MixerHelper.TimelineRelativeToClipState.After:
                                                            targetValueTexture = clipTextureValue.After;
                                                            break;
                                                        case MixerHelper.TimelineRelativeToClipState.InClip:
                                                            targetValueTexture = clipTextureValue.InClip;
                                                            break;
                                                    }

                                                    // A null target leaves the store as it was, so a
                                                    // texture set by an earlier input this frame is
                                                    // kept; a non-null one replaces it.
                                                    if (targetValueTexture != null)
                                                    {
                                                        endValueManagerTexture.SetValue(j, rendererMaterialClipValueInfo.Index, rendererMaterialClipValueInfo.PropertyName, targetValueTexture);
                                                    }

                                                }
                                                break;
                                            default:
                                                break;
                                        }

                                    }
                                }
                            }
                            // Set inside the renderer loop, so an input that reaches no renderer
                            // never becomes the previous clip of the next input.
                            previousInput = input;
                        }
                        // The stores are written after each applied input, not once at the end of
                        // the frame.
                        UpdateRenderer(materialTrackInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Copies every stored value onto the renderer's current material in that slot, property by
        /// property, and leaves slots with no values alone. The setters change the Material objects
        /// themselves. With CacheMaterials off, those can be the materials the renderers started
        /// with.
        /// </summary>
        private void UpdateRenderer(MaterialTrackInfo materialTrackInfo)
        {
            Dictionary<string, float>[,] valuesFloat = endValueManagerFloat.GetValues();
            Dictionary<string, Vector4>[,] valuesVector4 = endValueManagerVector4.GetValues();
            Dictionary<string, Color>[,] valuesColor = endValueManagerColor.GetValues();
            Dictionary<string, Texture>[,] valuesTexture = endValueManagerTexture.GetValues();
            for (int j = 0; j < materialTrackInfo.Renderers.Count; j++)
            {
                Renderer renderer = materialTrackInfo.Renderers[j];
                // Loops over the renderer's current slot count, which must stay within the width
                // the stores were sized with.
                for (int e = 0; e < renderer.sharedMaterials.Length; e++)
                {
                    if ((valuesFloat[j, e] != null && valuesFloat[j, e].Count > 0)
                                || (valuesVector4[j, e] != null && valuesVector4[j, e].Count > 0)
                                || (valuesColor[j, e] != null && valuesColor[j, e].Count > 0)
                                || (valuesTexture[j, e] != null && valuesTexture[j, e].Count > 0))
                    {

                        if (valuesFloat[j, e] != null && valuesFloat[j, e].Count > 0)
                        {
                            foreach (KeyValuePair<string, float> val in valuesFloat[j, e])
                            {
                                renderer.sharedMaterials[e].SetFloat(val.Key, val.Value);
                            }
                        }
                        if (valuesVector4[j, e] != null && valuesVector4[j, e].Count > 0)
                        {
                            foreach (KeyValuePair<string, Vector4> val in valuesVector4[j, e])
                            {
                                renderer.sharedMaterials[e].SetVector(val.Key, val.Value);
                            }
                        }
                        if (valuesColor[j, e] != null && valuesColor[j, e].Count > 0)
                        {
                            foreach (KeyValuePair<string, Color> val in valuesColor[j, e])
                            {
                                renderer.sharedMaterials[e].SetColor(val.Key, val.Value);
                            }
                        }
                        if (valuesTexture[j, e] != null && valuesTexture[j, e].Count > 0)
                        {
                            foreach (KeyValuePair<string, Texture> val in valuesTexture[j, e])
                            {
                                renderer.sharedMaterials[e].SetTexture(val.Key, val.Value);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Holds InfoMaterials, the start-value stores and the per-clip Before, InClip and After
        /// values used above. It is created together with the behaviour, so OnPlayableCreate can
        /// initialize it.
        /// </summary>
        public MulitRendererMaterialMixerPropertyHelper helper = new MulitRendererMaterialMixerPropertyHelper();

    }

}
