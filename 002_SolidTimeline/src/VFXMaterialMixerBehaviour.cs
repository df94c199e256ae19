/*
 * Blends exposed properties of a VisualEffect across a track's clips each frame and writes the
 * result to the bound effect. ProcessFrame walks the inputs in order and asks MixerHelper to
 * classify the time against each clip and its neighbours. It folds each entry's value into
 * per-type dictionaries, which are cleared every frame and written out at the end; textures are
 * switched at once instead. The first value seen for each property stays in the start dictionaries
 * for the life of the behaviour. That value is both the blend origin and what ResetValues writes
 * back, using the effect bound by an earlier ProcessFrame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.VFX;

namespace Solid.Timeline {
  public class VFXMaterialMixerBehaviour : ResetablePlayableBehaviour {
    /// <summary>
    /// Baseline per property name, captured the first time any clip touches that property and never
    /// cleared afterwards. Colours land here after being read as Vector4.
    /// </summary>
    Dictionary<string, float> startValuesFloat;
    Dictionary<string, Vector4> startValuesVector4;
    Dictionary<string, Vector3> startValuesVector3;
    Dictionary<string, Vector2> startValuesVector2;
    Dictionary<string, Color> startValuesColor;
    Dictionary<string, Texture> startValuesTexture;

    /// <summary>
    /// Results of the current frame, keyed by property name and emptied at the top of ProcessFrame,
    /// so a property is only written on frames where some clip contributed to it. Textures have no
    /// entry because they are set straight away.
    /// </summary>
    Dictionary<string, float> valuesFloat;
    Dictionary<string, Vector4> valuesVector4;
    Dictionary<string, Vector3> valuesVector3;
    Dictionary<string, Vector2> valuesVector2;
    Dictionary<string, Color> valuesColor;
    /// <summary>
    /// Binding from the latest ProcessFrame. While it is null, ResetValues writes nothing.
    /// </summary>
    VisualEffect visualEffect;

    /// <summary>
    /// Last input handled this frame whose entry list is non-null, so its Infos can be read without
    /// a null check. It is cleared at the start of each frame.
    /// </summary>
    VFXMaterialBehaviour previousInput;
    /// <summary>
    /// Input directly after the current one, or null for the last input, whatever its entry list
    /// holds.
    /// </summary>
    VFXMaterialBehaviour nextInput;
    double lastTime;

    public override void OnPlayableCreate(Playable playable) {
      // Every dictionary is created here; ProcessFrame and ResetValues both assume this has run.
      base.OnPlayableCreate(playable);
      startValuesColor = new Dictionary<string, Color>();
      startValuesFloat = new Dictionary<string, float>();
      startValuesVector4 = new Dictionary<string, Vector4>();
      startValuesVector3 = new Dictionary<string, Vector3>();
      startValuesVector2 = new Dictionary<string, Vector2>();
      startValuesTexture = new Dictionary<string, Texture>();

      valuesFloat = new Dictionary<string, float>();
      valuesVector4 = new Dictionary<string, Vector4>();
      valuesVector3 = new Dictionary<string, Vector3>();
      valuesVector2 = new Dictionary<string, Vector2>();
      valuesColor = new Dictionary<string, Color>();
    }

    /// <summary>
    /// Writes the captured values back. Colours are stored and written as Vector4, in the same way
    /// ProcessFrame reads them. A null captured texture is written too, emptying the slot again.
    /// </summary>
    protected override void ResetValues() {
      // Only properties some clip has touched are in the start dictionaries, so every other
      // property keeps its current value.
      if (visualEffect != null) {
        foreach (KeyValuePair<string, float> kvp in startValuesFloat) {
          visualEffect.SetFloat(kvp.Key, kvp.Value);
        }
        foreach (KeyValuePair<string, Vector4> kvp in startValuesVector4) {
          visualEffect.SetVector4(kvp.Key, kvp.Value);
        }
        foreach (KeyValuePair<string, Vector3> kvp in startValuesVector3) {
          visualEffect.SetVector3(kvp.Key, kvp.Value);
        }
        foreach (KeyValuePair<string, Vector2> kvp in startValuesVector2) {
          visualEffect.SetVector2(kvp.Key, kvp.Value);
        }
        foreach (KeyValuePair<string, Color> kvp in startValuesColor) {
          visualEffect.SetVector4(kvp.Key, kvp.Value);
        }
        foreach (KeyValuePair<string, Texture> kvp in startValuesTexture) {
          visualEffect.SetTexture(kvp.Key, kvp.Value);
        }
      }
    }

    /// <summary>
    /// Turns clip-local time into the curve's input: with duration 4 and time 1 the curve is read
    /// at 0.25, and at the clamped clip end it is read at 1. A duration of zero or less skips the
    /// division and reads the curve at 1. A negative time, as before the clip starts, gives a
    /// negative input.
    /// </summary>
    private float CalcWeight(double duration, double time, AnimationCurve curve) {
      float weight = 1;
      if (duration > 0) {
        weight *= (float)(time / duration);
      }
      return curve.Evaluate(weight);
    }

    public override void ProcessFrame(Playable playable, FrameData frameData, object playerData) {
      visualEffect = playerData as VisualEffect;
      if (visualEffect == null) {
        return;
      }

      int inputCount = playable.GetInputCount();
      // Time of the graph's first root playable, on the same scale as clip Start and End, rather
      // than the mixer's own local time.
      double blendTime = playable.GetGraph().GetRootPlayable(0).GetTime();
      lastTime = blendTime;

      valuesFloat.Clear();
      valuesVector4.Clear();
      valuesVector3.Clear();
      valuesVector2.Clear();
      valuesColor.Clear();

      previousInput = null;

      for (int i = 0; i < inputCount; i++) {
        // The cast requires every input to have been created with a VFXMaterialBehaviour.
        ScriptPlayable<VFXMaterialBehaviour> inputPlayable = (ScriptPlayable<VFXMaterialBehaviour>)playable.GetInput(i);
        VFXMaterialBehaviour input = inputPlayable.GetBehaviour();
        float inputWeight = playable.GetInputWeight(i);

        if (input.Infos != null) {
          double duration = input.Duration;
          // Clamped above to the clip length, so after the clip the animated value rests at its
          // end: Start 2, End 6 and time 7 give 5, clamped to 4. Before the clip the value stays
          // negative.
          double blendTimeInClip = blendTime - input.Start;
          if (blendTimeInClip > (input.End - input.Start)) {
            blendTimeInClip = input.End - input.Start;
          }

          nextInput = null;
          if (i < (inputCount - 1)) {
            ScriptPlayable<VFXMaterialBehaviour> nextInputPlayable = (ScriptPlayable<VFXMaterialBehaviour>)playable.GetInput(i + 1);
            nextInput = nextInputPlayable.GetBehaviour();
          }

          // One state per input, shared by every entry of that input.
          MixerHelper.TimelineRelativeToClipState state = MixerHelper.GetTimelineRelativeToClipState(blendTime, input, previousInput, nextInput);

          foreach (MaterialClipValueInfo info in input.Infos) {
            // Re-read for each info, because an override on an earlier info may have set it to 1.
            inputWeight = playable.GetInputWeight(i);
            switch (info.Type) {
              case MaterialClipValueInfo.ClipType.SetMaterial: {
                  if (info.ValueMaterial == null) {
                    break;
                  }
                  break;
                }
              case MaterialClipValueInfo.ClipType.SetFloat: {
                  // Entries with an empty name, or a name the effect does not expose with this
                  // type, are skipped entirely.
                  if (!string.IsNullOrEmpty(info.PropertyName) && visualEffect.HasFloat(info.PropertyName)) {
                    // Only the first capture counts; later frames reuse it even after the mixer
                    // has changed the property.
                    if (!startValuesFloat.ContainsKey(info.PropertyName)) {
                      startValuesFloat.Add(info.PropertyName, visualEffect.GetFloat(info.PropertyName));
                    }

                    float end = 0;
                    if (info.Animate) {
                      // The curve output, not raw time, sets how far the value moves from
                      // FloatStart to FloatEnd.
                      end = Mathf.Lerp(info.FloatStart, info.FloatEnd, CalcWeight(duration, blendTimeInClip, info.AnimationCurve));
                    } else {
                      end = info.ValueFloat;
                    }
                    float start = startValuesFloat[info.PropertyName];

                    // This change to inputWeight holds for this property only.
                    if (state == MixerHelper.TimelineRelativeToClipState.Befor && info.OverrideStart) {
                      // Before the clip with OverrideStart, start equals end and full weight
                      // yields the clip's own value, whatever the track weight.
                      start = end;
                      inputWeight = 1;
                    } else if (state == MixerHelper.TimelineRelativeToClipState.After && info.OverrideEnd) {
                      // After the clip with OverrideEnd, the clamped time makes end the final
                      // value, and full weight holds it.
                      inputWeight = 1;
                    } else if (state == MixerHelper.TimelineRelativeToClipState.InOtherClip) {
                      // This break leaves the switch, so the entry adds nothing while the time
                      // lies in another clip.
                      break;
                    }

                    // Blend from the baseline towards the clip value: baseline 0, end 10 and
                    // weight 0.5 give 5.
                    float value = Mathf.Lerp(start, end, inputWeight);
                    if (!valuesFloat.ContainsKey(info.PropertyName)) {
                      valuesFloat.Add(info.PropertyName, value);
                    } else {
                      // A later input on the same property folds in by its own weight. With 5
                      // stored and this clip giving Lerp(0, 20, 0.5) = 10, the result is Lerp(5,
                      // 10, 0.5) = 7.5, so input order shapes the result.
                      valuesFloat[info.PropertyName] = Mathf.Lerp(valuesFloat[info.PropertyName], value, inputWeight);
                    }
                  }
                  break;
                }
              // The Vector4, Vector3 and Vector2 cases repeat the float steps with their own types
              // and dictionaries.
              case MaterialClipValueInfo.ClipType.SetVector4: {
                  if (!string.IsNullOrEmpty(info.PropertyName) && visualEffect.HasVector4(info.PropertyName)) {
                    if (!startValuesVector4.ContainsKey(info.PropertyName)) {
                      startValuesVector4.Add(info.PropertyName, visualEffect.GetVector4(info.PropertyName));
                    }

                    Vector4 end = Vector4.zero;
                    if (info.Animate) {
                      end = Vector4.Lerp(info.Vector4Start, info.Vector4End, CalcWeight(duration, blendTimeInClip, info.AnimationCurve));
                    } else {
                      end = info.ValueVector4;
                    }
                    Vector4 start = startValuesVector4[info.PropertyName];

                    if (state == MixerHelper.TimelineRelativeToClipState.Befor && info.OverrideStart) {
                      start = end;
                      inputWeight = 1;
                    } else if (state == MixerHelper.TimelineRelativeToClipState.After && info.OverrideEnd) {
                      inputWeight = 1;
                    } else if (state == MixerHelper.TimelineRelativeToClipState.InOtherClip) {
                      break;
                    }

                    Vector4 value = Vector4.Lerp(start, end, inputWeight);
                    if (!valuesVector4.ContainsKey(info.PropertyName)) {
                      valuesVector4.Add(info.PropertyName, value);
                    } else {
                      valuesVector4[info.PropertyName] = Vector4.Lerp(valuesVector4[info.PropertyName], value, inputWeight);
                    }
                  }
                  break;
                }
              case MaterialClipValueInfo.ClipType.SetVector3: {
                  if (!string.IsNullOrEmpty(info.PropertyName) && visualEffect.HasVector3(info.PropertyName)) {
                    if (!startValuesVector3.ContainsKey(info.PropertyName)) {
                      startValuesVector3.Add(info.PropertyName, visualEffect.GetVector3(info.PropertyName));
                    }

                    Vector3 end = Vector3.zero;
                    if (info.Animate) {
                      end = Vector3.Lerp(info.Vector3Start, info.Vector3End, CalcWeight(duration, blendTimeInClip, info.AnimationCurve));
                    } else {
                      end = info.ValueVector3;
                    }
                    Vector3 start = startValuesVector3[info.PropertyName];

                    if (state == MixerHelper.TimelineRelativeToClipState.Befor && info.OverrideStart) {
                      start = end;
                      inputWeight = 1;
                    } else if (state == MixerHelper.TimelineRelativeToClipState.After && info.OverrideEnd) {
                      inputWeight = 1;
                    } else if (state == MixerHelper.TimelineRelativeToClipState.InOtherClip) {
                      break;
                    }

                    Vector3 value = Vector3.Lerp(start, end, inputWeight);
                    if (!valuesVector3.ContainsKey(info.PropertyName)) {
                      valuesVector3.Add(info.PropertyName, value);
                    } else {
                      valuesVector3[info.PropertyName] = Vector3.Lerp(valuesVector3[info.PropertyName], value, inputWeight);
                    }
                  }
                  break;
                }
              case MaterialClipValueInfo.ClipType.SetVector2: {
                  if (!string.IsNullOrEmpty(info.PropertyName) && visualEffect.HasVector2(info.PropertyName)) {
                    if (!startValuesVector2.ContainsKey(info.PropertyName)) {
                      startValuesVector2.Add(info.PropertyName, visualEffect.GetVector2(info.PropertyName));
                    }

                    Vector2 end = Vector2.zero;
                    if (info.Animate) {
                      end = Vector2.Lerp(info.Vector2Start, info.Vector2End, CalcWeight(duration, blendTimeInClip, info.AnimationCurve));
                    } else {
                      end = info.ValueVector2;
                    }
                    Vector2 start = startValuesVector2[info.PropertyName];

                    if (state == MixerHelper.TimelineRelativeToClipState.Befor && info.OverrideStart) {
                      start = end;
                      inputWeight = 1;
                    } else if (state == MixerHelper.TimelineRelativeToClipState.After && info.OverrideEnd) {
                      inputWeight = 1;
                    } else if (state == MixerHelper.TimelineRelativeToClipState.InOtherClip) {
                      break;
                    }

                    Vector2 value = Vector2.Lerp(start, end, inputWeight);
                    if (!valuesVector2.ContainsKey(info.PropertyName)) {
                      valuesVector2.Add(info.PropertyName, value);
                    } else {
                      valuesVector2[info.PropertyName] = Vector2.Lerp(valuesVector2[info.PropertyName], value, inputWeight);
                    }
                  }
                  break;
                }
              case MaterialClipValueInfo.ClipType.SetColor: {
                  // Colours are checked and read through the Vector4 accessors and converted to
                  // Color for the blend. They go back out as Vector4 at the end.
                  if (!string.IsNullOrEmpty(info.PropertyName) && visualEffect.HasVector4(info.PropertyName)) {
                    if (!startValuesColor.ContainsKey(info.PropertyName)) {
                      startValuesColor.Add(info.PropertyName, visualEffect.GetVector4(info.PropertyName));
                    }

                    Color end = Color.black;
                    if (info.Animate) {
                      end = Color.Lerp(info.ColorStart, info.ColorEnd, CalcWeight(duration, blendTimeInClip, info.AnimationCurve));
                    } else {
                      end = info.ValueColor;
                    }
                    Color start = startValuesColor[info.PropertyName];

                    if (state == MixerHelper.TimelineRelativeToClipState.Befor && info.OverrideStart) {
                      start = end;
                      inputWeight = 1;
                    } else if (state == MixerHelper.TimelineRelativeToClipState.After && info.OverrideEnd) {
                      inputWeight = 1;
                    } else if (state == MixerHelper.TimelineRelativeToClipState.InOtherClip) {
                      break;
                    }

                    Color value = Color.Lerp(start, end, inputWeight);
                    if (!valuesColor.ContainsKey(info.PropertyName)) {
                      valuesColor.Add(info.PropertyName, value);
                    } else {
                      valuesColor[info.PropertyName] = Color.Lerp(valuesColor[info.PropertyName], value, inputWeight);
                    }
                  }
                  break;
                }
              // Textures are not blended: the entry's texture is set at once whenever its weight
              // is above zero, so among overlapping clips the last input with weight wins. An
              // entry with no texture does nothing.
              case MaterialClipValueInfo.ClipType.SetTexture: {
                  if (!string.IsNullOrEmpty(info.PropertyName) && visualEffect.HasTexture(info.PropertyName)) {
                    if (!startValuesTexture.ContainsKey(info.PropertyName)) {
                      startValuesTexture.Add(info.PropertyName, visualEffect.GetTexture(info.PropertyName));
                    }

                    if (info.ValueTexture != null) {
                      bool setDefaultAgain = false;

                      // Inside the clip, or in the InOtherClip state, no case matches and the
                      // track weight alone decides.
                      switch (state) {
                        case MixerHelper.TimelineRelativeToClipState.Befor: {
                            // With OverrideStart, the texture is shown before the clip begins.
                            if (info.OverrideStart) {
                              inputWeight = 1;
                            } else {
                              // The previous clip's info for the same texture property decides
                              // whether its end override keeps the texture in place.
                              var previousInfo = previousInput?.Infos.Find(x => x.Type == info.Type && x.PropertyName == info.PropertyName);
                              // With no previous clip, no matching entry, or a match without
                              // OverrideEnd, the baseline texture comes back.
                              if (previousInfo == null || !previousInfo.OverrideEnd) {
                                setDefaultAgain = true;
                              }
                            }
                            break;
                          }
                        case MixerHelper.TimelineRelativeToClipState.After: {
                            // After the clip, OverrideEnd keeps the texture; otherwise the
                            // baseline is restored.
                            if (info.OverrideEnd) {
                              inputWeight = 1;
                            } else {
                              setDefaultAgain = true;
                            }
                            break;
                          }
                      }

                      // Restoring only happens at zero weight, and a captured null texture is
                      // written back unchanged.
                      if (inputWeight > 0) {
                        visualEffect.SetTexture(info.PropertyName, info.ValueTexture);
                      } else if (setDefaultAgain && startValuesTexture.ContainsKey(info.PropertyName)) {
                        visualEffect.SetTexture(info.PropertyName, startValuesTexture[info.PropertyName]);
                      }
                    }
                  }
                  break;
                }
            }
          }

          previousInput = input;
        }
      }

      // Written once after all inputs, so each property receives only its final folded value;
      // colours go out through SetVector4.
      foreach (KeyValuePair<string, float> kvp in valuesFloat) {
        visualEffect.SetFloat(kvp.Key, kvp.Value);
      }
      foreach (KeyValuePair<string, Vector4> kvp in valuesVector4) {
        visualEffect.SetVector4(kvp.Key, kvp.Value);
      }
      foreach (KeyValuePair<string, Vector3> kvp in valuesVector3) {
        visualEffect.SetVector3(kvp.Key, kvp.Value);
      }
      foreach (KeyValuePair<string, Vector2> kvp in valuesVector2) {
        visualEffect.SetVector2(kvp.Key, kvp.Value);
      }
      foreach (KeyValuePair<string, Color> kvp in valuesColor) {
        visualEffect.SetVector4(kvp.Key, kvp.Value);
      }
    }
  }
}
