/*
 * Works out and caches, for each renderer, material slot, clip and shader property, which value
 * applies before a clip, inside it and after it. Initialize creates the empty stores, and
 * ResetValues sizes the caches and start-value managers from the renderers in a MaterialTrackInfo;
 * the clip entries in InfoMaterials are not created by this class.
 * MergeInfosWithMultiMaterialProperties makes each clip carry every property that other clips set,
 * using values carried over from neighbouring clips or read from the current materials. The
 * GetClip*Value methods build a before, in-clip and after set on the first request from
 * InfoMaterials and the start values, and return the stored set on later calls.
 */
using UnityEngine;
using UnityEngine.Timeline;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Solid.Timeline
{
    /// <summary>
    /// Every store is a public read-write property, so other code can swap any of them. The lookups
    /// index InfoMaterials and the caches with the same rendererIndex and materialIndex, so they
    /// assume both agree on renderer and slot counts.
    /// </summary>
    public class MulitRendererMaterialMixerPropertyHelper
    {
        /// <summary>
        /// The Cache methods fall back to these start values when no clip supplies a part.
        /// ResetValues creates all five, sized by renderer count and the largest slot count. This
        /// class adds values only to the material manager and otherwise only reads them through
        /// GetValue.
        /// </summary>
        RendererValueManager<float> startValueManagerFloat;
        RendererValueManager<Vector4> startValueManagerVector4;
        RendererValueManager<Color> startValueManagerColor;
        RendererValueManager<Texture> startValueManagerTexture;
        RendererValueManager<Material> startValueManagerMaterial;
        /// <summary>
        /// Indexed [clip][renderer][material slot], each holding that slot's property entries for
        /// the clip. The merge and cache code look up other clips with the same renderer and slot
        /// indexes. Every clip therefore needs at least as many renderer and slot lists as the clip
        /// being handled, or the list indexer throws ArgumentOutOfRangeException.
        /// </summary>
        List<List<List<List<RendererMaterialClipValueInfo>>>> infoMaterials; // Treks all properties of all materials of all renderes per clip

        /// <summary>
        /// Indexed [renderer][material slot], then keyed by clip index and property name. Entries
        /// appear lazily on the first request and are never removed; only Initialize drops them, by
        /// replacing the lists.
        /// </summary>
        List<List<Dictionary<int, Dictionary<string, ClipData<Color>>>>> clipColorValues;  // trek indexes and already extracted values
        List<List<Dictionary<int, Dictionary<string, ClipData<float>>>>> clipFloatValues;  // trek indexes and already extracted values
        List<List<Dictionary<int, Dictionary<string, ClipData<Vector4>>>>> clipVector4Values;  // trek indexes and already extracted values
        List<List<Dictionary<int, Dictionary<string, ClipData<Texture>>>>> clipTextureValues;  // trek indexes and already extracted values
        /// <summary>
        /// There is no property-name level, because the lookup treats each slot as holding one
        /// material per clip.
        /// </summary>
        List<List<Dictionary<int, ClipData<Material>>>> clipMaterialValues;  // trek indexes and already extracted values

        /// <summary>
        /// The properties share their backing fields. ResetValues and the merge work through the
        /// properties while the lookups use the fields, so a store replaced through a setter is
        /// seen by both.
        /// </summary>
        public List<List<Dictionary<int, Dictionary<string, ClipData<Color>>>>> ClipColorValues { get => clipColorValues; set => clipColorValues = value; }
        public List<List<Dictionary<int, ClipData<Material>>>> ClipMaterialValues { get => clipMaterialValues; set => clipMaterialValues = value; }
        public RendererValueManager<float> StartValueManagerFloat { get => startValueManagerFloat; set => startValueManagerFloat = value; }
        public RendererValueManager<Vector4> StartValueManagerVector4 { get => startValueManagerVector4; set => startValueManagerVector4 = value; }
        public RendererValueManager<Color> StartValueManagerColor { get => startValueManagerColor; set => startValueManagerColor = value; }
        public RendererValueManager<Texture> StartValueManagerTexture { get => startValueManagerTexture; set => startValueManagerTexture = value; }
        public RendererValueManager<Material> StartValueManagerMaterial { get => startValueManagerMaterial; set => startValueManagerMaterial = value; }
        public List<List<List<List<RendererMaterialClipValueInfo>>>> InfoMaterials { get => infoMaterials; set => infoMaterials = value; }
        public List<List<Dictionary<int, Dictionary<string, ClipData<float>>>>> ClipFloatValues { get => clipFloatValues; set => clipFloatValues = value; }
        public List<List<Dictionary<int, Dictionary<string, ClipData<Vector4>>>>> ClipVector4Values { get => clipVector4Values; set => clipVector4Values = value; }
        public List<List<Dictionary<int, Dictionary<string, ClipData<Texture>>>>> ClipTextureValues { get => clipTextureValues; set => clipTextureValues = value; }

        /// <summary>
        /// Must run before ResetValues, whose Add calls need these lists to exist. It also empties
        /// InfoMaterials, so clip entries have to be assigned afterwards, and it discards all
        /// cached ClipData. The start-value managers are left untouched.
        /// </summary>
        public void Initialize()
        {
            InfoMaterials = new List<List<List<List<RendererMaterialClipValueInfo>>>>();
            ClipColorValues = new List<List<Dictionary<int, Dictionary<string, ClipData<Color>>>>>();
            ClipMaterialValues = new List<List<Dictionary<int, ClipData<Material>>>>();
            ClipFloatValues = new List<List<Dictionary<int, Dictionary<string, ClipData<float>>>>>();
            ClipVector4Values = new List<List<Dictionary<int, Dictionary<string, ClipData<Vector4>>>>>();
            ClipTextureValues = new List<List<Dictionary<int, Dictionary<string, ClipData<Texture>>>>>();
        }

        /// <summary>
        /// Sizes the start-value managers and builds an empty cache dictionary for each renderer
        /// and material slot in the given track info.
        /// </summary>
        public void ResetValues(MaterialTrackInfo materialTrackInfo)
        {
            // Renderers may have different numbers of shared materials, so the managers get the
            // largest count. For example, renderers with 2 and 3 materials give 3. With no
            // renderers the count stays 0.
            int maxMaterialCount = 0;
            for (int i = 0; i < materialTrackInfo.Renderers.Count; i++)
            {
                if (materialTrackInfo.Renderers[i].sharedMaterials.Length > maxMaterialCount)
                {
                    maxMaterialCount = materialTrackInfo.Renderers[i].sharedMaterials.Length;
                }
            }
            // Each call creates new managers, so values stored in the previous managers are no
            // longer reachable through this helper.
            StartValueManagerFloat = new RendererValueManager<float>(materialTrackInfo.Renderers.Count, maxMaterialCount);
            StartValueManagerVector4 = new RendererValueManager<Vector4>(materialTrackInfo.Renderers.Count, maxMaterialCount);
            StartValueManagerColor = new RendererValueManager<Color>(materialTrackInfo.Renderers.Count, maxMaterialCount);
            StartValueManagerTexture = new RendererValueManager<Texture>(materialTrackInfo.Renderers.Count, maxMaterialCount);
            StartValueManagerMaterial = new RendererValueManager<Material>(materialTrackInfo.Renderers.Count, maxMaterialCount);
            // Lists are appended rather than replaced. Cache index i therefore lines up with
            // renderer i only when the outer lists start empty, as Initialize leaves them.
            for (int i = 0; i < materialTrackInfo.Renderers.Count; i++)
            {
                var renderer = materialTrackInfo.Renderers[i];
                ClipColorValues.Add(new List<Dictionary<int, Dictionary<string, ClipData<Color>>>>());
                ClipMaterialValues.Add(new List<Dictionary<int, ClipData<Material>>>());
                ClipFloatValues.Add(new List<Dictionary<int, Dictionary<string, ClipData<float>>>>());
                ClipVector4Values.Add(new List<Dictionary<int, Dictionary<string, ClipData<Vector4>>>>());
                ClipTextureValues.Add(new List<Dictionary<int, Dictionary<string, ClipData<Texture>>>>());
                // Uses this renderer's own slot count, so a renderer with 2 materials gets 2 cache
                // dictionaries even when the managers were sized for 3. A materialIndex beyond
                // that makes the Get methods throw.
                for (int j = 0; j < renderer.sharedMaterials.Length; j++)
                {
                    // Records each slot's current shared material in the material manager under an
                    // empty property name, with 0 as the first index for every renderer.
                    StartValueManagerMaterial.AddValue(0, j, "", materialTrackInfo.Renderers[i].sharedMaterials[j]);
                    ClipColorValues[i].Add(new Dictionary<int, Dictionary<string, ClipData<Color>>>());
                    ClipMaterialValues[i].Add(new Dictionary<int, ClipData<Material>>());
                    ClipFloatValues[i].Add(new Dictionary<int, Dictionary<string, ClipData<float>>>());
                    ClipVector4Values[i].Add(new Dictionary<int, Dictionary<string, ClipData<Vector4>>>());
                    ClipTextureValues[i].Add(new Dictionary<int, Dictionary<string, ClipData<Texture>>>());
                }
            }
        }

        /// <summary>
        /// Makes every clip carry an entry for each property that any clip sets on the same
        /// renderer and slot. It works in three steps: copy the lists, add values carried over from
        /// neighbouring clips, then fill what is still missing from startValues, indexed
        /// [renderer][slot]. InfoMaterials is replaced at the end, and ClipData cached earlier is
        /// not recomputed.
        /// </summary>
        public void MergeInfosWithMultiMaterialProperties(List<List<Material>> startValues)
        {
            // Copies the structure with new lists at every level holding the same entry objects.
            // Additions below go into newInfoMaterials while the searches keep reading the
            // unchanged InfoMaterials, so an added entry never spreads any further.
            List<List<List<List<RendererMaterialClipValueInfo>>>> newInfoMaterials = new List<List<List<List<RendererMaterialClipValueInfo>>>>();
            for (int clipIndex = 0; clipIndex < InfoMaterials.Count; clipIndex++)
            {
                newInfoMaterials.Add(new List<List<List<RendererMaterialClipValueInfo>>>());
                for (int rendererIndex = 0; rendererIndex < InfoMaterials[clipIndex].Count; rendererIndex++)
                {
                    newInfoMaterials[clipIndex].Add(new List<List<RendererMaterialClipValueInfo>>());
                    for (int materialIndex = 0; materialIndex < InfoMaterials[clipIndex][rendererIndex].Count; materialIndex++)
                    {
                        newInfoMaterials[clipIndex][rendererIndex].Add(new List<RendererMaterialClipValueInfo>());
                        for (int propertyIndex = 0; propertyIndex < InfoMaterials[clipIndex][rendererIndex][materialIndex].Count; propertyIndex++)
                        {
                            newInfoMaterials[clipIndex][rendererIndex][materialIndex].Add(InfoMaterials[clipIndex][rendererIndex][materialIndex][propertyIndex]);
                        }
                    }
                }
            }
            // Second step: pull in entries from other clips whose overrides reach this clip.
            for (int clipIndex = 0; clipIndex < InfoMaterials.Count; clipIndex++)
            {
                for (int rendererIndex = 0; rendererIndex < InfoMaterials[clipIndex].Count; rendererIndex++)
                {
                    for (int materialIndex = 0; materialIndex < InfoMaterials[clipIndex][rendererIndex].Count; materialIndex++)
                    {
                        if (clipIndex > 0)
                        {
                            // Walks backwards from the nearest earlier clip. Only entries with
                            // OverrideEnd count here, and each one is added with its end-side
                            // value.
                            for (int clipToSearchIndex = clipIndex - 1; clipToSearchIndex >= 0; clipToSearchIndex--)
                            {
                                foreach (var item in InfoMaterials[clipToSearchIndex][rendererIndex][materialIndex])
                                {
                                    // The check runs against the growing new list, so the first
                                    // match per property name wins. The nearest earlier clip beats
                                    // farther ones, and anything found among earlier clips beats a
                                    // later clip. Names are compared without the type, so a name
                                    // already present with another type is not added.
                                    if (newInfoMaterials[clipIndex][rendererIndex][materialIndex].Where(x => x.PropertyName == item.PropertyName).FirstOrDefault() == null)
                                    {
                                        if (item.OverrideEnd)
                                        {
                                            newInfoMaterials[clipIndex][rendererIndex][materialIndex].Add(GetMultiClipValueInfo(item, false));
                                        }
                                    }
                                }
                            }
                        }
                        // newInfoMaterials has the same clip count as InfoMaterials, so this only
                        // asks whether a later clip exists.
                        if ((clipIndex + 1) < newInfoMaterials.Count)
                        {
                            // Walks forward from the nearest later clip. Only entries with
                            // OverrideStart count, and each one is added with its start-side
                            // value.
                            for (int clipToSearchIndex = clipIndex + 1; clipToSearchIndex < InfoMaterials.Count; clipToSearchIndex++)
                            {
                                foreach (var item in InfoMaterials[clipToSearchIndex][rendererIndex][materialIndex])
                                {
                                   if (newInfoMaterials[clipIndex][rendererIndex][materialIndex].Where(x => x.PropertyName == item.PropertyName).FirstOrDefault() == null)
                                   {
                                       if (item.OverrideStart)
                                       {
                                           newInfoMaterials[clipIndex][rendererIndex][materialIndex].Add(GetMultiClipValueInfo(item, true));
                                       }
                                   }
                                }
                            }
                        }
                    }
                }
            }

            // Third step: any property set in another clip that is still missing here gets the
            // material's current value from startValues. For example, if only clip 1 sets _Alpha
            // and that entry has neither override flag, clips 0 and 2 each receive an _Alpha entry
            // holding GetFloat("_Alpha") of the start material.
            for (int clipIndex = 0; clipIndex < InfoMaterials.Count; clipIndex++)
            {
                for (int rendererIndex = 0; rendererIndex < InfoMaterials[clipIndex].Count; rendererIndex++)
                {
                    for (int materialIndex = 0; materialIndex < InfoMaterials[clipIndex][rendererIndex].Count; materialIndex++)
                    {
                        for (int clipToSearchIndex = 0; clipToSearchIndex < InfoMaterials.Count; clipToSearchIndex++)
                        {
                            // A clip's own entries are already in the copy, so only other clips
                            // are searched.
                            if (clipToSearchIndex != clipIndex)
                            {
                                foreach (var item in InfoMaterials[clipToSearchIndex][rendererIndex][materialIndex])
                                {
                                    if (newInfoMaterials[clipIndex][rendererIndex][materialIndex].Where(x => x.PropertyName == item.PropertyName).FirstOrDefault() == null)
                                    {
                                        // Material swaps are skipped. A clip that neither sets a
                                        // material nor received one in the second step stays
                                        // without a material entry.
                                        if (item.Type != MaterialClipValueInfo.ClipType.SetMaterial)
                                        {
                                            // startValues must hold a material for every renderer
                                            // and slot that has entries in another clip. A missing
                                            // list entry throws, and a null material throws inside
                                            // GetStartValueInfo when its getter is called.
                                            newInfoMaterials[clipIndex][rendererIndex][materialIndex].Add(GetStartValueInfo(item, startValues[rendererIndex][materialIndex]));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            InfoMaterials = newInfoMaterials;
        }

        /// <summary>
        /// Builds a fixed-value entry for the same property, reading the value the given material
        /// has now. The override and Animate flags are not copied, so the result holds one plain
        /// value. For SetMaterial, the material itself becomes the value.
        /// </summary>
        RendererMaterialClipValueInfo GetStartValueInfo(RendererMaterialClipValueInfo info, Material material)
        {
            RendererMaterialClipValueInfo newInfo = new RendererMaterialClipValueInfo();
            newInfo.PropertyName = info.PropertyName;
            newInfo.Type = info.Type;
            newInfo.Index = info.Index;
            switch (info.Type)
            {
                case MaterialClipValueInfo.ClipType.SetMaterial:
                    newInfo.ValueMaterial = material;
                    break;
                case MaterialClipValueInfo.ClipType.SetTexture:
                    // The explicit cast needs the property to hold a Texture2D or nothing. Any
                    // other Texture type makes it throw InvalidCastException.
                    newInfo.ValueTexture = (Texture2D)material.GetTexture(info.PropertyName);
                    break;
                case MaterialClipValueInfo.ClipType.SetFloat:
                    newInfo.ValueFloat = material.GetFloat(info.PropertyName);
                    break;
                case MaterialClipValueInfo.ClipType.SetColor:
                    // Only the normal colour is read; ValueColorHDR keeps whatever a new entry
                    // starts with.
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
        /// Copies an entry from a neighbouring clip, keeping its override flags but reducing it to
        /// one value. With startValue true an animated entry gives its start value, and with false
        /// its end value; a non-animated entry gives its fixed value either way.
        /// </summary>
        RendererMaterialClipValueInfo GetMultiClipValueInfo(RendererMaterialClipValueInfo info, bool startValue)
        {
            RendererMaterialClipValueInfo newInfo = new RendererMaterialClipValueInfo();
            newInfo.PropertyName = info.PropertyName;
            newInfo.Type = info.Type;
            newInfo.Index = info.Index;
            // Animate is not copied, so the chosen value is stored in the plain Value fields
            // rather than in the start or end fields.
            newInfo.OverrideEnd = info.OverrideEnd;
            newInfo.OverrideStart = info.OverrideStart;

            switch (info.Type)
            {
                // Materials and textures have no start or end pair and are copied as they are.
                case MaterialClipValueInfo.ClipType.SetMaterial:
                    newInfo.ValueMaterial = info.ValueMaterial;
                    break;
                case MaterialClipValueInfo.ClipType.SetTexture:
                    newInfo.ValueTexture = info.ValueTexture;
                    break;
                case MaterialClipValueInfo.ClipType.SetFloat:
                    // For example, an animated float going from 0.2 to 0.8 becomes 0.2 when
                    // carried back into an earlier clip (startValue true) and 0.8 when carried
                    // forward into a later one.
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
                    // Both the normal and the HDR field are carried, for the start, end or fixed
                    // colour alike.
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
        /// Returns the before, in-clip and after colours for one property of one slot in one clip.
        /// The first request computes them with CacheClipColorValue, and later requests return the
        /// stored set. rendererIndex and materialIndex must lie within the ranges ResetValues
        /// created, and clipIndex must index InfoMaterials whenever a value still has to be
        /// computed.
        /// </summary>
        public ClipData<Color> GetClipColorValue(int rendererIndex, int materialIndex, int clipIndex, string propertyName)
        {
            // On the first request for this clip, the inner dictionary is created and filled in
            // one go, so an empty inner dictionary is never left behind.
            if (!clipColorValues[rendererIndex][materialIndex].ContainsKey(clipIndex))
            {
                clipColorValues[rendererIndex][materialIndex].Add(clipIndex, new Dictionary<string, ClipData<Color>>());
                clipColorValues[rendererIndex][materialIndex][clipIndex].Add(propertyName, CacheClipColorValue(rendererIndex, materialIndex, clipIndex, propertyName));
            }
            else if (!clipColorValues[rendererIndex][materialIndex][clipIndex].ContainsKey(propertyName))
            {
                clipColorValues[rendererIndex][materialIndex][clipIndex].Add(propertyName, CacheClipColorValue(rendererIndex, materialIndex, clipIndex, propertyName));
            }
            // Later calls return this entry without reading InfoMaterials again, even if it has
            // changed since.
            return clipColorValues[rendererIndex][materialIndex][clipIndex][propertyName];
        }

        /// <summary>
        /// Same caching as GetClipColorValue, for float properties computed by CacheClipFloatValue.
        /// </summary>
        public ClipData<float> GetClipFloatValue(int rendererIndex, int materialIndex, int clipIndex, string propertyName)
        {
            if (!clipFloatValues[rendererIndex][materialIndex].ContainsKey(clipIndex))
            {
                clipFloatValues[rendererIndex][materialIndex].Add(clipIndex, new Dictionary<string, ClipData<float>>());
                clipFloatValues[rendererIndex][materialIndex][clipIndex].Add(propertyName, CacheClipFloatValue(rendererIndex, materialIndex, clipIndex, propertyName));
            }
            else if (!clipFloatValues[rendererIndex][materialIndex][clipIndex].ContainsKey(propertyName))
            {
                clipFloatValues[rendererIndex][materialIndex][clipIndex].Add(propertyName, CacheClipFloatValue(rendererIndex, materialIndex, clipIndex, propertyName));
            }
            return clipFloatValues[rendererIndex][materialIndex][clipIndex][propertyName];
        }

        /// <summary>
        /// Same caching as GetClipColorValue, for Vector4 properties computed by
        /// CacheClipVector4Value.
        /// </summary>
        public ClipData<Vector4> GetClipVector4Value(int rendererIndex, int materialIndex, int clipIndex, string propertyName)
        {
            if (!clipVector4Values[rendererIndex][materialIndex].ContainsKey(clipIndex))
            {
                clipVector4Values[rendererIndex][materialIndex].Add(clipIndex, new Dictionary<string, ClipData<Vector4>>());
                clipVector4Values[rendererIndex][materialIndex][clipIndex].Add(propertyName, CacheClipVector4Value(rendererIndex, materialIndex, clipIndex, propertyName));
            }
            else if (!clipVector4Values[rendererIndex][materialIndex][clipIndex].ContainsKey(propertyName))
            {
                clipVector4Values[rendererIndex][materialIndex][clipIndex].Add(propertyName, CacheClipVector4Value(rendererIndex, materialIndex, clipIndex, propertyName));
            }
            return clipVector4Values[rendererIndex][materialIndex][clipIndex][propertyName];
        }

        /// <summary>
        /// Same caching as GetClipColorValue, for texture properties computed by
        /// CacheClipTextureValue.
        /// </summary>
        public ClipData<Texture> GetClipTextureValue(int rendererIndex, int materialIndex, int clipIndex, string propertyName)
        {
            if (!clipTextureValues[rendererIndex][materialIndex].ContainsKey(clipIndex))
            {
                clipTextureValues[rendererIndex][materialIndex].Add(clipIndex, new Dictionary<string, ClipData<Texture>>());
                clipTextureValues[rendererIndex][materialIndex][clipIndex].Add(propertyName, CacheClipTextureValue(rendererIndex, materialIndex, clipIndex, propertyName));
            }
            else if (!clipTextureValues[rendererIndex][materialIndex][clipIndex].ContainsKey(propertyName))
            {
                clipTextureValues[rendererIndex][materialIndex][clipIndex].Add(propertyName, CacheClipTextureValue(rendererIndex, materialIndex, clipIndex, propertyName));
            }
            return clipTextureValues[rendererIndex][materialIndex][clipIndex][propertyName];
        }

        /// <summary>
        /// Caches the material swap for a slot and clip. Unlike the property lookups, it is keyed
        /// by clip only.
        /// </summary>
        public ClipData<Material> GetClipMaterialValue(int rendererIndex, int materialIndex, int clipIndex)
        {
            if (!clipMaterialValues[rendererIndex][materialIndex].ContainsKey(clipIndex))
            {
                clipMaterialValues[rendererIndex][materialIndex].Add(clipIndex, CacheClipMaterialValue(rendererIndex, materialIndex, clipIndex));
            }
            return clipMaterialValues[rendererIndex][materialIndex][clipIndex];
        }

        /// <summary>
        /// Works out the colour before, during and after a clip from a fixed order of sources. The
        /// clip's own entries come first, then later clips from the nearest on, then earlier clips
        /// from the nearest back, then the start value for whatever is still unset. Each source
        /// fills only parts not yet set, so earlier sources take priority. The method returns as
        /// soon as IsAllSet reports the set complete.
        /// </summary>
        ClipData<Color> CacheClipColorValue(int rendererIndex, int materialIndex, int clipIndex, string propertyName)
        {
            // Read once up front. It is the fallback for parts no clip decides and for matching
            // entries that do not override the relevant edge.
            Color startValue = StartValueManagerColor.GetValue(rendererIndex, materialIndex, propertyName);
            ClipData<Color> clipInfoValues = new ClipData<Color>();
            // Own clip: the entry decides the in-clip colour, plus the after colour with
            // OverrideEnd and the before colour with OverrideStart.
            foreach (var info in InfoMaterials[clipIndex][rendererIndex][materialIndex])
            {
                // Entries are also filtered by their Index field, so one stored under this slot
                // but indexed for another slot is ignored. The same filter appears in every Cache
                // method.
                if (info.Type == MaterialClipValueInfo.ClipType.SetColor && materialIndex == info.Index && info.PropertyName == propertyName)
                {
                    // The in-clip colour comes from ValueColor whether or not the entry animates.
                    clipInfoValues.InClip = info.ValueColor;
                    if (info.OverrideEnd)
                    {
                        clipInfoValues.After = info.ValueColor;
                    }
                    if (info.OverrideStart)
                    {
                        // With animation, the before colour is the colour the clip starts from.
                        if (info.Animate)
                        {
                            clipInfoValues.Before = info.ColorStart;
                        }
                        else
                        {
                            clipInfoValues.Before = info.ValueColor;
                        }
                    }
                    // Only an entry with both override flags completes the set here; otherwise the
                    // search goes on to other clips.
                    if (clipInfoValues.IsAllSet())
                    {
                        return clipInfoValues;
                    }
                }
            }

            // Later clips, nearest first. The first matching entry decides the still-open parts
            // from that clip's start side.
            if ((clipIndex + 1) < InfoMaterials.Count)
            {
                for (int clipToSearchIndex = clipIndex + 1; clipToSearchIndex < InfoMaterials.Count; clipToSearchIndex++)
                {
                    foreach (var info in InfoMaterials[clipToSearchIndex][rendererIndex][materialIndex])
                    {
                        if (info.Type == MaterialClipValueInfo.ClipType.SetColor && materialIndex == info.Index && info.PropertyName == propertyName)
                        {
                            // A later clip that overrides its start reaches back into this one. If
                            // the in-clip colour is still open, it also sets the before colour,
                            // and either way it sets an open after colour. For example, with
                            // nothing in the own clip and clip+1 holding a fixed red with
                            // OverrideStart, all three parts become red.
                            if (info.OverrideStart)
                            {
                                // When the own clip already set the in-clip colour, an open before
                                // colour is skipped here and left to the earlier-clip search or
                                // the final fallback.
                                if (!clipInfoValues.IsInClipSet)
                                {
                                    if (!clipInfoValues.IsBeforeSet)
                                    {
                                        if (info.Animate)
                                        {
                                            clipInfoValues.Before = info.ColorStart;
                                        }
                                        else
                                        {
                                            clipInfoValues.Before = info.ValueColor;
                                        }
                                    }
                                    if (!clipInfoValues.IsInClipSet)
                                    {
                                        if (info.Animate)
                                        {
                                            clipInfoValues.InClip = info.ColorStart;
                                        }
                                        else
                                        {
                                            clipInfoValues.InClip = info.ValueColor;
                                        }
                                    }
                                }
                                if (!clipInfoValues.IsAfterSet)
                                {
                                    if (info.Animate)
                                    {
                                        clipInfoValues.After = info.ColorStart;
                                    }
                                    else
                                    {
                                        clipInfoValues.After = info.ValueColor;
                                    }
                                }
                            }
                            else
                            {
                                // A matching later entry without OverrideStart does not reach
                                // back. The parts it reaches take the start value instead, which
                                // also keeps farther clips from setting them.
                                if (!clipInfoValues.IsInClipSet)
                                {
                                    if (!clipInfoValues.IsBeforeSet)
                                    {
                                        clipInfoValues.Before = startValue;
                                    }
                                    if (!clipInfoValues.IsInClipSet)
                                    {
                                        clipInfoValues.InClip = startValue;
                                    }
                                }
                                if (!clipInfoValues.IsAfterSet)
                                {
                                    clipInfoValues.After = startValue;
                                }
                            }
                        }
                    }
                    // Completeness is checked after each whole clip here, so every matching entry
                    // in that clip is applied first. The float and vector versions check after
                    // each entry.
                    if (clipInfoValues.IsAllSet())
                    {
                        return clipInfoValues;
                    }
                }
            }
            // Earlier clips, nearest first, for parts the later clips left open. An entry with
            // OverrideEnd carries its colour forward; one without it supplies the start value.
            if (clipIndex > 0)
            {
                for (int clipToSearchIndex = clipIndex - 1; clipToSearchIndex >= 0; clipToSearchIndex--)
                {
                    foreach (var info in InfoMaterials[clipToSearchIndex][rendererIndex][materialIndex])
                    {
                        if (info.Type == MaterialClipValueInfo.ClipType.SetColor && materialIndex == info.Index && info.PropertyName == propertyName)
                        {
                            // This branch uses ValueColor for every part, whether or not the entry
                            // animates.
                            if (info.OverrideEnd)
                            {
                                if (!clipInfoValues.IsBeforeSet)
                                {
                                    clipInfoValues.Before = info.ValueColor;
                                }
                                // The in-clip and after colours are set only while the in-clip
                                // colour is still open. If in-clip was set earlier and only the
                                // after colour is open, that colour is left for the fallback.
                                if (!clipInfoValues.IsInClipSet)
                                {
                                    if (!clipInfoValues.IsInClipSet)
                                    {
                                        clipInfoValues.InClip = info.ValueColor;
                                    }
                                    if (!clipInfoValues.IsAfterSet)
                                    {
                                        clipInfoValues.After = info.ValueColor;
                                    }
                                }
                            }
                            else
                            {
                                if (!clipInfoValues.IsBeforeSet)
                                {
                                    clipInfoValues.Before = startValue;
                                }
                                if (!clipInfoValues.IsInClipSet)
                                {
                                    if (!clipInfoValues.IsInClipSet)
                                    {
                                        clipInfoValues.InClip = startValue;
                                    }
                                    if (!clipInfoValues.IsAfterSet)
                                    {
                                        clipInfoValues.After = startValue;
                                    }
                                }
                            }
                           
                        }
                        // This check runs after each entry, matching or not.
                        if (clipInfoValues.IsAllSet())
                        {
                            return clipInfoValues;
                        }
                    }
                }
            }
            // Whatever is still open takes the start value, so the returned colour set has every
            // part filled.
            if (!clipInfoValues.IsBeforeSet)
            {
                clipInfoValues.Before = startValue;
            }
            if (!clipInfoValues.IsInClipSet)
            {
                clipInfoValues.InClip = startValue;
            }
            if (!clipInfoValues.IsAfterSet)
            {
                clipInfoValues.After = startValue;
            }
            return clipInfoValues;
        }

        /// <summary>
        /// Same search order as the colour version, but an animated entry supplies its end value
        /// for the in-clip and after parts and its start value for the before part. For example,
        /// clip 1 animating _Glow from 0.2 to 0.8 with OverrideStart only gives before 0.2 and
        /// in-clip 0.8. If clip 2 then holds _Glow at a fixed 0.5 with OverrideStart, the after
        /// part becomes 0.5 and the set is returned.
        /// </summary>
        ClipData<float> CacheClipFloatValue(int rendererIndex, int materialIndex, int clipIndex, string propertyName)
        {
            // The fallback for open parts, read for the given property from the float manager.
            float startValue = StartValueManagerFloat.GetValue(rendererIndex, materialIndex, propertyName);
            ClipData<float> clipInfoValues = new ClipData<float>();
            foreach (var info in InfoMaterials[clipIndex][rendererIndex][materialIndex])
            {
                if (info.Type == MaterialClipValueInfo.ClipType.SetFloat && materialIndex == info.Index && info.PropertyName == propertyName)
                {
                    // The in-clip part is the final animated value, not a start-to-end pair.
                    if (info.Animate)
                    {
                        clipInfoValues.InClip = info.FloatEnd;
                    }
                    else
                    {
                        clipInfoValues.InClip = info.ValueFloat;
                    }
                    if (info.OverrideEnd)
                    {
                        if (info.Animate)
                        {
                            clipInfoValues.After = info.FloatEnd;
                        }
                        else
                        {
                            clipInfoValues.After = info.ValueFloat;
                        }
                    }
                    if (info.OverrideStart)
                    {
                        if (info.Animate)
                        {
                            clipInfoValues.Before = info.FloatStart;
                        }
                        else
                        {
                            clipInfoValues.Before = info.ValueFloat;
                        }
                    }
                    if (clipInfoValues.IsAllSet())
                    {
                        return clipInfoValues;
                    }
                }
            }

            // Later clips, nearest first. An OverrideStart entry supplies its start value
            // (FloatStart when animated), and an entry without it supplies the manager's start
            // value.
            if ((clipIndex + 1) < InfoMaterials.Count)
            {
                for (int clipToSearchIndex = clipIndex + 1; clipToSearchIndex < InfoMaterials.Count; clipToSearchIndex++)
                {
                    foreach (var info in InfoMaterials[clipToSearchIndex][rendererIndex][materialIndex])
                    {
                        if (info.Type == MaterialClipValueInfo.ClipType.SetFloat && materialIndex == info.Index && info.PropertyName == propertyName)
                        {
                            if (info.OverrideStart)
                            {
                                // Before and in-clip are filled only while in-clip is open. A clip
                                // that set its own value keeps it, and its before part waits for
                                // earlier clips.
                                if (!clipInfoValues.IsInClipSet)
                                {
                                    if (!clipInfoValues.IsBeforeSet)
                                    {
                                        if (info.Animate)
                                        {
                                            clipInfoValues.Before = info.FloatStart;
                                        }
                                        else
                                        {
                                            clipInfoValues.Before = info.ValueFloat;
                                        }
                                    }
                                    if (!clipInfoValues.IsInClipSet)
                                    {
                                        if (info.Animate)
                                        {
                                            clipInfoValues.InClip = info.FloatStart;
                                        }
                                        else
                                        {
                                            clipInfoValues.InClip = info.ValueFloat;
                                        }
                                    }
                                }
                                if (!clipInfoValues.IsAfterSet)
                                {
                                    if (info.Animate)
                                    {
                                        clipInfoValues.After = info.FloatStart;
                                    }
                                    else
                                    {
                                        clipInfoValues.After = info.ValueFloat;
                                    }
                                }
                            }
                            else
                            {
                                if (!clipInfoValues.IsInClipSet)
                                {
                                    if (!clipInfoValues.IsBeforeSet)
                                    {
                                        clipInfoValues.Before = startValue;
                                    }
                                    if (!clipInfoValues.IsInClipSet)
                                    {
                                        clipInfoValues.InClip = startValue;
                                    }
                                }
                                if (!clipInfoValues.IsAfterSet)
                                {
                                    clipInfoValues.After = startValue;
                                }
                            }
                        }
                        // Checked after every entry, so the first matching entry that completes
                        // the set ends the search, even within one clip.
                        if (clipInfoValues.IsAllSet())
                        {
                            return clipInfoValues;
                        }
                    }
                }
            }
            // Earlier clips, nearest first. An OverrideEnd entry carries its end value (FloatEnd
            // when animated) forward into the open parts.
            if (clipIndex > 0)
            {
                for (int clipToSearchIndex = clipIndex - 1; clipToSearchIndex >= 0; clipToSearchIndex--)
                {
                    foreach (var info in InfoMaterials[clipToSearchIndex][rendererIndex][materialIndex])
                    {
                        if (info.Type == MaterialClipValueInfo.ClipType.SetFloat && materialIndex == info.Index && info.PropertyName == propertyName)
                        {
                            if (info.OverrideEnd)
                            {
                                if (!clipInfoValues.IsBeforeSet)
                                {
                                    if (info.Animate)
                                    {
                                        clipInfoValues.Before = info.FloatEnd;
                                    }
                                    else
                                    {
                                        clipInfoValues.Before = info.ValueFloat;
                                    }
                                }
                                // As in the colour version, the in-clip and after parts are filled
                                // only while in-clip is open.
                                if (!clipInfoValues.IsInClipSet)
                                {
                                    if (!clipInfoValues.IsInClipSet)
                                    {
                                        if (info.Animate)
                                        {
                                            clipInfoValues.InClip = info.FloatEnd;
                                        }
                                        else
                                        {
                                            clipInfoValues.InClip = info.ValueFloat;
                                        }
                                    }
                                    if (!clipInfoValues.IsAfterSet)
                                    {
                                        if (info.Animate)
                                        {
                                            clipInfoValues.After = info.FloatEnd;
                                        }
                                        else
                                        {
                                            clipInfoValues.After = info.ValueFloat;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A matching earlier entry without OverrideEnd does not carry
                                // forward; its open parts take the manager's start value.
                                if (!clipInfoValues.IsBeforeSet)
                                {
                                    clipInfoValues.Before = startValue;
                                }
                                if (!clipInfoValues.IsInClipSet)
                                {
                                    if (!clipInfoValues.IsInClipSet)
                                    {
                                        clipInfoValues.InClip = startValue;
                                    }
                                    if (!clipInfoValues.IsAfterSet)
                                    {
                                        clipInfoValues.After = startValue;
                                    }
                                }
                            }

                        }
                        if (clipInfoValues.IsAllSet())
                        {
                            return clipInfoValues;
                        }
                    }
                }
            }
            // Remaining open parts take the manager's start value, so every part ends up filled.
            if (!clipInfoValues.IsBeforeSet)
            {
                clipInfoValues.Before = startValue;
            }
            if (!clipInfoValues.IsInClipSet)
            {
                clipInfoValues.InClip = startValue;
            }
            if (!clipInfoValues.IsAfterSet)
            {
                clipInfoValues.After = startValue;
            }
            return clipInfoValues;
        }

        /// <summary>
        /// Same rules and search order as CacheClipFloatValue, applied to Vector4 properties.
        /// Vector4Start, Vector4End and ValueVector4 take the place of the float fields.
        /// </summary>
        ClipData<Vector4> CacheClipVector4Value(int rendererIndex, int materialIndex, int clipIndex, string propertyName)
        {
            // The fallback, read from the Vector4 manager.
            Vector4 startValue = StartValueManagerVector4.GetValue(rendererIndex, materialIndex, propertyName);
            ClipData<Vector4> clipInfoValues = new ClipData<Vector4>();
            foreach (var info in InfoMaterials[clipIndex][rendererIndex][materialIndex])
            {
                if (info.Type == MaterialClipValueInfo.ClipType.SetVector4 && materialIndex == info.Index && info.PropertyName == propertyName)
                {
                    // Animated entries supply their end vector for the in-clip part.
                    if (info.Animate)
                    {
                        clipInfoValues.InClip = info.Vector4End;
                    }
                    else
                    {
                        clipInfoValues.InClip = info.ValueVector4;
                    }
                    if (info.OverrideEnd)
                    {
                        if (info.Animate)
                        {
                            clipInfoValues.After = info.Vector4End;
                        }
                        else
                        {
                            clipInfoValues.After = info.ValueVector4;
                        }
                    }
                    if (info.OverrideStart)
                    {
                        if (info.Animate)
                        {
                            clipInfoValues.Before = info.Vector4Start;
                        }
                        else
                        {
                           clipInfoValues.Before = info.ValueVector4;
                        }
                    }
                    if (clipInfoValues.IsAllSet())
                    {
                        return clipInfoValues;
                    }
                }
            }

            // Later clips, nearest first. The checks below mirror the float version branch for
            // branch.
            if ((clipIndex + 1) < InfoMaterials.Count)
            {
                for (int clipToSearchIndex = clipIndex + 1; clipToSearchIndex < InfoMaterials.Count; clipToSearchIndex++)
                {
                    foreach (var info in InfoMaterials[clipToSearchIndex][rendererIndex][materialIndex])
                    {
                        if (info.Type == MaterialClipValueInfo.ClipType.SetVector4 && materialIndex == info.Index && info.PropertyName == propertyName)
                        {
                            if (info.OverrideStart)
                            {
                                if (!clipInfoValues.IsInClipSet)
                                {
                                    if (!clipInfoValues.IsBeforeSet)
                                    {
                                        if (info.Animate)
                                        {
                                            clipInfoValues.Before = info.Vector4Start;
                                        }
                                        else
                                        {
                                            clipInfoValues.Before = info.ValueVector4;
                                        }
                                    }
                                    if (!clipInfoValues.IsInClipSet)
                                    {
                                        if (info.Animate)
                                        {
                                            clipInfoValues.InClip = info.Vector4Start;
                                        }
                                        else
                                        {
                                            clipInfoValues.InClip = info.ValueVector4;
                                        }
                                    }
                                }
                                if (!clipInfoValues.IsAfterSet)
                                {
                                    if (info.Animate)
                                    {
                                        clipInfoValues.After = info.Vector4Start;
                                    }
                                    else
                                    {
                                        clipInfoValues.After = info.ValueVector4;
                                    }
                                }
                            }
                            else
                            {
                                if (!clipInfoValues.IsInClipSet)
                                {
                                    if (!clipInfoValues.IsBeforeSet)
                                    {
                                        clipInfoValues.Before = startValue;
                                    }
                                    if (!clipInfoValues.IsInClipSet)
                                    {
                                        clipInfoValues.InClip = startValue;
                                    }
                                }
                                if (!clipInfoValues.IsAfterSet)
                                {
                                    clipInfoValues.After = startValue;
                                }
                            }
                        }
                        if (clipInfoValues.IsAllSet())
                        {
                            return clipInfoValues;
                        }
                    }
                }
            }
            // Earlier clips, nearest first. An OverrideEnd entry carries Vector4End or
            // ValueVector4 forward.
            if (clipIndex > 0)
            {
                for (int clipToSearchIndex = clipIndex - 1; clipToSearchIndex >= 0; clipToSearchIndex--)
                {
                    foreach (var info in InfoMaterials[clipToSearchIndex][rendererIndex][materialIndex])
                    {
                        if (info.Type == MaterialClipValueInfo.ClipType.SetVector4 && materialIndex == info.Index && info.PropertyName == propertyName)
                        {
                            if (info.OverrideEnd)
                            {
                                if (!clipInfoValues.IsBeforeSet)
                                {
                                    if (info.Animate)
                                    {
                                        clipInfoValues.Before = info.Vector4End;
                                    }
                                    else
                                    {
                                        clipInfoValues.Before = info.ValueVector4;
                                    }
                                }
                                if (!clipInfoValues.IsInClipSet)
                                {
                                    if (!clipInfoValues.IsInClipSet)
                                    {
                                        if (info.Animate)
                                        {
                                            clipInfoValues.InClip = info.Vector4End;
                                        }
                                        else
                                        {
                                            clipInfoValues.InClip = info.ValueVector4;
                                        }
                                    }
                                    if (!clipInfoValues.IsAfterSet)
                                    {
                                        if (info.Animate)
                                        {
                                            clipInfoValues.After = info.Vector4End;
                                        }
                                        else
                                        {
                                            clipInfoValues.After = info.ValueVector4;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (!clipInfoValues.IsBeforeSet)
                                {
                                    clipInfoValues.Before = startValue;
                                }
                                if (!clipInfoValues.IsInClipSet)
                                {
                                    if (!clipInfoValues.IsInClipSet)
                                    {
                                        clipInfoValues.InClip = startValue;
                                    }
                                    if (!clipInfoValues.IsAfterSet)
                                    {
                                        clipInfoValues.After = startValue;
                                    }
                                }
                            }

                        }
                        if (clipInfoValues.IsAllSet())
                        {
                            return clipInfoValues;
                        }
                    }
                }
            }
            // Open parts take the manager's start vector.
            if (!clipInfoValues.IsBeforeSet)
            {
                clipInfoValues.Before = startValue;
            }
            if (!clipInfoValues.IsInClipSet)
            {
                clipInfoValues.InClip = startValue;
            }
            if (!clipInfoValues.IsAfterSet)
            {
                clipInfoValues.After = startValue;
            }
            return clipInfoValues;
        }

        /// <summary>
        /// Works out the material in a slot before, during and after a clip. Entries are matched by
        /// type and slot only, with no property name, and other clips count only when their
        /// overrides reach this clip. There is no start-value fallback, so parts no clip fills stay
        /// unset in the returned set.
        /// </summary>
        ClipData<Material> CacheClipMaterialValue(int rendererIndex, int materialIndex, int clipIndex)
        {
            ClipData<Material> clipInfoValues = new ClipData<Material>();
            foreach (var info in InfoMaterials[clipIndex][rendererIndex][materialIndex])
            {
                // A material entry sets the in-clip material, and with its override flags also the
                // after and before materials.
                if (info.Type == MaterialClipValueInfo.ClipType.SetMaterial && materialIndex == info.Index)
                {
                    clipInfoValues.InClip = info.ValueMaterial;
                    if (info.OverrideEnd)
                    {
                        clipInfoValues.After = info.ValueMaterial;
                    }
                    if (info.OverrideStart)
                    {
                        clipInfoValues.Before = info.ValueMaterial;
                    }
                    if (clipInfoValues.IsAllSet())
                    {
                        return clipInfoValues;
                    }
                }
            }

            if ((clipIndex + 1) < InfoMaterials.Count)
            {
                for (int clipToSearchIndex = clipIndex + 1; clipToSearchIndex < InfoMaterials.Count; clipToSearchIndex++)
                {
                    foreach (var info in InfoMaterials[clipToSearchIndex][rendererIndex][materialIndex])
                    {
                        // OverrideStart is part of the match, so later entries without it are
                        // passed over and do not stop the search.
                        if (info.Type == MaterialClipValueInfo.ClipType.SetMaterial && materialIndex == info.Index && info.OverrideStart)
                        {
                            if (!clipInfoValues.IsInClipSet)
                            {
                                if (!clipInfoValues.IsBeforeSet)
                                {
                                    clipInfoValues.Before = info.ValueMaterial;
                                }
                                if (!clipInfoValues.IsInClipSet)
                                {
                                    clipInfoValues.InClip = info.ValueMaterial;
                                }
                            }
                            if (!clipInfoValues.IsAfterSet)
                            {
                                clipInfoValues.After = info.ValueMaterial;
                            }
                            // Checked only after a matching entry.
                            if (clipInfoValues.IsAllSet())
                            {
                                return clipInfoValues;
                            }
                        }
                    }
                }
            }

            if (clipIndex > 0)
            {
                for (int clipToSearchIndex = clipIndex - 1; clipToSearchIndex >= 0; clipToSearchIndex--)
                {
                    foreach (var info in InfoMaterials[clipToSearchIndex][rendererIndex][materialIndex])
                    {
                        // Only earlier entries with OverrideEnd count. They fill an open before
                        // material, and fill in-clip and after only while in-clip is open.
                        if (info.Type == MaterialClipValueInfo.ClipType.SetMaterial && materialIndex == info.Index && info.OverrideEnd)
                        {
                            if (!clipInfoValues.IsBeforeSet)
                            {
                                clipInfoValues.Before = info.ValueMaterial;
                            }
                            if (!clipInfoValues.IsInClipSet)
                            {
                                if (!clipInfoValues.IsInClipSet)
                                {
                                    clipInfoValues.InClip = info.ValueMaterial;
                                }
                                if (!clipInfoValues.IsAfterSet)
                                {
                                    clipInfoValues.After = info.ValueMaterial;
                                }
                            }
                            if (clipInfoValues.IsAllSet())
                            {
                                return clipInfoValues;
                            }
                        }
                    }
                }
            }
            // May return with parts unset, for example when no clip sets a material for this slot;
            // the Is*Set flags tell which parts were found.
            return clipInfoValues;
        }

        /// <summary>
        /// Matches neighbours the way the material version does, requiring the override flag for
        /// other clips. It is keyed by property name, though, and at the end it falls back to the
        /// texture manager's start value for open parts.
        /// </summary>
        ClipData<Texture> CacheClipTextureValue(int rendererIndex, int materialIndex, int clipIndex, string propertyName)
        {
            // The fallback texture for this property, read from the texture manager.
            Texture startValue = StartValueManagerTexture.GetValue(rendererIndex, materialIndex, propertyName);
            ClipData<Texture> clipInfoValues = new ClipData<Texture>();
            foreach (var info in InfoMaterials[clipIndex][rendererIndex][materialIndex])
            {
                if (info.Type == MaterialClipValueInfo.ClipType.SetTexture && materialIndex == info.Index && info.PropertyName == propertyName)
                {
                    // The own clip's texture sets in-clip, and with the override flags also after
                    // and before.
                    clipInfoValues.InClip = info.ValueTexture;
                    if (info.OverrideEnd)
                    {
                        clipInfoValues.After = info.ValueTexture;
                    }
                    if (info.OverrideStart)
                    {
                        clipInfoValues.Before = info.ValueTexture;
                    }
                    if (clipInfoValues.IsAllSet())
                    {
                        return clipInfoValues;
                    }
                }
            }

            if ((clipIndex + 1) < InfoMaterials.Count)
            {
                for (int clipToSearchIndex = clipIndex + 1; clipToSearchIndex < InfoMaterials.Count; clipToSearchIndex++)
                {
                    foreach (var info in InfoMaterials[clipToSearchIndex][rendererIndex][materialIndex])
                    {
                        // Only matching entries with OverrideStart count. There is no fallback
                        // branch, so a matching entry without it does not stop the search as it
                        // does for colours, floats and vectors.
                        if (info.Type == MaterialClipValueInfo.ClipType.SetTexture && materialIndex == info.Index && info.PropertyName == propertyName && info.OverrideStart)
                        {
                            if (!clipInfoValues.IsInClipSet)
                            {
                                if (!clipInfoValues.IsBeforeSet)
                                {
                                    clipInfoValues.Before = info.ValueTexture;
                                }
                                if (!clipInfoValues.IsInClipSet)
                                {
                                    clipInfoValues.InClip = info.ValueTexture;
                                }
                            }
                            if (!clipInfoValues.IsAfterSet)
                            {
                                clipInfoValues.After = info.ValueTexture;
                            }
                            if (clipInfoValues.IsAllSet())
                            {
                                return clipInfoValues;
                            }
                        }
                    }
                }
            }

            // Earlier clips, nearest first. Only OverrideEnd entries count, and they carry their
            // texture forward.
            if (clipIndex > 0)
            {
                for (int clipToSearchIndex = clipIndex - 1; clipToSearchIndex >= 0; clipToSearchIndex--)
                {
                    foreach (var info in InfoMaterials[clipToSearchIndex][rendererIndex][materialIndex])
                    {
                        if (info.Type == MaterialClipValueInfo.ClipType.SetTexture && materialIndex == info.Index && info.PropertyName == propertyName && info.OverrideEnd)
                        {
                            if (!clipInfoValues.IsBeforeSet)
                            {
                                clipInfoValues.Before = info.ValueTexture;
                            }
                            // In-clip and after are set only while in-clip is still open.
                            if (!clipInfoValues.IsInClipSet)
                            {
                                if (!clipInfoValues.IsInClipSet)
                                {
                                    clipInfoValues.InClip = info.ValueTexture;
                                }
                                if (!clipInfoValues.IsAfterSet)
                                {
                                    clipInfoValues.After = info.ValueTexture;
                                }
                            }
                            if (clipInfoValues.IsAllSet())
                            {
                                return clipInfoValues;
                            }
                        }
                    }
                }
            }
            // Open parts take the start texture, so every part ends up filled.
            if (!clipInfoValues.IsBeforeSet)
            {
                clipInfoValues.Before = startValue;
            }
            if (!clipInfoValues.IsInClipSet)
            {
                clipInfoValues.InClip = startValue;
            }
            if (!clipInfoValues.IsAfterSet)
            {
                clipInfoValues.After = startValue;
            }
            return clipInfoValues;
        }
    }
}
