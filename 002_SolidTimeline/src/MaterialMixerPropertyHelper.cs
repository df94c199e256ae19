/*
 * Keeps, for one renderer, a table of timeline clip entries per clip and per material slot, and
 * works out for a given clip, slot and shader property the value to use before, during and after
 * that clip. Initialize creates empty stores, ResetValues sizes the start-value managers and the
 * per-slot caches to the renderer's shared material count, and
 * MergeInfosWithMultiMaterialProperties adds to each clip's entry lists values taken from
 * neighbouring clips or read from the start materials. The GetClip*Value methods compute results
 * lazily through the matching Cache* method and keep them by slot, clip and property name, so the
 * entry table should be final before the first lookup. Each Cache* method looks at the clip's own
 * entries first, then later clips, then earlier clips, and for most types falls back to a start
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Solid.Timeline;

/// <summary>
/// Shared state must be built in order: Initialize, then ResetValues, then an optional merge, then
/// lookups. Only Initialize replaces the caches with empty ones; nothing else here removes a cached
/// result once stored.
/// </summary>
public class MaterialMixerPropertyHelper
{
    /// <summary>
    /// Start values per material slot for float properties. ResetValues constructs it with a first
    /// argument of 1 and the slot count, and every read in this class passes 0 as the first index.
    /// </summary>
    private RendererValueManager<float> startValueManagerFloat;
    private RendererValueManager<Vector4> startValueManagerVector4;
    private RendererValueManager<Color> startValueManagerColor;
    private RendererValueManager<Texture> startValueManagerTexture;
    /// <summary>
    /// ResetValues stores each shared material here under the empty property name, at first index 0
    /// and the slot's position.
    /// </summary>
    private RendererValueManager<Material> startValueManagerMaterial;

    // outer list => clip index, inner list => material index
    private List<List<List<RendererMaterialClipValueInfo>>> infoMaterials;

    /// <summary>
    /// Resolved results, indexed first by material slot (one dictionary per slot, appended by
    /// ResetValues), then by clip index, then by property name. Entries are created on first
    /// request by the GetClip*Value methods.
    /// </summary>
    private List<Dictionary<int, Dictionary<string, ClipData<Color>>>> clipColorValues;
    private List<Dictionary<int, Dictionary<string, ClipData<float>>>> clipFloatValues;
    private List<Dictionary<int, Dictionary<string, ClipData<Vector4>>>> clipVector4Values;
    private List<Dictionary<int, Dictionary<string, ClipData<Texture>>>> clipTextureValues;

    /// <summary>
    /// Has no property-name level, because a SetMaterial entry replaces the whole slot rather than
    /// one named property.
    /// </summary>
    private List<Dictionary<int, ClipData<Material>>> clipMaterialValues;

    /// <summary>
    /// The setters replace a whole structure at once. Swapping InfoMaterials does not clear the
    /// ClipData values already cached here, so those keep the results computed from the old table.
    /// </summary>
    public List<Dictionary<int, Dictionary<string, ClipData<Color>>>> ClipColorValues { get => clipColorValues; set => clipColorValues = value; }
    public List<Dictionary<int, ClipData<Material>>> ClipMaterialValues { get => clipMaterialValues; set => clipMaterialValues = value; }
    public RendererValueManager<float> StartValueManagerFloat { get => startValueManagerFloat; set => startValueManagerFloat = value; }
    public RendererValueManager<Vector4> StartValueManagerVector4 { get => startValueManagerVector4; set => startValueManagerVector4 = value; }
    public RendererValueManager<Color> StartValueManagerColor { get => startValueManagerColor; set => startValueManagerColor = value; }
    public RendererValueManager<Texture> StartValueManagerTexture { get => startValueManagerTexture; set => startValueManagerTexture = value; }
    public RendererValueManager<Material> StartValueManagerMaterial { get => startValueManagerMaterial; set => startValueManagerMaterial = value; }
    /// <summary>
    /// MergeInfosWithMultiMaterialProperties reassigns the backing field, so after a merge this
    /// getter returns the merged table, not the one that was set.
    /// </summary>
    public List<List<List<RendererMaterialClipValueInfo>>> InfoMaterials { get => infoMaterials; set => infoMaterials = value; }
    public List<Dictionary<int, Dictionary<string, ClipData<float>>>> ClipFloatValues { get => clipFloatValues; set => clipFloatValues = value; }
    public List<Dictionary<int, Dictionary<string, ClipData<Vector4>>>> ClipVector4Values { get => clipVector4Values; set => clipVector4Values = value; }
    public List<Dictionary<int, Dictionary<string, ClipData<Texture>>>> ClipTextureValues { get => clipTextureValues; set => clipTextureValues = value; }


    /// <summary>
    /// Creates empty stores and leaves InfoMaterials empty for outside code to fill. It must run
    /// before ResetValues, which appends to these lists and would otherwise hit null. Calling it
    /// again discards every cached result.
    /// </summary>
    public void Initialize()
    {
        InfoMaterials = new List<List<List<RendererMaterialClipValueInfo>>>();
        ClipColorValues = new List<Dictionary<int, Dictionary<string, ClipData<Color>>>>();
        ClipMaterialValues = new List<Dictionary<int, ClipData<Material>>>();
        ClipFloatValues = new List<Dictionary<int, Dictionary<string, ClipData<float>>>>();
        ClipVector4Values = new List<Dictionary<int, Dictionary<string, ClipData<Vector4>>>>();
        ClipTextureValues = new List<Dictionary<int, Dictionary<string, ClipData<Texture>>>>();
    }

    /// <summary>
    /// Builds the five start-value managers for the renderer's current slot count. Of these, only
    /// the material manager receives values here; the other four start empty for outside code to
    /// fill. The cache lists are appended to, not replaced, so slot m's dictionary sits at list
    /// position m only when the lists were empty beforehand.
    /// </summary>
    public void ResetValues(Renderer renderer)
    {
        StartValueManagerFloat = new RendererValueManager<float>(1, renderer.sharedMaterials.Length);
        StartValueManagerVector4 = new RendererValueManager<Vector4>(1, renderer.sharedMaterials.Length);
        StartValueManagerColor = new RendererValueManager<Color>(1, renderer.sharedMaterials.Length);
        StartValueManagerTexture = new RendererValueManager<Texture>(1, renderer.sharedMaterials.Length);
        StartValueManagerMaterial = new RendererValueManager<Material>(1, renderer.sharedMaterials.Length);

        for (int m = 0; m < renderer.sharedMaterials.Length; m++)
        {
            // The empty string serves as the key because a slot holds one material, not a named
            // property.
            StartValueManagerMaterial.AddValue(0, m, "", renderer.sharedMaterials[m]);

            // One empty dictionary per slot for each value type. GetClip*Value indexes these lists
            // by material index, so a slot beyond the count added here throws on lookup.
            ClipColorValues.Add(new Dictionary<int, Dictionary<string, ClipData<Color>>>());
            ClipMaterialValues.Add(new Dictionary<int, ClipData<Material>>());
            ClipFloatValues.Add(new Dictionary<int, Dictionary<string, ClipData<float>>>());
            ClipVector4Values.Add(new Dictionary<int, Dictionary<string, ClipData<Vector4>>>());
            ClipTextureValues.Add(new Dictionary<int, Dictionary<string, ClipData<Texture>>>());
        }
    }

    /// <summary>
    /// Rebuilds the entry table so that each clip's list for a slot also holds values for
    /// properties that other clips touch. This lets a consumer that reads one clip's list see what
    /// the property should be there. startValues[m] is read for slot m, so it needs an entry for
    /// every slot in use. Each clip must also have at least as many slot lists as the clip being
    /// filled, because infoMaterials[y][m] is indexed without a check.
    /// </summary>
    public void MergeInfosWithMultiMaterialProperties(List<Material> startValues)
    {
        // Copies the three-level structure into fresh lists that hold the same entry objects. The
        // additions below then go into the new lists, while the loops that search neighbouring
        // clips still read the unchanged originals.
        var infosCopy = new List<List<List<RendererMaterialClipValueInfo>>>();
        for (int i = 0; i < infoMaterials.Count; i++)
        {
            infosCopy.Add(new List<List<RendererMaterialClipValueInfo>>());

            for (int m = 0; m < infoMaterials[i].Count; m++)
            {
                infosCopy[i].Add(new List<RendererMaterialClipValueInfo>());

                for (int p = 0; p < infoMaterials[i][m].Count; p++)
                {
                    infosCopy[i][m].Add(infoMaterials[i][m][p]);
                }
            }
        }

        // Second pass: borrow values across clip boundaries, taking end values from earlier clips
        // that override their end and start values from later clips that override their start.
        for (int i = 0; i < infosCopy.Count; i++)
        {
            for (int m = 0; m < infosCopy[i].Count; m++)
            {
                // Earlier clips are searched nearest first. For a property set with OverrideEnd by
                // both clip 0 and clip 2, clip 3 therefore receives clip 2's end value, and the
                // name check then skips clip 0's entry.
                if (i > 0)
                {
                    for (int y = i - 1; y >= 0; y--)
                    {
                        // Reads infoMaterials, not infosCopy, so an entry injected into one clip
                        // during this pass is not carried on into further clips.
                        foreach (var item in infoMaterials[y][m])
                        {
                            // Presence is tested by property name alone, so an existing entry of
                            // another type with the same name also blocks the addition.
                            if (infosCopy[i][m].Where(x => x.PropertyName == item.PropertyName).FirstOrDefault() == null && item.OverrideEnd)
                            {
                                // Passing false picks an animated entry's end value, the value the
                                // earlier clip leaves behind.
                                infosCopy[i][m].Add(GetMultiClipValueInfo(item, false));
                            }
                        }
                    }
                }

                // Later clips only fill names that are still missing after the earlier-clip
                // search, so a carried-over end value wins over a following clip's start value.
                // Among later clips the nearest is found first.
                if (i + 1 < infosCopy.Count)
                {
                    for (int y = i + 1; y < infoMaterials.Count; y++)
                    {
                        foreach (var item in infoMaterials[y][m])
                        {
                            if (infosCopy[i][m].Where(x => x.PropertyName == item.PropertyName).FirstOrDefault() == null && item.OverrideStart)
                            {
                                // Passing true picks an animated entry's start value, the value
                                // the following clip begins from.
                                infosCopy[i][m].Add(GetMultiClipValueInfo(item, true));
                            }
                        }
                    }
                }
            }
        }

        // Third pass: any property that some other clip sets, but that is still missing from this
        // clip's list, gets the value currently held by this slot's start material.
        for (int i = 0; i < infosCopy.Count; i++)
        {
            for (int m = 0; m < infosCopy[i].Count; m++)
            {
                for (int y = 0; y < infoMaterials.Count; y++)
                {
                    if (y != i)
                    {
                        foreach (var item in infoMaterials[y][m])
                        {
                            // SetMaterial entries are excluded, so a clip that has no material
                            // entry of its own and borrowed none in the second pass gets none from
                            // this pass either.
                            if (infosCopy[i][m].Where(x => x.PropertyName == item.PropertyName).FirstOrDefault() == null && item.Type != MaterialClipValueInfo.ClipType.SetMaterial)
                            {
                                // startValues is indexed by slot m, not by the entry's Index
                                // field.
                                infosCopy[i][m].Add(GetStartValueInfo(item, startValues[m]));
                            }
                        }
                    }
                }
            }
        }

        // The merged table replaces the field directly. Results already cached by GetClip*Value
        // are not recomputed.
        infoMaterials = infosCopy;
    }

    /// <summary>
    /// Builds an entry that holds the material's current value for the property named in info. Only
    /// the type, name and slot are copied, so the override flags stay at their defaults.
    /// </summary>
    private RendererMaterialClipValueInfo GetStartValueInfo(RendererMaterialClipValueInfo info, Material material)
    {
        var newInfo = new RendererMaterialClipValueInfo();
        newInfo.PropertyName = info.PropertyName;
        newInfo.Type = info.Type;
        newInfo.Index = info.Index;

        // The value is read from the material when the merge runs, so later changes to that
        // material are not reflected in the entry.
        switch (info.Type)
        {
            case MaterialClipValueInfo.ClipType.SetMaterial:
                newInfo.ValueMaterial = material;
                break;
            case MaterialClipValueInfo.ClipType.SetTexture:
                // The explicit cast throws InvalidCastException if the property holds a texture
                // that is not a Texture2D; a null texture passes through as null.
                newInfo.ValueTexture = (Texture2D)material.GetTexture(info.PropertyName);
                break;
            case MaterialClipValueInfo.ClipType.SetFloat:
                newInfo.ValueFloat = material.GetFloat(info.PropertyName);
                break;
            case MaterialClipValueInfo.ClipType.SetColor:
                // Only the normal color field is filled from the material here.
                newInfo.ValueColorNormal = material.GetColor(info.PropertyName);
                break;
            case MaterialClipValueInfo.ClipType.SetVector4:
                newInfo.ValueVector4 = material.GetVector(info.PropertyName);
                break;
            default:
                break;
        }

        return newInfo;
    }

    /// <summary>
    /// Copies an entry for use in another clip and reduces an animated entry to a single value. A
    /// startValue of true takes the start value, false takes the end value, and a non-animated
    /// entry keeps its fixed value. Both override flags are copied; Animate is not set here, so the
    /// copy carries only the one value chosen.
    /// </summary>
    private RendererMaterialClipValueInfo GetMultiClipValueInfo(RendererMaterialClipValueInfo info, bool startValue)
    {
        var newInfo = new RendererMaterialClipValueInfo();
        newInfo.PropertyName = info.PropertyName;
        newInfo.Type = info.Type;
        newInfo.Index = info.Index;
        newInfo.OverrideEnd = info.OverrideEnd;
        newInfo.OverrideStart = info.OverrideStart;

        switch (info.Type)
        {
            // Material and texture entries have no start or end pair, so their single value is
            // copied whatever startValue says.
            case MaterialClipValueInfo.ClipType.SetMaterial:
                newInfo.ValueMaterial = info.ValueMaterial;
                break;
            case MaterialClipValueInfo.ClipType.SetTexture:
                newInfo.ValueTexture = info.ValueTexture;
                break;
            case MaterialClipValueInfo.ClipType.SetFloat:
                // For example, an animated float going from 0 to 1 yields ValueFloat 0 when
                // startValue is true and 1 when it is false.
                if (info.Animate && startValue)
                {
                    newInfo.ValueFloat = info.FloatStart;
                }
                else if (info.Animate)
                {
                    newInfo.ValueFloat = info.FloatEnd;
                }
                else
                {
                    newInfo.ValueFloat = info.ValueFloat;
                }
                break;
            case MaterialClipValueInfo.ClipType.SetColor:
                // Both the normal and the HDR color are taken from the same end of the animation,
                // so the two fields stay consistent in the copy.
                if (info.Animate && startValue)
                {
                    newInfo.ValueColorNormal = info.ColorStartNormal;
                    newInfo.ValueColorHDR = info.ColorStartHDR;
                }
                else if (info.Animate)
                {
                    newInfo.ValueColorNormal = info.ColorEndNormal;
                    newInfo.ValueColorHDR = info.ColorEndHDR;
                }
                else
                {
                    newInfo.ValueColorNormal = info.ValueColorNormal;
                    newInfo.ValueColorHDR = info.ValueColorHDR;
                }
                break;
            case MaterialClipValueInfo.ClipType.SetVector4:
                if (info.Animate && startValue)
                {
                    newInfo.ValueVector4 = info.Vector4Start;
                }
                else if (info.Animate)
                {
                    newInfo.ValueVector4 = info.Vector4End;
                }
                else
                {
                    newInfo.ValueVector4 = info.ValueVector4;
                }
                break;
            default:
                break;
        }

        return newInfo;
    }

    /// <summary>
    /// Returns the cached before, in-clip and after colors for one slot, clip and property,
    /// computing them with CacheClipColorValue on the first request. materialIndex must be below
    /// the slot count given to ResetValues and clipIndex must be a valid clip in the entry table.
    /// The stored result stays until Initialize replaces the caches.
    /// </summary>
    public ClipData<Color> GetClipColorValue(int materialIndex, int clipIndex, string propertyName)
    {
        if (!clipColorValues[materialIndex].ContainsKey(clipIndex))
        {
            // First request for this clip: create its property dictionary before storing the
            // computed value in it.
            clipColorValues[materialIndex].Add(clipIndex, new Dictionary<string, ClipData<Color>>());
            clipColorValues[materialIndex][clipIndex].Add(propertyName, CacheClipColorValue(materialIndex, clipIndex, propertyName));
        }
        else if (!clipColorValues[materialIndex][clipIndex].ContainsKey(propertyName))
        {
            clipColorValues[materialIndex][clipIndex].Add(propertyName, CacheClipColorValue(materialIndex, clipIndex, propertyName));
        }
        return clipColorValues[materialIndex][clipIndex][propertyName];
    }

    /// <summary>
    /// Same lazy lookup as the color version, backed by CacheClipFloatValue; repeated calls return
    /// the same ClipData.
    /// </summary>
    public ClipData<float> GetClipFloatValue(int materialIndex, int clipIndex, string propertyName)
    {
        if (!clipFloatValues[materialIndex].ContainsKey(clipIndex))
        {
            clipFloatValues[materialIndex].Add(clipIndex, new Dictionary<string, ClipData<float>>());
            clipFloatValues[materialIndex][clipIndex].Add(propertyName, CacheClipFloatValue(materialIndex, clipIndex, propertyName));
        }
        else if (!clipFloatValues[materialIndex][clipIndex].ContainsKey(propertyName))
        {
            clipFloatValues[materialIndex][clipIndex].Add(propertyName, CacheClipFloatValue(materialIndex, clipIndex, propertyName));
        }
        return clipFloatValues[materialIndex][clipIndex][propertyName];
    }

    /// <summary>
    /// Same lazy lookup for Vector4 properties, backed by CacheClipVector4Value.
    /// </summary>
    public ClipData<Vector4> GetClipVector4Value(int materialIndex, int clipIndex, string propertyName)
    {
        if (!clipVector4Values[materialIndex].ContainsKey(clipIndex))
        {
            clipVector4Values[materialIndex].Add(clipIndex, new Dictionary<string, ClipData<Vector4>>());
            clipVector4Values[materialIndex][clipIndex].Add(propertyName, CacheClipVector4Value(materialIndex, clipIndex, propertyName));
        }
        else if (!clipVector4Values[materialIndex][clipIndex].ContainsKey(propertyName))
        {
            clipVector4Values[materialIndex][clipIndex].Add(propertyName, CacheClipVector4Value(materialIndex, clipIndex, propertyName));
        }
        return clipVector4Values[materialIndex][clipIndex][propertyName];
    }

    /// <summary>
    /// Same lazy lookup for textures. Unset slots in the computed value fall back to the start
    /// texture, which may be null.
    /// </summary>
    public ClipData<Texture> GetClipTextureValue(int materialIndex, int clipIndex, string propertyName)
    {
        if (!clipTextureValues[materialIndex].ContainsKey(clipIndex))
        {
            clipTextureValues[materialIndex].Add(clipIndex, new Dictionary<string, ClipData<Texture>>());
            clipTextureValues[materialIndex][clipIndex].Add(propertyName, CacheClipTextureValue(materialIndex, clipIndex, propertyName));
        }
        else if (!clipTextureValues[materialIndex][clipIndex].ContainsKey(propertyName))
        {
            clipTextureValues[materialIndex][clipIndex].Add(propertyName, CacheClipTextureValue(materialIndex, clipIndex, propertyName));
        }
        return clipTextureValues[materialIndex][clipIndex][propertyName];
    }

    /// <summary>
    /// Material results are keyed only by slot and clip, so one ClipData serves the whole slot for
    /// that clip.
    /// </summary>
    public ClipData<Material> GetClipMaterialValue(int materialIndex, int clipIndex)
    {
        if (!clipMaterialValues[materialIndex].ContainsKey(clipIndex))
        {
            clipMaterialValues[materialIndex].Add(clipIndex, CacheClipMaterialValue(materialIndex, clipIndex));
        }
        return clipMaterialValues[materialIndex][clipIndex];
    }

    /// <summary>
    /// Fills the three ClipData slots in priority order: the clip's own entries, then later clips,
    /// then earlier clips, then the start value. Later phases only assign slots that are still
    /// unset, and the method returns as soon as IsAllSet is true.
    /// </summary>
    private ClipData<Color> CacheClipColorValue(int materialIndex, int clipIndex, string propertyName)
    {
        // Read up front because several branches fall back to it.
        var startValue = StartValueManagerColor.GetValue(0, materialIndex, propertyName);
        var value = new ClipData<Color>();

        // Phase one: the requested clip's own entries for this slot.
        foreach (var info in infoMaterials[clipIndex][materialIndex])
        {
            if (info.Type == MaterialClipValueInfo.ClipType.SetColor)
            {
                // Index is compared as well, so an entry stored in this slot's list but naming
                // another slot is ignored.
                if (materialIndex == info.Index && info.PropertyName == propertyName)
                {
                    // For colors the in-clip value is ValueColor even when the entry animates;
                    // ColorStart is used only for Before.
                    value.InClip = info.ValueColor;

                    if (info.OverrideEnd)
                    {
                        value.After = info.ValueColor;
                    }

                    if (info.OverrideStart)
                    {
                        if (info.Animate)
                        {
                            value.Before = info.ColorStart;
                        }
                        else
                        {
                            value.Before = info.ValueColor;
                        }
                    }

                    // A clip whose entry overrides both its start and its end is fully resolved
                    // here; otherwise the neighbouring clips fill the rest.
                    if (value.IsAllSet())
                        return value;
                }
            }
        }

        // Phase two: later clips, nearest first. The first matching later entry sets InClip and
        // After whichever branch it takes. Before stays open only if this clip already set InClip
        // without OverrideStart, and the earlier-clip phase then fills it.
        if (clipIndex + 1 < infoMaterials.Count)
        {
            for (int i = clipIndex + 1; i < infoMaterials.Count; i++)
            {
                foreach (var info in infoMaterials[i][materialIndex])
                {
                    if (info.Type == MaterialClipValueInfo.ClipType.SetColor)
                    {
                        if (materialIndex == info.Index && info.PropertyName == propertyName)
                        {
                            // A following entry that overrides its start carries that start value
                            // back. With clips 0 red OverrideEnd, 1 empty and 2 blue
                            // OverrideStart, asking for clip 1 sets Before, InClip and After to
                            // blue here and returns, before clip 0 is considered.
                            if (info.OverrideStart)
                            {
                                if (!value.IsInClipSet)
                                {
                                    if (!value.IsBeforeSet)
                                    {
                                        if (info.Animate)
                                        {
                                            value.Before = info.ColorStart;
                                        }
                                        else
                                        {
                                            value.Before = info.ValueColor;
                                        }
                                    }

                                    if (!value.IsInClipSet)
                                    {
                                        if (info.Animate)
                                        {
                                            value.InClip = info.ColorStart;
                                        }
                                        else
                                        {
                                            value.InClip = info.ValueColor;
                                        }
                                    }
                                }

                                // After takes the following clip's start value, because the
                                // property changes to that value at the next clip.
                                if (!value.IsAfterSet)
                                {
                                    if (info.Animate)
                                    {
                                        value.After = info.ColorStart;
                                    }
                                    else
                                    {
                                        value.After = info.ValueColor;
                                    }
                                }
                            }
                            else
                            {
                                // A following entry without OverrideStart means the property holds
                                // its start value up to that clip, so the open slots take
                                // startValue.
                                if (!value.IsInClipSet)
                                {
                                    if (!value.IsBeforeSet)
                                    {
                                        value.Before = startValue;
                                    }

                                    if (!value.IsInClipSet)
                                    {
                                        value.InClip = startValue;
                                    }
                                }

                                if (!value.IsAfterSet)
                                {
                                    value.After = startValue;
                                }
                            }
                        }

                        // Checked for every entry of this type, matching or not, so the scan also
                        // stops right after the fill above.
                        if (value.IsAllSet())
                            return value;
                    }
                }
            }
        }

        // Phase three: earlier clips, nearest first. They fill Before, and fill InClip and After
        // only when no later clip already did. With clip 0 red OverrideEnd and nothing after clip
        // 1, asking for clip 1 gives red for all three.
        if (clipIndex > 0)
        {
            for (int i = clipIndex - 1; i >= 0; i--)
            {
                foreach (var info in infoMaterials[i][materialIndex])
                {
                    if (info.Type == MaterialClipValueInfo.ClipType.SetColor)
                    {
                        if (materialIndex == info.Index && info.PropertyName == propertyName)
                        {
                            if (info.OverrideEnd)
                            {
                                // ValueColor is used here whatever Animate says.
                                if (!value.IsBeforeSet)
                                {
                                    value.Before = info.ValueColor;
                                }

                                if (!value.IsInClipSet)
                                {
                                    if (!value.IsInClipSet)
                                    {
                                        value.InClip = info.ValueColor;
                                    }

                                    if (!value.IsAfterSet)
                                    {
                                        value.After = info.ValueColor;
                                    }
                                }
                            }
                            else
                            {
                                // An earlier entry without OverrideEnd means the property returned
                                // to the start value after that clip ended.
                                if (!value.IsBeforeSet)
                                {
                                    value.Before = startValue;
                                }

                                if (!value.IsInClipSet)
                                {
                                    if (!value.IsInClipSet)
                                    {
                                        value.InClip = startValue;
                                    }

                                    if (!value.IsAfterSet)
                                    {
                                        value.After = startValue;
                                    }
                                }
                            }
                        }

                        if (value.IsAllSet())
                            return value;
                    }
                }
            }
        }

        // Slots that no clip filled take the start value, so a property with no matching entries
        // anywhere resolves to startValue in all three.
        if (!value.IsBeforeSet)
        {
            value.Before = startValue;
        }

        if (!value.IsInClipSet)
        {
            value.InClip = startValue;
        }

        if (!value.IsAfterSet)
        {
            value.After = startValue;
        }

        return value;
    }

    /// <summary>
    /// Same four-phase search as CacheClipColorValue, for floats. Animated entries give FloatEnd
    /// inside and after their own clip, FloatStart when a later clip's start is carried back, and
    /// FloatEnd when an earlier clip's end is carried forward.
    /// </summary>
    private ClipData<float> CacheClipFloatValue(int materialIndex, int clipIndex, string propertyName)
    {
        var startValue = StartValueManagerFloat.GetValue(0, materialIndex, propertyName);
        var value = new ClipData<float>();

        foreach (var info in infoMaterials[clipIndex][materialIndex])
        {
            if (info.Type == MaterialClipValueInfo.ClipType.SetFloat)
            {
                if (materialIndex == info.Index && info.PropertyName == propertyName)
                {
                    // An entry animating from 0 to 1 with both overrides gives Before 0, InClip 1
                    // and After 1, and the method returns at the IsAllSet check.
                    if (info.Animate)
                    {
                        value.InClip = info.FloatEnd;
                    }
                    else
                    {
                        value.InClip = info.ValueFloat;
                    }

                    if (info.OverrideEnd)
                    {
                        if (info.Animate)
                        {
                            value.After = info.FloatEnd;
                        }
                        else
                        {
                            value.After = info.ValueFloat;
                        }
                    }

                    if (info.OverrideStart)
                    {
                        if (info.Animate)
                        {
                            value.Before = info.FloatStart;
                        }
                        else
                        {
                            value.Before = info.ValueFloat;
                        }
                    }

                    if (value.IsAllSet())
                        return value;
                }
            }
        }

        // Phase two, later clips nearest first. If clip 2 animates from 0.2 to 0.8 with
        // OverrideStart and clip 1 has no entry, asking for clip 1 sets all three slots to 0.2 and
        // returns.
        if (clipIndex + 1 < infoMaterials.Count)
        {
            for (int i = clipIndex + 1; i < infoMaterials.Count; i++)
            {
                foreach (var info in infoMaterials[i][materialIndex])
                {
                    if (info.Type == MaterialClipValueInfo.ClipType.SetFloat)
                    {
                        if (materialIndex == info.Index && info.PropertyName == propertyName)
                        {
                            // Only an entry that overrides its start contributes its own value;
                            // otherwise the start value is used below.
                            if (info.OverrideStart)
                            {
                                if (!value.IsInClipSet)
                                {
                                    if (!value.IsBeforeSet)
                                    {
                                        if (info.Animate)
                                        {
                                            value.Before = info.FloatStart;
                                        }
                                        else
                                        {
                                            value.Before = info.ValueFloat;
                                        }
                                    }

                                    if (!value.IsInClipSet)
                                    {
                                        if (info.Animate)
                                        {
                                            value.InClip = info.FloatStart;
                                        }
                                        else
                                        {
                                            value.InClip = info.ValueFloat;
                                        }
                                    }
                                }

                                if (!value.IsAfterSet)
                                {
                                    if (info.Animate)
                                    {
                                        value.After = info.FloatStart;
                                    }
                                    else
                                    {
                                        value.After = info.ValueFloat;
                                    }
                                }
                            }
                            else
                            {
                                // A following entry without OverrideStart sends the open slots
                                // back to startValue.
                                if (!value.IsInClipSet)
                                {
                                    if (!value.IsBeforeSet)
                                    {
                                        value.Before = startValue;
                                    }

                                    if (!value.IsInClipSet)
                                    {
                                        value.InClip = startValue;
                                    }
                                }

                                if (!value.IsAfterSet)
                                {
                                    value.After = startValue;
                                }
                            }
                        }

                        if (value.IsAllSet())
                            return value;
                    }
                }
            }
        }

        // Phase three, earlier clips nearest first. If clip 0 animates from 0 to 1 with
        // OverrideEnd and no later clip matches, asking for clip 1 gives 1 in all three slots.
        if (clipIndex > 0)
        {
            for (int i = clipIndex - 1; i >= 0; i--)
            {
                foreach (var info in infoMaterials[i][materialIndex])
                {
                    if (info.Type == MaterialClipValueInfo.ClipType.SetFloat)
                    {
                        if (materialIndex == info.Index && info.PropertyName == propertyName)
                        {
                            if (info.OverrideEnd)
                            {
                                if (!value.IsBeforeSet)
                                {
                                    // The earlier clip's end value is what the property holds once
                                    // that clip is over, so FloatEnd is used for an animated
                                    // entry.
                                    if (info.Animate)
                                    {
                                        value.Before = info.FloatEnd;
                                    }
                                    else
                                    {
                                        value.Before = info.ValueFloat;
                                    }
                                }

                                if (!value.IsInClipSet)
                                {
                                    if (!value.IsInClipSet)
                                    {
                                        if (info.Animate)
                                        {
                                            value.InClip = info.FloatEnd;
                                        }
                                        else
                                        {
                                            value.InClip = info.ValueFloat;
                                        }
                                    }

                                    if (!value.IsAfterSet)
                                    {
                                        if (info.Animate)
                                        {
                                            value.After = info.FloatEnd;
                                        }
                                        else
                                        {
                                            value.After = info.ValueFloat;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // An earlier entry without OverrideEnd leaves the gap at
                                // startValue.
                                if (!value.IsBeforeSet)
                                {
                                    value.Before = startValue;
                                }

                                if (!value.IsInClipSet)
                                {
                                    if (!value.IsInClipSet)
                                    {
                                        value.InClip = startValue;
                                    }

                                    if (!value.IsAfterSet)
                                    {
                                        value.After = startValue;
                                    }
                                }
                            }
                        }

                        if (value.IsAllSet())
                            return value;
                    }
                }
            }
        }

        // Final fallback for slots that no entry filled.
        if (!value.IsBeforeSet)
        {
            value.Before = startValue;
        }

        if (!value.IsInClipSet)
        {
            value.InClip = startValue;
        }

        if (!value.IsAfterSet)
        {
            value.After = startValue;
        }

        return value;
    }

    /// <summary>
    /// Same four-phase search as the float version, for Vector4 properties, using Vector4Start and
    /// Vector4End wherever the float version uses FloatStart and FloatEnd.
    /// </summary>
    private ClipData<Vector4> CacheClipVector4Value(int materialIndex, int clipIndex, string propertyName)
    {
        var startValue = StartValueManagerVector4.GetValue(0, materialIndex, propertyName);
        var value = new ClipData<Vector4>();

        foreach (var info in infoMaterials[clipIndex][materialIndex])
        {
            if (info.Type == MaterialClipValueInfo.ClipType.SetVector4)
            {
                if (materialIndex == info.Index && info.PropertyName == propertyName)
                {
                    // Animated entries show their end value for the clip itself.
                    if (info.Animate)
                    {
                        value.InClip = info.Vector4End;
                    }
                    else
                    {
                        value.InClip = info.ValueVector4;
                    }

                    if (info.OverrideEnd)
                    {
                        if (info.Animate)
                        {
                            value.After = info.Vector4End;
                        }
                        else
                        {
                            value.After = info.ValueVector4;
                        }
                    }

                    if (info.OverrideStart)
                    {
                        if (info.Animate)
                        {
                            value.Before = info.Vector4Start;
                        }
                        else
                        {
                            value.Before = info.ValueVector4;
                        }
                    }

                    if (value.IsAllSet())
                        return value;
                }
            }
        }

        // Phase two: later clips, nearest first; the first match fills InClip and After.
        if (clipIndex + 1 < infoMaterials.Count)
        {
            for (int i = clipIndex + 1; i < infoMaterials.Count; i++)
            {
                foreach (var info in infoMaterials[i][materialIndex])
                {
                    if (info.Type == MaterialClipValueInfo.ClipType.SetVector4)
                    {
                        if (materialIndex == info.Index && info.PropertyName == propertyName)
                        {
                            // A following start override is carried back into this clip and the
                            // slots before and after it.
                            if (info.OverrideStart)
                            {
                                if (!value.IsInClipSet)
                                {
                                    if (!value.IsBeforeSet)
                                    {
                                        if (info.Animate)
                                        {
                                            value.Before = info.Vector4Start;
                                        }
                                        else
                                        {
                                            value.Before = info.ValueVector4;
                                        }
                                    }

                                    if (!value.IsInClipSet)
                                    {
                                        if (info.Animate)
                                        {
                                            value.InClip = info.Vector4Start;
                                        }
                                        else
                                        {
                                            value.InClip = info.ValueVector4;
                                        }
                                    }
                                }

                                if (!value.IsAfterSet)
                                {
                                    if (info.Animate)
                                    {
                                        value.After = info.Vector4Start;
                                    }
                                    else
                                    {
                                        value.After = info.ValueVector4;
                                    }
                                }
                            }
                            else
                            {
                                // A following entry without OverrideStart sends the open slots
                                // back to startValue.
                                if (!value.IsInClipSet)
                                {
                                    if (!value.IsBeforeSet)
                                    {
                                        value.Before = startValue;
                                    }

                                    if (!value.IsInClipSet)
                                    {
                                        value.InClip = startValue;
                                    }
                                }

                                if (!value.IsAfterSet)
                                {
                                    value.After = startValue;
                                }
                            }
                        }

                        if (value.IsAllSet())
                            return value;
                    }
                }
            }
        }

        // Phase three: earlier clips, nearest first, carrying an end override forward.
        if (clipIndex > 0)
        {
            for (int i = clipIndex - 1; i >= 0; i--)
            {
                foreach (var info in infoMaterials[i][materialIndex])
                {
                    if (info.Type == MaterialClipValueInfo.ClipType.SetVector4)
                    {
                        if (materialIndex == info.Index && info.PropertyName == propertyName)
                        {
                            if (info.OverrideEnd)
                            {
                                if (!value.IsBeforeSet)
                                {
                                    if (info.Animate)
                                    {
                                        value.Before = info.Vector4End;
                                    }
                                    else
                                    {
                                        value.Before = info.ValueVector4;
                                    }
                                }

                                if (!value.IsInClipSet)
                                {
                                    if (!value.IsInClipSet)
                                    {
                                        if (info.Animate)
                                        {
                                            value.InClip = info.Vector4End;
                                        }
                                        else
                                        {
                                            value.InClip = info.ValueVector4;
                                        }
                                    }

                                    if (!value.IsAfterSet)
                                    {
                                        if (info.Animate)
                                        {
                                            value.After = info.Vector4End;
                                        }
                                        else
                                        {
                                            value.After = info.ValueVector4;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // An earlier entry without OverrideEnd leaves the gap at
                                // startValue.
                                if (!value.IsBeforeSet)
                                {
                                    value.Before = startValue;
                                }

                                if (!value.IsInClipSet)
                                {
                                    if (!value.IsInClipSet)
                                    {
                                        value.InClip = startValue;
                                    }

                                    if (!value.IsAfterSet)
                                    {
                                        value.After = startValue;
                                    }
                                }
                            }
                        }

                        if (value.IsAllSet())
                            return value;
                    }
                }
            }
        }

        // Final fallback to the start value for slots still unset.
        if (!value.IsBeforeSet)
        {
            value.Before = startValue;
        }

        if (!value.IsInClipSet)
        {
            value.InClip = startValue;
        }

        if (!value.IsAfterSet)
        {
            value.After = startValue;
        }

        return value;
    }

    /// <summary>
    /// Works out which material a slot shows before, during and after a clip, with no property name
    /// because a SetMaterial entry replaces the whole slot. Unlike the other Cache* methods it has
    /// no start-value fallback, so slots that no entry fills are left unset on return.
    /// </summary>
    private ClipData<Material> CacheClipMaterialValue(int materialIndex, int clipIndex)
    {
        var value = new ClipData<Material>();

        // Phase one: the requested clip's own material entries for this slot.
        foreach (var info in infoMaterials[clipIndex][materialIndex])
        {
            if (info.Type == MaterialClipValueInfo.ClipType.SetMaterial)
            {
                if (materialIndex == info.Index)
                {
                    value.InClip = info.ValueMaterial;

                    if (info.OverrideEnd)
                    {
                        value.After = info.ValueMaterial;
                    }

                    if (info.OverrideStart)
                    {
                        value.Before = info.ValueMaterial;
                    }

                    // Returns at once when this clip's entry overrides both its start and its end.
                    if (value.IsAllSet())
                        return value;
                }
            }
        }

        // Phase two: later clips, nearest first.
        if (clipIndex + 1 < infoMaterials.Count)
        {
            for (int j = clipIndex + 1; j < infoMaterials.Count; j++)
            {
                foreach (var info in infoMaterials[j][materialIndex])
                {
                    if (info.Type == MaterialClipValueInfo.ClipType.SetMaterial)
                    {
                        if (materialIndex == info.Index)
                        {
                            // Later clips contribute only when they override their start. A
                            // following entry without OverrideStart is passed over and the search
                            // moves on to the next clip, unlike the color, float and Vector4
                            // versions.
                            if (info.OverrideStart)
                            {
                                if (!value.IsInClipSet)
                                {
                                    if (!value.IsBeforeSet)
                                    {
                                        value.Before = info.ValueMaterial;
                                    }

                                    if (!value.IsInClipSet)
                                    {
                                        value.InClip = info.ValueMaterial;
                                    }
                                }

                                if (!value.IsAfterSet)
                                {
                                    value.After = info.ValueMaterial;
                                }

                                // Reached only for a matching overriding entry, so non-matching
                                // entries never end the scan early.
                                if (value.IsAllSet())
                                    return value;
                            }
                        }
                    }
                }
            }
        }

        // Phase three: earlier clips, nearest first, contributing only through OverrideEnd.
        if (clipIndex > 0)
        {
            for (int j = clipIndex - 1; j >= 0; j--)
            {
                foreach (var info in infoMaterials[j][materialIndex])
                {
                    if (info.Type == MaterialClipValueInfo.ClipType.SetMaterial)
                    {
                        if (materialIndex == info.Index)
                        {
                            if (info.OverrideEnd)
                            {
                                if (!value.IsBeforeSet)
                                {
                                    value.Before = info.ValueMaterial;
                                }

                                if (!value.IsInClipSet)
                                {
                                    if (!value.IsInClipSet)
                                    {
                                        value.InClip = info.ValueMaterial;
                                    }

                                    if (!value.IsAfterSet)
                                    {
                                        value.After = info.ValueMaterial;
                                    }
                                }

                                if (value.IsAllSet())
                                    return value;
                            }
                        }
                    }
                }
            }
        }

        // Returned as is, possibly with some slots unset.
        return value;
    }

    /// <summary>
    /// Uses the same search order as the material version, keyed by property name. Like that
    /// version it skips neighbouring entries that do not override the shared boundary, but slots
    /// still unset at the end take the start texture.
    /// </summary>
    private ClipData<Texture> CacheClipTextureValue(int materialIndex, int clipIndex, string propertyName)
    {
        var startValue = StartValueManagerTexture.GetValue(0, materialIndex, propertyName);
        var value = new ClipData<Texture>();

        foreach (var info in infoMaterials[clipIndex][materialIndex])
        {
            if (info.Type == MaterialClipValueInfo.ClipType.SetTexture)
            {
                if (materialIndex == info.Index && info.PropertyName == propertyName)
                {
                    // Texture entries carry one fixed value, so there is no start or end choice.
                    value.InClip = info.ValueTexture;

                    if (info.OverrideEnd)
                    {
                        value.After = info.ValueTexture;
                    }

                    if (info.OverrideStart)
                    {
                        value.Before = info.ValueTexture;
                    }

                    if (value.IsAllSet())
                        return value;
                }
            }
        }

        // Phase two: later clips, nearest first. Only start overrides count; other matching
        // entries are skipped and the scan continues.
        if (clipIndex + 1 < infoMaterials.Count)
        {
            for (int j = clipIndex + 1; j < infoMaterials.Count; j++)
            {
                foreach (var info in infoMaterials[j][materialIndex])
                {
                    if (info.Type == MaterialClipValueInfo.ClipType.SetTexture)
                    {
                        if (materialIndex == info.Index && info.PropertyName == propertyName)
                        {
                            if (info.OverrideStart)
                            {
                                if (!value.IsInClipSet)
                                {
                                    if (!value.IsBeforeSet)
                                    {
                                        value.Before = info.ValueTexture;
                                    }

                                    if (!value.IsInClipSet)
                                    {
                                        value.InClip = info.ValueTexture;
                                    }
                                }

                                if (!value.IsAfterSet)
                                {
                                    value.After = info.ValueTexture;
                                }

                                if (value.IsAllSet())
                                    return value;
                            }
                        }
                    }
                }
            }
        }

        // Phase three: earlier clips, nearest first. Only end overrides count.
        if (clipIndex > 0)
        {
            for (int j = clipIndex - 1; j >= 0; j--)
            {
                foreach (var info in infoMaterials[j][materialIndex])
                {
                    if (info.Type == MaterialClipValueInfo.ClipType.SetTexture)
                    {
                        if (materialIndex == info.Index && info.PropertyName == propertyName)
                        {
                            if (info.OverrideEnd)
                            {
                                if (!value.IsBeforeSet)
                                {
                                    value.Before = info.ValueTexture;
                                }

                                if (!value.IsInClipSet)
                                {
                                    if (!value.IsInClipSet)
                                    {
                                        value.InClip = info.ValueTexture;
                                    }

                                    if (!value.IsAfterSet)
                                    {
                                        value.After = info.ValueTexture;
                                    }
                                }

                                if (value.IsAllSet())
                                    return value;
                            }
                        }
                    }
                }
            }
        }

        // Slots still unset take the start texture read at the top, which may itself be null.
        if (!value.IsBeforeSet)
        {
            value.Before = startValue;
        }

        if (!value.IsInClipSet)
        {
            value.InClip = startValue;
        }

        if (!value.IsAfterSet)
        {
            value.After = startValue;
        }

        return value;
    }
}
