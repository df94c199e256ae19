/*
 * Mixes material-property clips onto the scene's skybox. On creation it swaps
 * RenderSettings.skybox for a copy, so property writes land on that copy, and the original
 * material is assigned back on destroy. Each frame, CacheMaterial first reads the start values of
 * the properties the clips name, until they are cached. The cached start values are then written
 * back, and the clips are walked in track order. Floats, vectors and colors are blended into
 * per-frame dictionaries and written after the loop, while textures are swapped directly inside
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

namespace Solid.Timeline
{
    public class SkyboxMaterialMixerBehaviour : PlayableBehaviour
    {
        /// <summary>
        /// Start values per property name, read from the skybox by CacheMaterial and written back
        /// by SetStartValues at the top of each frame.
        /// </summary>
        private Dictionary<string, float> startValuesFloat;
        private Dictionary<string, Vector4> startValuesVector4;
        private Dictionary<string, Color> startValuesColor;
        private Dictionary<string, Texture> startValuesTexture;

        /// <summary>
        /// Per-frame blend results. They are cleared at the start of each ProcessFrame and written
        /// after all clips; textures have none, as they are set directly.
        /// </summary>
        private Dictionary<string, float> valuesFloat;
        private Dictionary<string, Vector4> valuesVector4;
        private Dictionary<string, Color> valuesColor;

        /// <summary>
        /// The material that was the skybox before OnPlayableCreate swapped in a copy. It is null
        /// when there was no skybox, or after a single-mode scene load.
        /// </summary>
        private Material cachedSkybox;
        /// <summary>
        /// The last earlier clip with Infos in this frame's walk; the texture case reads its
        /// OverrideEnd.
        /// </summary>
        private ProjectMaterialBehaviour previousInput;

        /// <summary>
        /// False until CacheMaterial has read the current skybox; OnSceneLoaded can set it false
        /// again.
        /// </summary>
        private bool startValuesCached;

        private double lastTime;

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

            if (RenderSettings.skybox != null)
            {
                cachedSkybox = RenderSettings.skybox;
                // Later writes go to this copy, so the original material's properties stay
                // untouched. With no skybox nothing is copied and cachedSkybox stays null.
                RenderSettings.skybox = new Material(RenderSettings.skybox);
            }

            // Removed again in OnPlayableDestroy.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // After a scene load the held material no longer belongs to the new scene, so dropping
            // it stops OnPlayableDestroy from assigning it back. An additive load keeps the active
            // scene and its skybox. The new skybox's start values are read on the next frame.
            if (cachedSkybox != null && mode == LoadSceneMode.Single)
            {
                // Skybox already destroyed
                cachedSkybox = null;
                startValuesCached = false;
            }
        }

        public override void OnPlayableDestroy(Playable playable)
        {
            base.OnPlayableDestroy(playable);

            if (cachedSkybox != null)
            {
                // Puts the original material back, so RenderSettings no longer refers to the copy.
                RenderSettings.skybox = cachedSkybox;
            }

            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        /// <summary>
        /// Maps time into the clip to a 0..1 fraction and passes it through the curve; 1 s of a 4 s
        /// clip reads the curve at 0.25. A zero or negative duration reads it at 1. Time is not
        /// clamped here, so a negative time before the clip reaches the curve unchanged.
        /// </summary>
        private float CalcWeight(double duration, double time, AnimationCurve curve)
        {
            float w = 1.0f;
            if (duration > 0)
            {
                w *= (float)(time / duration);
            }

            return curve.Evaluate(w);
        }

        /// <summary>
        /// Runs once, on the first frame with a skybox, and again after a scene load replaced it,
        /// adding the properties not yet held. The start value of each property is
        /// taken from the first clip naming it; later duplicates are skipped. Properties the skybox
        /// lacks are never cached, and the lookups in ProcessFrame depend on that.
        /// </summary>
        private void CacheMaterial(int inputCount, Playable playable)
        {
            if (RenderSettings.skybox != null && startValuesCached == false)
            {
                Material cachedMat = RenderSettings.skybox;
                // Set before the scan, so later frames skip it until the flag is cleared.
                startValuesCached = true;

                // Each type has its own dictionary, so one name can hold, say, both a float and a
                // color start value.
                for (int i = 0; i < inputCount; i++)
                {
                    ScriptPlayable<ProjectMaterialBehaviour> inputPlayable = (ScriptPlayable<ProjectMaterialBehaviour>)playable.GetInput(i);
                    // A clip without Infos adds no start values, as ProcessFrame skips it.
                    if (inputPlayable.GetBehaviour().Infos == null)
                    {
                        continue;
                    }
                    foreach (var info in inputPlayable.GetBehaviour().Infos)
                    {
                        if (cachedMat.HasProperty(info.PropertyName))
                        {
                            switch (info.Type)
                            {
                                case MaterialClipValueInfo.ClipType.SetMaterial:
                                    if (info.ValueMaterial != null)
                                    {
                                    }
                                    break;
                                case MaterialClipValueInfo.ClipType.SetFloat:
                                    if (!string.IsNullOrEmpty(info.PropertyName) && !startValuesFloat.ContainsKey(info.PropertyName))
                                    {
                                        // Read before this frame's writes, since CacheMaterial
                                        // runs ahead of SetStartValues and the clip loop.
                                        startValuesFloat.Add(info.PropertyName, cachedMat.GetFloat(info.PropertyName));
                                    }
                                    break;
                                case MaterialClipValueInfo.ClipType.SetVector4:
                                    if (!string.IsNullOrEmpty(info.PropertyName) && !startValuesVector4.ContainsKey(info.PropertyName))
                                    {
                                        startValuesVector4.Add(info.PropertyName, cachedMat.GetVector(info.PropertyName));
                                    }
                                    break;
                                case MaterialClipValueInfo.ClipType.SetColor:
                                    if (!string.IsNullOrEmpty(info.PropertyName) && !startValuesColor.ContainsKey(info.PropertyName))
                                    {
                                        startValuesColor.Add(info.PropertyName, cachedMat.GetColor(info.PropertyName));
                                    }
                                    break;
                                case MaterialClipValueInfo.ClipType.SetTexture:
                                    if (!string.IsNullOrEmpty(info.PropertyName) && !startValuesTexture.ContainsKey(info.PropertyName))
                                    {
                                        // If GetTexture returns null, that null is stored and
                                        // later written back as the start texture.
                                        startValuesTexture.Add(info.PropertyName, cachedMat.GetTexture(info.PropertyName));
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets every cached property, so a property that no clip writes this frame shows its
        /// start value. It must run before the clip loop, since textures are set inside the loop
        /// and the other types after it.
        /// </summary>
        private void SetStartValues()
        {
            foreach (var v in startValuesFloat)
            {
                RenderSettings.skybox.SetFloat(v.Key, v.Value);
            }
            foreach (var v in startValuesVector4)
            {
                RenderSettings.skybox.SetVector(v.Key, v.Value);
            }
            foreach (var v in startValuesColor)
            {
                RenderSettings.skybox.SetColor(v.Key, v.Value);
            }
            foreach (var v in startValuesTexture)
            {
                RenderSettings.skybox.SetTexture(v.Key, v.Value);
            }
        }

        // Called every frame
        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            // Without a skybox nothing is cached or written; caching waits for the first frame
            // that has one.
            if (RenderSettings.skybox == null)
            {
                return;
            }

            int inputCount = playable.GetInputCount();
            // Must come before SetStartValues and the lookups below, which read the start
            // dictionaries.
            CacheMaterial(inputCount, playable);

            // Every clip is judged against the root playable's time, not its own local time.
            double currentTimelineTime = playable.GetGraph().GetRootPlayable(0).GetTime();
            lastTime = currentTimelineTime;

            valuesFloat.Clear();
            valuesVector4.Clear();
            valuesColor.Clear();
            // Rebuilt on each frame's walk, so previousInput only ever refers to a clip already
            // seen this frame.
            previousInput = null;

            SetStartValues();

            for (int i = 0; i < inputCount; i++)
            {
                ScriptPlayable<ProjectMaterialBehaviour> inputPlayable = (ScriptPlayable<ProjectMaterialBehaviour>)playable.GetInput(i);
                ProjectMaterialBehaviour input = inputPlayable.GetBehaviour();

                float inputWeight = playable.GetInputWeight(i);

                // Clips without Infos are skipped and never become previousInput.
                if (input.Infos != null)
                {
                    ProjectMaterialBehaviour futureInput = null;
                    // The last clip has no successor, so futureInput stays null for it.
                    if (i < inputCount - 1)
                    {
                        futureInput = ((ScriptPlayable<ProjectMaterialBehaviour>)playable.GetInput(i + 1)).GetBehaviour();
                    }

                    // Says where the current time lies relative to this clip and its neighbours;
                    // each value type below branches on it.
                    MixerHelper.TimelineRelativeToClipState clipState = MixerHelper.GetTimelineRelativeToClipState(currentTimelineTime, input, previousInput, futureInput);

                    double clipDuration = input.Duration;
                    // Capped at the clip length but not at zero, so before the clip this is
                    // negative.
                    double clipPlayTime = currentTimelineTime - input.Start;
                    if (clipPlayTime > input.End - input.Start)
                    {
                        clipPlayTime = input.End - input.Start;
                    }

                    foreach (MaterialClipValueInfo item in input.Infos)
                    {
                        // Re-read for each entry, because an override on an earlier entry may
                        // have set it to 1.
                        inputWeight = playable.GetInputWeight(i);
                        if (RenderSettings.skybox.HasProperty(item.PropertyName))
                        {
                            switch (item.Type)
                            {
                                case MaterialClipValueInfo.ClipType.SetMaterial:
                                    if (item.ValueMaterial != null)
                                    {
                                    }
                                    break;
                                case MaterialClipValueInfo.ClipType.SetFloat:
                                    if (string.IsNullOrEmpty(item.PropertyName) == false)
                                    {
                                        float newValue = 0;
                                        if (item.Animate)
                                        {
                                            // An animated value follows the curve between start
                                            // and end over the clip's time; otherwise the fixed
                                            // value is used.
                                            newValue = Mathf.Lerp(item.FloatStart, item.FloatEnd, CalcWeight(clipDuration, clipPlayTime, item.AnimationCurve));
                                        }
                                        else
                                        {
                                            newValue = item.ValueFloat;
                                        }

                                        // Blending starts from the cached start value unless a
                                        // case below replaces it.
                                        float currValue = startValuesFloat[item.PropertyName];
                                        // Before the clip with OverrideStart, or while mixing into
                                        // the next clip, currValue becomes newValue and the weight
                                        // 1, so resultValue is exactly newValue.
                                        if ((clipState == MixerHelper.TimelineRelativeToClipState.Befor && item.OverrideStart)
                                            || clipState == MixerHelper.TimelineRelativeToClipState.MixesWithNextClip)
                                        {
                                            currValue = newValue;
                                            inputWeight = 1.0f;
                                        }
                                        else if (clipState == MixerHelper.TimelineRelativeToClipState.After && item.OverrideEnd)
                                        {
                                            // After the clip with OverrideEnd, weight 1 makes
                                            // resultValue the clip's value, so it holds past the
                                            // clip's end.
                                            inputWeight = 1.0f;
                                        }
                                        else if (clipState == MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip)
                                        {
                                            // Here resultValue equals newValue; the blend with the
                                            // earlier clip's result happens in the accumulation
                                            // below, by inputWeight.
                                            currValue = newValue;
                                        }
                                        else if (clipState == MixerHelper.TimelineRelativeToClipState.InOtherClip
                                            || clipState == MixerHelper.TimelineRelativeToClipState.Befor
                                            || clipState == MixerHelper.TimelineRelativeToClipState.After)
                                        {
                                            // this value has no impact on the final result, so ignore it
                                            continue;
                                        }

                                        // In any other state this moves from the start value
                                        // toward newValue by the graph weight: start 0, new 10 and
                                        // weight 0.3 give 3.
                                        float resultValue = Mathf.Lerp(currValue, newValue, inputWeight);

                                        // The first clip to write a name stores its result
                                        // directly. Later clips blend over it by their own weight:
                                        // stored 2, new result 6 and weight 0.25 give 3.
                                        if (valuesFloat.ContainsKey(item.PropertyName) == false)
                                        {
                                            valuesFloat.Add(item.PropertyName, resultValue);
                                        }
                                        else
                                        {
                                            valuesFloat[item.PropertyName] = Mathf.Lerp(valuesFloat[item.PropertyName], resultValue, inputWeight);
                                        }
                                    }
                                    break;
                                case MaterialClipValueInfo.ClipType.SetVector4:
                                    // Follows the float case step by step, with Vector4 values.
                                    if (string.IsNullOrEmpty(item.PropertyName) == false)
                                    {
                                        Vector4 newValue = Vector4.zero;
                                        if (item.Animate)
                                        {
                                            newValue = Vector4.Lerp(item.Vector4Start, item.Vector4End, CalcWeight(clipDuration, clipPlayTime, item.AnimationCurve));
                                        }
                                        else
                                        {
                                            newValue = item.ValueVector4;
                                        }

                                        Vector4 currValue = startValuesVector4[item.PropertyName];
                                        if ((clipState == MixerHelper.TimelineRelativeToClipState.Befor && item.OverrideStart)
                                            || clipState == MixerHelper.TimelineRelativeToClipState.MixesWithNextClip)
                                        {
                                            currValue = newValue;
                                            inputWeight = 1.0f;
                                        }
                                        else if (clipState == MixerHelper.TimelineRelativeToClipState.After && item.OverrideEnd)
                                        {
                                            inputWeight = 1.0f;
                                        }
                                        else if (clipState == MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip)
                                        {
                                            currValue = newValue;
                                        }
                                        else if (clipState == MixerHelper.TimelineRelativeToClipState.InOtherClip
                                            || clipState == MixerHelper.TimelineRelativeToClipState.Befor
                                            || clipState == MixerHelper.TimelineRelativeToClipState.After)
                                        {
                                            // this value has no impact on the final result, so ignore it
                                            continue;
                                        }

                                        Vector4 resultValue = Vector4.Lerp(currValue, newValue, inputWeight);

                                        if (valuesVector4.ContainsKey(item.PropertyName) == false)
                                        {
                                            valuesVector4.Add(item.PropertyName, resultValue);
                                        }
                                        else
                                        {
                                            valuesVector4[item.PropertyName] = Vector4.Lerp(valuesVector4[item.PropertyName], resultValue, inputWeight);
                                        }
                                    }
                                    break;
                                case MaterialClipValueInfo.ClipType.SetColor:
                                    if (string.IsNullOrEmpty(item.PropertyName) == false)
                                    {
                                        Color newValue = Color.black;
                                        if (item.Animate)
                                        {
                                            // Vector4.Lerp takes the colors through Unity's
                                            // implicit Color and Vector4 conversions, and its
                                            // result converts back to Color.
                                            newValue = Vector4.Lerp(item.ColorStart, item.ColorEnd, CalcWeight(clipDuration, clipPlayTime, item.AnimationCurve));
                                        }
                                        else
                                        {
                                            newValue = item.ValueColor;
                                        }

                                        // Same state handling as the float case, with colors.
                                        Color currValue = startValuesColor[item.PropertyName];
                                        if ((clipState == MixerHelper.TimelineRelativeToClipState.Befor && item.OverrideStart)
                                            || clipState == MixerHelper.TimelineRelativeToClipState.MixesWithNextClip)
                                        {
                                            currValue = newValue;
                                            inputWeight = 1.0f;
                                        }
                                        else if (clipState == MixerHelper.TimelineRelativeToClipState.After && item.OverrideEnd)
                                        {
                                            inputWeight = 1.0f;
                                        }
                                        else if (clipState == MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip)
                                        {
                                            currValue = newValue;
                                        }
                                        else if (clipState == MixerHelper.TimelineRelativeToClipState.InOtherClip
                                            || clipState == MixerHelper.TimelineRelativeToClipState.Befor
                                            || clipState == MixerHelper.TimelineRelativeToClipState.After)
                                        {
                                            // this value has no impact on the final result, so ignore it
                                            continue;
                                        }

                                        Color resultValue = Color.Lerp(currValue, newValue, inputWeight);

                                        if (valuesColor.ContainsKey(item.PropertyName) == false)
                                        {
                                            valuesColor.Add(item.PropertyName, resultValue);
                                        }
                                        else
                                        {
                                            valuesColor[item.PropertyName] = Color.Lerp(valuesColor[item.PropertyName], resultValue, inputWeight);
                                        }
                                    }
                                    break;
                                case MaterialClipValueInfo.ClipType.SetTexture:
                                    // Textures are never blended. The clip's texture is set
                                    // outright while its weight is above zero, and an entry
                                    // without a texture does nothing.
                                    if (string.IsNullOrEmpty(item.PropertyName) == false && item.ValueTexture != null)
                                    {
                                        bool setStartValues = false;
                                        switch (clipState)
                                        {
                                            // Before the clip, OverrideStart shows the texture
                                            // early. If the previous clip sets the same property
                                            // with OverrideEnd, setStartValues stays false, so at
                                            // zero weight that clip's texture stays in place;
                                            // otherwise the start texture is restored.
                                            // previousInput only ever holds a clip with Infos, so
                                            // that Find never runs on null.
                                            case MixerHelper.TimelineRelativeToClipState.Befor:
                                                if (item.OverrideStart)
                                                {
                                                    inputWeight = 1.0f;
                                                }
                                                else if (previousInput?.Infos.Find(x => x.Type == item.Type && x.PropertyName == item.PropertyName)?.OverrideEnd == true)
                                                {
                                                    // nothing to do
                                                }
                                                else
                                                {
                                                    setStartValues = true;
                                                }
                                                break;
                                            // The mix and in-other-clip states leave
                                            // setStartValues false, so at zero weight nothing is
                                            // written for this entry.
                                            case MixerHelper.TimelineRelativeToClipState.MixesWithNextClip:
                                                break;
                                            case MixerHelper.TimelineRelativeToClipState.After:
                                                // After the clip, OverrideEnd keeps the texture set;
                                                // otherwise the start texture comes back once the
                                                // weight is zero.
                                                if (item.OverrideEnd)
                                                {
                                                    inputWeight = 1.0f;
                                                }
                                                else
                                                {
                                                    setStartValues = true;
                                                }
                                                break;
                                            case MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip:
                                                break;
                                            case MixerHelper.TimelineRelativeToClipState.InOtherClip:
                                                break;
                                        }

                                        // Clips run in track order, so when several clips set one
                                        // texture in a frame, the last with a positive weight
                                        // remains.
                                        if (inputWeight > 0)
                                        {
                                            RenderSettings.skybox.SetTexture(item.PropertyName, item.ValueTexture);
                                        }
                                        else if (setStartValues && startValuesTexture.ContainsKey(item.PropertyName))
                                        {
                                            // Restores only when a start texture was cached under
                                            // this name.
                                            RenderSettings.skybox.SetTexture(item.PropertyName, startValuesTexture[item.PropertyName]);
                                        }
                                    }
                                    break;
                            }
                        }
                    }

                    // Set after all entries, so the next clip's texture check sees this clip as
                    // its predecessor.
                    previousInput = input;
                }
            }

            // Mixed values are written last, over the start values SetStartValues wrote at the top
            // of the frame.
            foreach (var v in valuesFloat)
            {
                RenderSettings.skybox.SetFloat(v.Key, v.Value);
            }
            foreach (var v in valuesVector4)
            {
                RenderSettings.skybox.SetVector(v.Key, v.Value);
            }
            foreach (var v in valuesColor)
            {
                RenderSettings.skybox.SetColor(v.Key, v.Value);
            }
        }
    }
}
