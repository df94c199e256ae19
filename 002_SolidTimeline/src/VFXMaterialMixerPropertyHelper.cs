/*
 * Works out, for each clip index and property name, a ClipData holding a Before, an InClip and an
 * After value for a VisualEffect property. It draws these from per-clip lists of
 * MaterialClipValueInfo, from neighbouring clips and from baseline dictionaries, one per value
 * type. Initialize creates the clip lists and result caches, and ResetValues replaces the
 * baselines and caches. MergeInfosWithMultiMaterialProperties gives each clip's list the
 * properties named in other clips, taking values from neighbours' override entries or from the
 * effect's current values. The GetClip…Value methods compute a result once through the matching
 * Cache… method, which checks the clip's own entries, then later clips, then earlier ones, and
 * falls back to the baseline.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.VFX;

namespace Solid.Timeline {
    /// <summary>
    /// Only MergeInfosWithMultiMaterialProperties reads a VisualEffect. All other state lives in
    /// the collections below, and callers can replace any of them through the public properties.
    /// </summary>
    public class VFXMaterialMixerPropertyHelper {
        /// <summary>
        /// Baseline float value per property name. Each Cache method indexes its own baseline
        /// dictionary by the requested name before reading any clip, so a name missing here throws
        /// KeyNotFoundException even when a clip defines that property.
        /// </summary>
        private Dictionary<string, float> startValuesFloat;
        /// <summary>
        /// These play the same role as startValuesFloat for the Vector4, Vector3, Vector2, Color
        /// and Texture variants. Each Cache method reads only the dictionary of its own type and
        /// uses it for every slot no clip supplies.
        /// </summary>
        private Dictionary<string, Vector4> startValuesVector4;
        private Dictionary<string, Vector3> startValuesVector3;
        private Dictionary<string, Vector2> startValuesVector2;
        private Dictionary<string, Color> startValuesColor;
        private Dictionary<string, Texture> startValuesTexture;
        /// <summary>
        /// The outer index is the clip index given to the GetClip methods, and each inner list
        /// holds that clip's property entries. The Cache methods match entries by Type and
        /// PropertyName, so when one clip holds two matching entries, list order decides which one
        /// wins.
        /// </summary>
        private List<List<MaterialClipValueInfo>> infoMaterials;
        /// <summary>
        /// Result caches are keyed first by clip index and then by property name. The GetClip
        /// methods add entries lazily and never update them in place; they go away only when
        /// Initialize or ResetValues assigns new dictionaries.
        /// </summary>
        private Dictionary<int, Dictionary<string, ClipData<Color>>> clipColorValues;
        private Dictionary<int, Dictionary<string, ClipData<float>>> clipFloatValues;
        private Dictionary<int, Dictionary<string, ClipData<Vector4>>> clipVector4Values;
        private Dictionary<int, Dictionary<string, ClipData<Vector3>>> clipVector3Values;
        private Dictionary<int, Dictionary<string, ClipData<Vector2>>> clipVector2Values;
        private Dictionary<int, Dictionary<string, ClipData<Texture>>> clipTextureValues;
        /// <summary>
        /// The setter swaps the whole list without touching the result caches. Results computed
        /// from the old lists are returned until ResetValues or Initialize runs.
        /// </summary>
        public List<List<MaterialClipValueInfo>> InfoMaterials {
            get { return infoMaterials; }
            set { infoMaterials = value; }
        }
        /// <summary>
        /// After ResetValues these getters hand out empty dictionaries. Callers must fill them for
        /// every name they later ask a GetClip method about.
        /// </summary>
        public Dictionary<string, float> StartValuesFloat {
            get { return startValuesFloat; }
            set { startValuesFloat = value; }
        }
        public Dictionary<string, Vector4> StartValuesVector4 {
            get { return startValuesVector4; }
            set { startValuesVector4 = value; }
        }
        public Dictionary<string, Vector3> StartValuesVector3 {
            get { return startValuesVector3; }
            set { startValuesVector3 = value; }
        }
        public Dictionary<string, Vector2> StartValuesVector2 {
            get { return startValuesVector2; }
            set { startValuesVector2 = value; }
        }
        public Dictionary<string, Color> StartValuesColor {
            get { return startValuesColor; }
            set { startValuesColor = value; }
        }
        public Dictionary<string, Texture> StartValuesTexture {
            get { return startValuesTexture; }
            set { startValuesTexture = value; }
        }
        /// <summary>
        /// The GetClip methods go through these accessors rather than the fields, so a dictionary
        /// assigned here becomes the live cache, including any entries it already holds.
        /// </summary>
        public Dictionary<int, Dictionary<string, ClipData<Color>>> ClipColorValues {
            get { return clipColorValues; }
            set { clipColorValues = value; }
        }
        public Dictionary<int, Dictionary<string, ClipData<float>>> ClipFloatValues {
            get { return clipFloatValues; }
            set { clipFloatValues = value; }
        }
        public Dictionary<int, Dictionary<string, ClipData<Vector4>>> ClipVector4Values {
            get { return clipVector4Values; }
            set { clipVector4Values = value; }
        }
        public Dictionary<int, Dictionary<string, ClipData<Vector3>>> ClipVector3Values {
            get { return clipVector3Values; }
            set { clipVector3Values = value; }
        }
        public Dictionary<int, Dictionary<string, ClipData<Vector2>>> ClipVector2Values {
            get { return clipVector2Values; }
            set { clipVector2Values = value; }
        }
        public Dictionary<int, Dictionary<string, ClipData<Texture>>> ClipTextureValues {
            get { return clipTextureValues; }
            set { clipTextureValues = value; }
        }

        /// <summary>
        /// Creates the clip list and all six caches but not the baseline dictionaries. A fresh
        /// instance therefore also needs ResetValues, or assigned dictionaries, before a GetClip
        /// call can read a baseline. Calling it again drops every clip entry and cached result.
        /// </summary>
        public void Initialize() {
            InfoMaterials = new List<List<MaterialClipValueInfo>>();
            ClipColorValues = new Dictionary<int, Dictionary<string, ClipData<Color>>>();
            ClipFloatValues = new Dictionary<int, Dictionary<string, ClipData<float>>>();
            ClipVector4Values = new Dictionary<int, Dictionary<string, ClipData<Vector4>>>();
            ClipVector3Values = new Dictionary<int, Dictionary<string, ClipData<Vector3>>>();
            ClipVector2Values = new Dictionary<int, Dictionary<string, ClipData<Vector2>>>();
            ClipTextureValues = new Dictionary<int, Dictionary<string, ClipData<Texture>>>();
        }
        
        /// <summary>
        /// Empties the baselines and caches but keeps InfoMaterials. The clip lists survive, and
        /// every ClipData is recomputed on its next request against whatever baselines are filled
        /// in afterwards.
        /// </summary>
        public void ResetValues() {
            startValuesColor = new Dictionary<string, Color>();
            startValuesFloat = new Dictionary<string, float>();
            startValuesVector4 = new Dictionary<string, Vector4>();
            startValuesVector3 = new Dictionary<string, Vector3>();
            startValuesVector2 = new Dictionary<string, Vector2>();
            startValuesTexture = new Dictionary<string, Texture>();
            ClipColorValues = new Dictionary<int, Dictionary<string, ClipData<Color>>>();
            ClipFloatValues = new Dictionary<int, Dictionary<string, ClipData<float>>>();
            ClipVector4Values = new Dictionary<int, Dictionary<string, ClipData<Vector4>>>();
            ClipVector3Values = new Dictionary<int, Dictionary<string, ClipData<Vector3>>>();
            ClipVector2Values = new Dictionary<int, Dictionary<string, ClipData<Vector2>>>();
            ClipTextureValues = new Dictionary<int, Dictionary<string, ClipData<Texture>>>();
        }

        /// <summary>
        /// Gives every clip's list an entry for each name found in another clip. For a name missing
        /// from clip i, the nearest earlier clip with OverrideEnd wins first, then the nearest
        /// later clip with OverrideStart, then the effect's current value. Example with three
        /// clips: clip 0 has "_Size" with OverrideEnd and clip 2 has "_Tint" with OverrideStart.
        /// Clip 1 gains both, clip 0 gains "_Tint" and clip 2 gains "_Size". Names are compared by
        /// PropertyName only, so an entry of another Type with the same name blocks the addition.
        /// </summary>
        public void MergeInfosWithMultiMaterialProperties(VisualEffect startValues) {
            // Builds new lists holding the same entries. Additions are checked against the growing
            // copy while the scans below read only the other clips' original lists, so an entry
            // brought in from a neighbour is never passed on to a third clip.
            List<List<MaterialClipValueInfo>> tempInfoMaterials = new List<List<MaterialClipValueInfo>>();
            for(int i = 0; i < InfoMaterials.Count; i ++) {
                tempInfoMaterials.Add(new List<MaterialClipValueInfo>());
                for(int j = 0; j < InfoMaterials[i].Count; j ++) {
                    tempInfoMaterials[i].Add(InfoMaterials[i][j]);
                }
            }
            for(int i = 0; i < tempInfoMaterials.Count; i ++) {
                // Earlier clips are walked from i - 1 down to 0, and the first copy added blocks
                // later ones. The nearest earlier OverrideEnd entry therefore beats more distant
                // ones.
                if (i > 0) {
                    for (int j = i - 1; j >= 0; j --) {
                        foreach (var item in InfoMaterials[j]) {
                            if (tempInfoMaterials[i].Where(x => x.PropertyName == item.PropertyName).FirstOrDefault() == null && item.OverrideEnd) {
                                // false makes GetMultiClipValueInfo take the end of an animated
                                // range, the value the earlier clip finishes on.
                                tempInfoMaterials[i].Add(GetMultiClipValueInfo(item, false));
                            }
                        }
                    }
                }
                // This pass runs after the earlier-clip pass. For a name both sides could supply,
                // an earlier clip's OverrideEnd entry takes precedence over a later clip's
                // OverrideStart entry.
                if (i + 1 < tempInfoMaterials.Count) {
                    for (int j = i + 1; j < InfoMaterials.Count; j ++) {
                        foreach (var item in InfoMaterials[j]) {
                            if (tempInfoMaterials[i].Where(x => x.PropertyName == item.PropertyName).FirstOrDefault() == null && item.OverrideStart) {
                                // true takes the start of an animated range, the value the later
                                // clip opens with.
                                tempInfoMaterials[i].Add(GetMultiClipValueInfo(item, true));
                            }
                        }
                    }
                }
            }

            // This pass covers names no neighbour overrides: any name from another clip that is
            // still absent gets the VisualEffect's current value.
            for (int i = 0; i < tempInfoMaterials.Count; i ++) {
                for (int j = 0; j < InfoMaterials.Count; j++) {
                    if (j != i) {
                        foreach (var item in InfoMaterials[j]) {
                            // SetMaterial entries are skipped here because GetStartValueInfo has
                            // no branch that reads a value for them.
                            if (tempInfoMaterials[i].Where(x => x.PropertyName == item.PropertyName).FirstOrDefault() == null && item.Type != MaterialClipValueInfo.ClipType.SetMaterial) {
                                tempInfoMaterials[i].Add(GetStartValueInfo(item, startValues));
                            }
                        }
                    }
                }
            }

            // Replaces the lists wholesale. Caches filled before this call are not cleared and
            // keep returning their old results.
            InfoMaterials = tempInfoMaterials;
        }

        /// <summary>
        /// Builds an entry from the effect's current exposed value. Only PropertyName, Type and the
        /// matching value field are assigned, so the override and animation flags keep whatever a
        /// new MaterialClipValueInfo starts with.
        /// </summary>
        private MaterialClipValueInfo GetStartValueInfo(MaterialClipValueInfo info, VisualEffect effect) {
            MaterialClipValueInfo newInfo = new MaterialClipValueInfo();
            newInfo.PropertyName = info.PropertyName;
            newInfo.Type = info.Type;
            // A Type with no case here returns with only the name and type copied.
            switch(info.Type) {
                case MaterialClipValueInfo.ClipType.SetTexture:
                    // The explicit cast requires the exposed texture to be a Texture2D or null;
                    // any other texture type throws InvalidCastException.
                    newInfo.ValueTexture = (Texture2D)effect.GetTexture(info.PropertyName);
                    break;
                case MaterialClipValueInfo.ClipType.SetFloat:
                    newInfo.ValueFloat = effect.GetFloat(info.PropertyName);
                    break;
                case MaterialClipValueInfo.ClipType.SetColor:
                    // A colour is read as a Vector4 and stored through Unity's implicit
                    // Vector4-to-Color conversion. ValueColorHDR is left unassigned.
                    newInfo.ValueColorNormal = effect.GetVector4(info.PropertyName);
                    break;
                case MaterialClipValueInfo.ClipType.SetVector4:
                    newInfo.ValueVector4 = effect.GetVector4(info.PropertyName);
                    break;
                case MaterialClipValueInfo.ClipType.SetVector3:
                    newInfo.ValueVector3 = effect.GetVector3(info.PropertyName);
                    break;
                case MaterialClipValueInfo.ClipType.SetVector2 :
                    newInfo.ValueVector2 = effect.GetVector2(info.PropertyName);
                    break;
            }
            return newInfo;
        }

        /// <summary>
        /// Flattens a neighbour's entry into a copy with a single value. The override flags are
        /// copied but Animate is not, and the chosen value always lands in the value fields.
        /// startValue true selects the start of an animated range, for an entry from a later clip;
        /// false selects the end, for an earlier clip. A non-animated entry gives its constant
        /// either way.
        /// </summary>
        private MaterialClipValueInfo GetMultiClipValueInfo(MaterialClipValueInfo info, bool startValue) {
            MaterialClipValueInfo newInfo = new MaterialClipValueInfo();
            newInfo.PropertyName = info.PropertyName;
            newInfo.Type = info.Type;
            newInfo.OverrideEnd = info.OverrideEnd;
            newInfo.OverrideStart = info.OverrideStart;
            switch(info.Type) {
                case MaterialClipValueInfo.ClipType.SetTexture:
                    // Textures have no range, so ValueTexture is used whatever startValue says.
                    newInfo.ValueTexture = info.ValueTexture;
                    break;
                case MaterialClipValueInfo.ClipType.SetFloat:
                    // Example: an animated entry with FloatStart 0 and FloatEnd 10 yields
                    // ValueFloat 0 when startValue is true and 10 when it is false.
                    if (info.Animate && startValue) {
                        newInfo.ValueFloat = info.FloatStart;
                    } else if (info.Animate) {
                        newInfo.ValueFloat = info.FloatEnd;
                    } else {
                        newInfo.ValueFloat = info.ValueFloat;
                    }
                    break;
                case MaterialClipValueInfo.ClipType.SetColor:
                    // The normal and HDR colours are always taken from the same side of the range.
                    if (info.Animate && startValue) {
                        newInfo.ValueColorNormal = info.ColorStartNormal;
                        newInfo.ValueColorHDR = info.ColorStartHDR;
                    } else if (info.Animate) {
                        newInfo.ValueColorNormal = info.ColorEndNormal;
                        newInfo.ValueColorHDR = info.ColorEndHDR;
                    } else {
                        newInfo.ValueColorNormal = info.ValueColorNormal;
                        newInfo.ValueColorHDR = info.ValueColorHDR;
                    }
                    break;
                // The vector cases follow the float rule: the start or end of the range when
                // animated, the constant otherwise.
                case MaterialClipValueInfo.ClipType.SetVector4:
                    if (info.Animate && startValue) {
                        newInfo.ValueVector4 = info.Vector4Start;
                    } else if (info.Animate) {
                        newInfo.ValueVector4 = info.Vector4End;
                    } else {
                        newInfo.ValueVector4 = info.ValueVector4;
                    }
                    break;
                case MaterialClipValueInfo.ClipType.SetVector3:
                    if (info.Animate && startValue) {
                        newInfo.ValueVector3 = info.Vector3Start;
                    } else if (info.Animate) {
                        newInfo.ValueVector3 = info.Vector3End;
                    } else {
                        newInfo.ValueVector3 = info.ValueVector3;
                    }
                    break;
                case MaterialClipValueInfo.ClipType.SetVector2:
                    if (info.Animate && startValue) {
                        newInfo.ValueVector2 = info.Vector2Start;
                    } else if (info.Animate) {
                        newInfo.ValueVector2 = info.Vector2End;
                    } else {
                        newInfo.ValueVector2 = info.ValueVector2;
                    }
                    break;
            }
            return newInfo;
        }

        /// <summary>
        /// Computes and stores the colour result for a clip and name on the first request. Later
        /// requests return the stored entry without reading InfoMaterials or the baselines again. A
        /// missing baseline name or an out-of-range clip index throws inside the Cache call.
        /// </summary>
        public ClipData<Color> GetClipColorValue(int clipIndex, string propertyName) {
            if (!ClipColorValues.ContainsKey(clipIndex)) {
                ClipColorValues.Add(clipIndex, new Dictionary<string, ClipData<Color>>());
                // If the Cache call throws, the empty per-clip dictionary added just above stays.
                // The next request for that clip then takes the second branch.
                ClipColorValues[clipIndex].Add(propertyName, CacheClipColorValue(clipIndex, propertyName));
            } else if(!ClipColorValues[clipIndex].ContainsKey(propertyName)) {
                ClipColorValues[clipIndex].Add(propertyName, CacheClipColorValue(clipIndex, propertyName));
            }
            // Both branches leave the key present, so this lookup cannot miss unless the Cache
            // call threw.
            return ClipColorValues[clipIndex][propertyName];
        }

        /// <summary>
        /// Float version of the lazy pattern, backed by ClipFloatValues. Each clip and name pair is
        /// computed at most once per cache dictionary.
        /// </summary>
        public ClipData<float> GetClipFloatValue(int clipIndex, string propertyName) {
            if (!ClipFloatValues.ContainsKey(clipIndex)) {
                ClipFloatValues.Add(clipIndex, new Dictionary<string, ClipData<float>>());
                ClipFloatValues[clipIndex].Add(propertyName, CacheClipFloatValue(clipIndex, propertyName));
            } else if(!ClipFloatValues[clipIndex].ContainsKey(propertyName)) {
                ClipFloatValues[clipIndex].Add(propertyName, CacheClipFloatValue(clipIndex, propertyName));
            }
            return ClipFloatValues[clipIndex][propertyName];
        }

        /// <summary>
        /// Vector4 version. A result is fixed once computed, so editing an entry in InfoMaterials
        /// later has no effect on it until ClipVector4Values is replaced.
        /// </summary>
        public ClipData<Vector4> GetClipVector4Value(int clipIndex, string propertyName) {
            if (!ClipVector4Values.ContainsKey(clipIndex)) {
                ClipVector4Values.Add(clipIndex, new Dictionary<string, ClipData<Vector4>>());
                ClipVector4Values[clipIndex].Add(propertyName, CacheClipVector4Value(clipIndex, propertyName));
            } else if(!ClipVector4Values[clipIndex].ContainsKey(propertyName)) {
                ClipVector4Values[clipIndex].Add(propertyName, CacheClipVector4Value(clipIndex, propertyName));
            }
            return ClipVector4Values[clipIndex][propertyName];
        }

        /// <summary>
        /// Vector3 version. clipIndex is used as a dictionary key before InfoMaterials is indexed,
        /// so an invalid index first adds an empty per-clip dictionary and then throws in
        /// CacheClipVector3Value.
        /// </summary>
        public ClipData<Vector3> GetClipVector3Value(int clipIndex, string propertyName) {
            if (!ClipVector3Values.ContainsKey(clipIndex)) {
                ClipVector3Values.Add(clipIndex, new Dictionary<string, ClipData<Vector3>>());
                ClipVector3Values[clipIndex].Add(propertyName, CacheClipVector3Value(clipIndex, propertyName));
            } else if(!ClipVector3Values[clipIndex].ContainsKey(propertyName)) {
                ClipVector3Values[clipIndex].Add(propertyName, CacheClipVector3Value(clipIndex, propertyName));
            }
            return ClipVector3Values[clipIndex][propertyName];
        }


        /// <summary>
        /// Vector2 version, backed by ClipVector2Values and CacheClipVector2Value, with the same
        /// first-call computation and later cache hits.
        /// </summary>
        public ClipData<Vector2> GetClipVector2Value(int clipIndex, string propertyName) {
            if (!ClipVector2Values.ContainsKey(clipIndex)) {
                ClipVector2Values.Add(clipIndex, new Dictionary<string, ClipData<Vector2>>());
                ClipVector2Values[clipIndex].Add(propertyName, CacheClipVector2Value(clipIndex, propertyName));
            } else if(!ClipVector2Values[clipIndex].ContainsKey(propertyName)) {
                ClipVector2Values[clipIndex].Add(propertyName, CacheClipVector2Value(clipIndex, propertyName));
            }
            return ClipVector2Values[clipIndex][propertyName];
        }

        /// <summary>
        /// Texture version. A cached result whose slots hold null textures still counts as present
        /// and is not recomputed.
        /// </summary>
        public ClipData<Texture> GetClipTextureValue(int clipIndex, string propertyName) {
            if (!ClipTextureValues.ContainsKey(clipIndex)) {
                ClipTextureValues.Add(clipIndex, new Dictionary<string, ClipData<Texture>>());
                ClipTextureValues[clipIndex].Add(propertyName, CacheClipTextureValue(clipIndex, propertyName));
            } else if (!ClipTextureValues[clipIndex].ContainsKey(propertyName)) {
                ClipTextureValues[clipIndex].Add(propertyName, CacheClipTextureValue(clipIndex, propertyName));
            }
            return ClipTextureValues[clipIndex][propertyName];
        }

        /// <summary>
        /// Fills Before, InClip and After for one colour property in three passes: own clip, later
        /// clips ascending, earlier clips descending. It returns as soon as IsAllSet holds, and
        /// anything still unset at the end takes the baseline. Unlike the numeric versions,
        /// own-clip and earlier-clip values always come from ValueColor, and ColorStart is the only
        /// range value read, for animated entries supplying Before or later-clip values.
        /// </summary>
        private ClipData<Color> CacheClipColorValue(int clipIndex, string propertyName) {
            // The baseline colour fills every slot that no matching entry supplies.
            Color startColor = startValuesColor[propertyName];
            ClipData<Color> newColor = new ClipData<Color>();
            // Each matching entry in the own clip overwrites the slots it sets, so the last
            // duplicate in the list decides. A match always sets InClip; Before and After are set
            // only under the matching override flag.
            foreach(MaterialClipValueInfo info in InfoMaterials[clipIndex]) {
                if(info.Type == MaterialClipValueInfo.ClipType.SetColor && info.PropertyName == propertyName) {
                    newColor.InClip = info.ValueColor;

                    if(info.OverrideEnd) {
                        newColor.After = info.ValueColor;
                    }
                    
                    // OverrideStart lets this clip's own opening value become Before: ColorStart
                    // when animated, ValueColor otherwise.
                    if(info.OverrideStart) {
                        if(info.Animate) {
                            newColor.Before = info.ColorStart;
                        } else {
                            newColor.Before = info.ValueColor;
                        }
                    }

                    // Once IsAllSet holds, the neighbour passes are skipped entirely.
                    if(newColor.IsAllSet()) {
                        return newColor;
                    }
                }
            }

            // Later clips are searched nearest first. A matching entry with OverrideStart supplies
            // its start-side value (ColorStart when animated, ValueColor otherwise); one without
            // it supplies the baseline. After is therefore decided by the nearest later clip that
            // names the property.
            if(clipIndex + 1 < InfoMaterials.Count) {
                for(int i = clipIndex + 1; i < InfoMaterials.Count; i ++) {
                    foreach(MaterialClipValueInfo info in InfoMaterials[i]) {
                        if(info.Type == MaterialClipValueInfo.ClipType.SetColor && info.PropertyName == propertyName) {

                            if(info.OverrideStart) {
                                
                                // Before and InClip come from a later clip only when this clip had
                                // no entry of its own. A clip with its own colour keeps it and
                                // takes only After from the neighbour.
                                if(!newColor.IsInClipSet) {
                                    if(!newColor.IsBeforeSet) {
                                        if(info.Animate) {
                                            newColor.Before = info.ColorStart;
                                        } else {
                                            newColor.Before = info.ValueColor;
                                        }
                                    }
                                    if(!newColor.IsInClipSet) {
                                        if(info.Animate) {
                                            newColor.InClip = info.ColorStart;
                                        } else {
                                            newColor.InClip = info.ValueColor;
                                        }
                                    }
                                }
                                // After is filled only if the own clip's OverrideEnd did not
                                // already set it, so a clip overriding its end keeps its own
                                // colour past the end.
                                if(!newColor.IsAfterSet) {
                                    if(info.Animate) {
                                        newColor.After = info.ColorStart;
                                    } else {
                                        newColor.After = info.ValueColor;
                                    }
                                }

                            } else {

                                // A later entry without OverrideStart fills the same slots as
                                // above, but with the baseline colour instead of the neighbour's
                                // value.
                                if(!newColor.IsInClipSet) {
                                    if(!newColor.IsBeforeSet) {
                                        newColor.Before = startColor;
                                    }
                                    if(!newColor.IsInClipSet) {
                                        newColor.InClip = startColor;
                                    }
                                }
                                if(!newColor.IsAfterSet) {
                                    newColor.After = startColor;
                                }
                            }

                        }

                        // This check runs after every entry in the clip's list, matching or not,
                        // so the search can stop partway through a clip.
                        if(newColor.IsAllSet()) {
                            return newColor;
                        }
                    }
                }
            }

            // Earlier clips are searched nearest first. Before takes the first matching entry's
            // ValueColor if that entry has OverrideEnd, or the baseline if it does not. InClip and
            // After are touched only if every pass so far left InClip empty.
            if(clipIndex > 0) {
                for(int i = clipIndex - 1; i >= 0; i --) {
                    foreach(MaterialClipValueInfo info in InfoMaterials[i]) {
                        if(info.Type == MaterialClipValueInfo.ClipType.SetColor && info.PropertyName == propertyName) {

                            // OverrideEnd on an earlier clip means its ValueColor carries into
                            // this clip.
                            if(info.OverrideEnd) {

                                if(!newColor.IsBeforeSet) {
                                    newColor.Before = info.ValueColor;
                                }

                                // This block runs only when neither this clip nor a later one set
                                // InClip, so a property untouched from this clip onward keeps the
                                // earlier clip's colour through the clip and past it.
                                if(!newColor.IsInClipSet) {
                                    if(!newColor.IsInClipSet) {
                                        newColor.InClip = info.ValueColor;
                                    }
                                    if(!newColor.IsAfterSet) {
                                        newColor.After = info.ValueColor;
                                    }
                                }

                            } else {
                                
                                // Without OverrideEnd, the earlier clip hands over the baseline
                                // instead of its own colour.
                                if(!newColor.IsBeforeSet) {
                                    newColor.Before = startColor;
                                }
                                
                                if(!newColor.IsInClipSet) {
                                    if(!newColor.IsInClipSet) {
                                        newColor.InClip = startColor;
                                    }
                                    if(!newColor.IsAfterSet) {
                                        newColor.After = startColor;
                                    }
                                }
                            }

                        }

                        if(newColor.IsAllSet()) {
                            return newColor;
                        }
                    }
                }
            }

            
            // Any slot no pass supplied takes the baseline. Example: baseline black, clip 1 has a
            // plain red entry, clip 2 has blue with OverrideStart, and clip 0 has no colour entry
            // with OverrideEnd. The result is InClip red, After blue and Before black.
            if(!newColor.IsBeforeSet) {
                newColor.Before = startColor;
            }

            if(!newColor.IsInClipSet) {
                newColor.InClip = startColor;
            }
            
            if(!newColor.IsAfterSet) {
                newColor.After = startColor;
            }
            return newColor;
        }

        /// <summary>
        /// Same three passes as the colour version, but Animate is honoured everywhere. The own
        /// clip uses FloatEnd for InClip and After and FloatStart for Before, later clips give
        /// FloatStart, and earlier clips give FloatEnd.
        /// </summary>
        private ClipData<float> CacheClipFloatValue(int clipIndex, string propertyName) {
            float startValue = startValuesFloat[propertyName];
            ClipData<float> newValue = new ClipData<float>();
            foreach(MaterialClipValueInfo info in InfoMaterials[clipIndex]) {
                if(info.Type == MaterialClipValueInfo.ClipType.SetFloat && info.PropertyName == propertyName) {
                    // An animated entry leaves InClip at the end of its range, so a caller reading
                    // InClip gets the value the clip finishes on.
                    if(info.Animate) {
                        newValue.InClip = info.FloatEnd;
                    } else {
                        newValue.InClip = info.ValueFloat;
                    }

                    // With OverrideEnd, the value the clip finishes on also becomes After.
                    if(info.OverrideEnd) {
                        if(info.Animate) {
                            newValue.After = info.FloatEnd;
                        } else {
                            newValue.After = info.ValueFloat;
                        }
                    }
                    
                    // Before comes from this clip only when it overrides its start, taking
                    // FloatStart for an animated range.
                    if(info.OverrideStart) {
                        if(info.Animate) {
                            newValue.Before = info.FloatStart;
                        } else {
                            newValue.Before = info.ValueFloat;
                        }
                    }

                    if(newValue.IsAllSet()) {
                        return newValue;
                    }
                }
            }

            // Example with baseline 1: clip 1 animates from 3 to 5 with no overrides, and clip 2
            // holds a constant 8 with OverrideStart. The own pass gives InClip 5 and clip 2 sets
            // After 8. With no OverrideEnd entry in clip 0, the fallback sets Before to 1.
            if(clipIndex + 1 < InfoMaterials.Count) {
                for(int i = clipIndex + 1; i < InfoMaterials.Count; i ++) {
                    foreach(MaterialClipValueInfo info in InfoMaterials[i]) {
                        if(info.Type == MaterialClipValueInfo.ClipType.SetFloat && info.PropertyName == propertyName) {

                            if(info.OverrideStart) {
                                
                                // Reached only when the own clip had no float entry, so both
                                // Before and InClip take the later clip's opening value.
                                if(!newValue.IsInClipSet) {
                                    if(!newValue.IsBeforeSet) {
                                        if(info.Animate) {
                                            newValue.Before = info.FloatStart;
                                        } else {
                                            newValue.Before = info.ValueFloat;
                                        }
                                    }
                                    if(!newValue.IsInClipSet) {
                                        if(info.Animate) {
                                            newValue.InClip = info.FloatStart;
                                        } else {
                                            newValue.InClip = info.ValueFloat;
                                        }
                                    }
                                }
                                // After takes the later clip's opening value: FloatStart when
                                // animated, ValueFloat otherwise.
                                if(!newValue.IsAfterSet) {
                                    if(info.Animate) {
                                        newValue.After = info.FloatStart;
                                    } else {
                                        newValue.After = info.ValueFloat;
                                    }
                                }

                            } else {

                                // A later entry without OverrideStart fills After, plus Before and
                                // InClip if this clip had no entry, with the baseline.
                                if(!newValue.IsInClipSet) {
                                    if(!newValue.IsBeforeSet) {
                                        newValue.Before = startValue;
                                    }
                                    if(!newValue.IsInClipSet) {
                                        newValue.InClip = startValue;
                                    }
                                }
                                if(!newValue.IsAfterSet) {
                                    newValue.After = startValue;
                                }
                            }

                        }

                        // A later clip without a matching entry is passed over, so the search
                        // reaches past gaps to more distant clips.
                        if(newValue.IsAllSet()) {
                            return newValue;
                        }
                    }
                }
            }

            // Earlier clips are searched nearest first and use their end-side value (FloatEnd when
            // animated, else ValueFloat), but only if the entry has OverrideEnd.
            if(clipIndex > 0) {
                for(int i = clipIndex - 1; i >= 0; i --) {
                    foreach(MaterialClipValueInfo info in InfoMaterials[i]) {
                        if(info.Type == MaterialClipValueInfo.ClipType.SetFloat && info.PropertyName == propertyName) {

                            if(info.OverrideEnd) {

                                // Before takes the nearest earlier clip's end value unless the own
                                // clip's OverrideStart or a later clip already set it.
                                if(!newValue.IsBeforeSet) {
                                    if(info.Animate) {
                                        newValue.Before = info.FloatEnd;
                                    } else {
                                        newValue.Before = info.ValueFloat;
                                    }
                                }

                                // InClip and After come from an earlier clip only when neither the
                                // own clip nor a later clip supplied InClip.
                                if(!newValue.IsInClipSet) {
                                    if(!newValue.IsInClipSet) {
                                        if(info.Animate) {
                                            newValue.InClip = info.FloatEnd;
                                        } else {
                                            newValue.InClip = info.ValueFloat;
                                        }
                                    }
                                    if(!newValue.IsAfterSet) {
                                        if(info.Animate) {
                                            newValue.After = info.FloatEnd;
                                        } else {
                                            newValue.After = info.ValueFloat;
                                        }
                                    }
                                }

                            } else {
                                
                                // Without OverrideEnd, the earlier clip yields the baseline for
                                // Before and for any still-empty InClip and After.
                                if(!newValue.IsBeforeSet) {
                                    newValue.Before = startValue;
                                }
                                
                                if(!newValue.IsInClipSet) {
                                    if(!newValue.IsInClipSet) {
                                        newValue.InClip = startValue;
                                    }
                                    if(!newValue.IsAfterSet) {
                                        newValue.After = startValue;
                                    }
                                }
                            }

                        }

                        if(newValue.IsAllSet()) {
                            return newValue;
                        }
                    }
                }
            }

            
            // Any slot still empty takes the baseline. With no matching entry in any clip, all
            // three slots equal startValue.
            if(!newValue.IsBeforeSet) {
                newValue.Before = startValue;
            }

            if(!newValue.IsInClipSet) {
                newValue.InClip = startValue;
            }
            
            if(!newValue.IsAfterSet) {
                newValue.After = startValue;
            }
            return newValue;
        }



        /// <summary>
        /// Vector4 resolution, reading Vector4Start, Vector4End and ValueVector4 where the float
        /// version reads FloatStart, FloatEnd and ValueFloat. The passes run in the same order and
        /// obey the same precedence.
        /// </summary>
        private ClipData<Vector4> CacheClipVector4Value(int clipIndex, string propertyName) {
            Vector4 startValue = startValuesVector4[propertyName];
            ClipData<Vector4> newValue = new ClipData<Vector4>();
            // Example with baseline (0,0,0,0): a non-animated own entry (1,1,1,1) with both
            // OverrideStart and OverrideEnd sets all three slots to (1,1,1,1) in this pass.
            foreach(MaterialClipValueInfo info in InfoMaterials[clipIndex]) {
                if(info.Type == MaterialClipValueInfo.ClipType.SetVector4 && info.PropertyName == propertyName) {
                    if(info.Animate) {
                        newValue.InClip = info.Vector4End;
                    } else {
                        newValue.InClip = info.ValueVector4;
                    }

                    if(info.OverrideEnd) {
                        if(info.Animate) {
                            newValue.After = info.Vector4End;
                        } else {
                            newValue.After = info.ValueVector4;
                        }
                    }
                    
                    if(info.OverrideStart) {
                        if(info.Animate) {
                            newValue.Before = info.Vector4Start;
                        } else {
                            newValue.Before = info.ValueVector4;
                        }
                    }

                    if(newValue.IsAllSet()) {
                        return newValue;
                    }
                }
            }

            // Later clips are searched nearest first; an OverrideStart entry gives Vector4Start or
            // ValueVector4, and any other matching entry gives the baseline.
            if(clipIndex + 1 < InfoMaterials.Count) {
                for(int i = clipIndex + 1; i < InfoMaterials.Count; i ++) {
                    foreach(MaterialClipValueInfo info in InfoMaterials[i]) {
                        if(info.Type == MaterialClipValueInfo.ClipType.SetVector4 && info.PropertyName == propertyName) {

                            if(info.OverrideStart) {
                                
                                // Only a clip with no own Vector4 entry for the name takes Before
                                // and InClip from the later clip.
                                if(!newValue.IsInClipSet) {
                                    if(!newValue.IsBeforeSet) {
                                        if(info.Animate) {
                                            newValue.Before = info.Vector4Start;
                                        } else {
                                            newValue.Before = info.ValueVector4;
                                        }
                                    }
                                    if(!newValue.IsInClipSet) {
                                        if(info.Animate) {
                                            newValue.InClip = info.Vector4Start;
                                        } else {
                                            newValue.InClip = info.ValueVector4;
                                        }
                                    }
                                }
                                if(!newValue.IsAfterSet) {
                                    if(info.Animate) {
                                        newValue.After = info.Vector4Start;
                                    } else {
                                        newValue.After = info.ValueVector4;
                                    }
                                }

                            } else {

                                if(!newValue.IsInClipSet) {
                                    if(!newValue.IsBeforeSet) {
                                        newValue.Before = startValue;
                                    }
                                    if(!newValue.IsInClipSet) {
                                        newValue.InClip = startValue;
                                    }
                                }
                                if(!newValue.IsAfterSet) {
                                    newValue.After = startValue;
                                }
                            }

                        }

                        if(newValue.IsAllSet()) {
                            return newValue;
                        }
                    }
                }
            }

            // Earlier clips are searched nearest first; an OverrideEnd entry gives Vector4End or
            // ValueVector4, and any other matching entry gives the baseline.
            if(clipIndex > 0) {
                for(int i = clipIndex - 1; i >= 0; i --) {
                    foreach(MaterialClipValueInfo info in InfoMaterials[i]) {
                        if(info.Type == MaterialClipValueInfo.ClipType.SetVector4 && info.PropertyName == propertyName) {

                            if(info.OverrideEnd) {

                                if(!newValue.IsBeforeSet) {
                                    if(info.Animate) {
                                        newValue.Before = info.Vector4End;
                                    } else {
                                        newValue.Before = info.ValueVector4;
                                    }
                                }

                                // This block runs only while InClip is still unset, which happens
                                // only when no own or later entry supplied it.
                                if(!newValue.IsInClipSet) {
                                    if(!newValue.IsInClipSet) {
                                        if(info.Animate) {
                                            newValue.InClip = info.Vector4End;
                                        } else {
                                            newValue.InClip = info.ValueVector4;
                                        }
                                    }
                                    if(!newValue.IsAfterSet) {
                                        if(info.Animate) {
                                            newValue.After = info.Vector4End;
                                        } else {
                                            newValue.After = info.ValueVector4;
                                        }
                                    }
                                }

                            } else {
                                
                                if(!newValue.IsBeforeSet) {
                                    newValue.Before = startValue;
                                }
                                
                                if(!newValue.IsInClipSet) {
                                    if(!newValue.IsInClipSet) {
                                        newValue.InClip = startValue;
                                    }
                                    if(!newValue.IsAfterSet) {
                                        newValue.After = startValue;
                                    }
                                }
                            }

                        }

                        if(newValue.IsAllSet()) {
                            return newValue;
                        }
                    }
                }
            }

            
            // Remaining slots take the baseline Vector4, so every returned result has all three
            // slots assigned.
            if(!newValue.IsBeforeSet) {
                newValue.Before = startValue;
            }

            if(!newValue.IsInClipSet) {
                newValue.InClip = startValue;
            }
            
            if(!newValue.IsAfterSet) {
                newValue.After = startValue;
            }
            return newValue;
        }

        /// <summary>
        /// Vector3 resolution in the same pass order, reading Vector3Start, Vector3End and
        /// ValueVector3.
        /// </summary>
        private ClipData<Vector3> CacheClipVector3Value(int clipIndex, string propertyName) {
            Vector3 startValue = startValuesVector3[propertyName];
            ClipData<Vector3> newValue = new ClipData<Vector3>();
            // Example: an animated own entry from (0,1,0) to (0,2,0) with OverrideStart only gives
            // Before (0,1,0) and InClip (0,2,0). After is left for a later clip or the baseline.
            foreach(MaterialClipValueInfo info in InfoMaterials[clipIndex]) {
                if(info.Type == MaterialClipValueInfo.ClipType.SetVector3 && info.PropertyName == propertyName) {
                    if(info.Animate) {
                        newValue.InClip = info.Vector3End;
                    } else {
                        newValue.InClip = info.ValueVector3;
                    }

                    if(info.OverrideEnd) {
                        if(info.Animate) {
                            newValue.After = info.Vector3End;
                        } else {
                            newValue.After = info.ValueVector3;
                        }
                    }
                    
                    if(info.OverrideStart) {
                        if(info.Animate) {
                            newValue.Before = info.Vector3Start;
                        } else {
                            newValue.Before = info.ValueVector3;
                        }
                    }

                    if(newValue.IsAllSet()) {
                        return newValue;
                    }
                }
            }

            // Later clips are searched nearest first; the first matching entry fills After, using
            // Vector3Start or ValueVector3 under OverrideStart and the baseline otherwise.
            if(clipIndex + 1 < InfoMaterials.Count) {
                for(int i = clipIndex + 1; i < InfoMaterials.Count; i ++) {
                    foreach(MaterialClipValueInfo info in InfoMaterials[i]) {
                        if(info.Type == MaterialClipValueInfo.ClipType.SetVector3 && info.PropertyName == propertyName) {

                            if(info.OverrideStart) {
                                
                                if(!newValue.IsInClipSet) {
                                    if(!newValue.IsBeforeSet) {
                                        if(info.Animate) {
                                            newValue.Before = info.Vector3Start;
                                        } else {
                                            newValue.Before = info.ValueVector3;
                                        }
                                    }
                                    if(!newValue.IsInClipSet) {
                                        if(info.Animate) {
                                            newValue.InClip = info.Vector3Start;
                                        } else {
                                            newValue.InClip = info.ValueVector3;
                                        }
                                    }
                                }
                                if(!newValue.IsAfterSet) {
                                    if(info.Animate) {
                                        newValue.After = info.Vector3Start;
                                    } else {
                                        newValue.After = info.ValueVector3;
                                    }
                                }

                            } else {

                                if(!newValue.IsInClipSet) {
                                    if(!newValue.IsBeforeSet) {
                                        newValue.Before = startValue;
                                    }
                                    if(!newValue.IsInClipSet) {
                                        newValue.InClip = startValue;
                                    }
                                }
                                if(!newValue.IsAfterSet) {
                                    newValue.After = startValue;
                                }
                            }

                        }

                        if(newValue.IsAllSet()) {
                            return newValue;
                        }
                    }
                }
            }

            // Earlier clips are searched nearest first; Before takes the first matching entry's
            // end-side value under OverrideEnd, or the baseline otherwise.
            if(clipIndex > 0) {
                for(int i = clipIndex - 1; i >= 0; i --) {
                    foreach(MaterialClipValueInfo info in InfoMaterials[i]) {
                        if(info.Type == MaterialClipValueInfo.ClipType.SetVector3 && info.PropertyName == propertyName) {

                            if(info.OverrideEnd) {

                                if(!newValue.IsBeforeSet) {
                                    if(info.Animate) {
                                        newValue.Before = info.Vector3End;
                                    } else {
                                        newValue.Before = info.ValueVector3;
                                    }
                                }

                                if(!newValue.IsInClipSet) {
                                    if(!newValue.IsInClipSet) {
                                        if(info.Animate) {
                                            newValue.InClip = info.Vector3End;
                                        } else {
                                            newValue.InClip = info.ValueVector3;
                                        }
                                    }
                                    if(!newValue.IsAfterSet) {
                                        if(info.Animate) {
                                            newValue.After = info.Vector3End;
                                        } else {
                                            newValue.After = info.ValueVector3;
                                        }
                                    }
                                }

                            } else {
                                
                                if(!newValue.IsBeforeSet) {
                                    newValue.Before = startValue;
                                }
                                
                                if(!newValue.IsInClipSet) {
                                    if(!newValue.IsInClipSet) {
                                        newValue.InClip = startValue;
                                    }
                                    if(!newValue.IsAfterSet) {
                                        newValue.After = startValue;
                                    }
                                }
                            }

                        }

                        if(newValue.IsAllSet()) {
                            return newValue;
                        }
                    }
                }
            }

            
            // Fallback to the baseline Vector3 for every slot still unset.
            if(!newValue.IsBeforeSet) {
                newValue.Before = startValue;
            }

            if(!newValue.IsInClipSet) {
                newValue.InClip = startValue;
            }
            
            if(!newValue.IsAfterSet) {
                newValue.After = startValue;
            }
            return newValue;
        }

        /// <summary>
        /// Vector2 resolution in the same pass order, reading Vector2Start, Vector2End and
        /// ValueVector2.
        /// </summary>
        private ClipData<Vector2> CacheClipVector2Value(int clipIndex, string propertyName) {
            Vector2 startValue = startValuesVector2[propertyName];
            ClipData<Vector2> newValue = new ClipData<Vector2>();
            // In the own clip, InClip takes Vector2End for an animated entry, and Before and After
            // follow the entry's override flags.
            foreach(MaterialClipValueInfo info in InfoMaterials[clipIndex]) {
                if(info.Type == MaterialClipValueInfo.ClipType.SetVector2 && info.PropertyName == propertyName) {
                    if(info.Animate) {
                        newValue.InClip = info.Vector2End;
                    } else {
                        newValue.InClip = info.ValueVector2;
                    }

                    if(info.OverrideEnd) {
                        if(info.Animate) {
                            newValue.After = info.Vector2End;
                        } else {
                            newValue.After = info.ValueVector2;
                        }
                    }
                    
                    if(info.OverrideStart) {
                        if(info.Animate) {
                            newValue.Before = info.Vector2Start;
                        } else {
                            newValue.Before = info.ValueVector2;
                        }
                    }

                    if(newValue.IsAllSet()) {
                        return newValue;
                    }
                }
            }

            // Later clips are searched nearest first. A clip with its own entry takes only After
            // from here; without one, Before and InClip come from here as well.
            if(clipIndex + 1 < InfoMaterials.Count) {
                for(int i = clipIndex + 1; i < InfoMaterials.Count; i ++) {
                    foreach(MaterialClipValueInfo info in InfoMaterials[i]) {
                        if(info.Type == MaterialClipValueInfo.ClipType.SetVector2 && info.PropertyName == propertyName) {

                            if(info.OverrideStart) {
                                
                                if(!newValue.IsInClipSet) {
                                    if(!newValue.IsBeforeSet) {
                                        if(info.Animate) {
                                            newValue.Before = info.Vector2Start;
                                        } else {
                                            newValue.Before = info.ValueVector2;
                                        }
                                    }
                                    if(!newValue.IsInClipSet) {
                                        if(info.Animate) {
                                            newValue.InClip = info.Vector2Start;
                                        } else {
                                            newValue.InClip = info.ValueVector2;
                                        }
                                    }
                                }
                                if(!newValue.IsAfterSet) {
                                    if(info.Animate) {
                                        newValue.After = info.Vector2Start;
                                    } else {
                                        newValue.After = info.ValueVector2;
                                    }
                                }

                            } else {

                                if(!newValue.IsInClipSet) {
                                    if(!newValue.IsBeforeSet) {
                                        newValue.Before = startValue;
                                    }
                                    if(!newValue.IsInClipSet) {
                                        newValue.InClip = startValue;
                                    }
                                }
                                if(!newValue.IsAfterSet) {
                                    newValue.After = startValue;
                                }
                            }

                        }

                        if(newValue.IsAllSet()) {
                            return newValue;
                        }
                    }
                }
            }

            // Earlier clips are searched nearest first. Under OverrideEnd the end-side value
            // Vector2End or ValueVector2 is used; otherwise the baseline is used.
            if(clipIndex > 0) {
                for(int i = clipIndex - 1; i >= 0; i --) {
                    foreach(MaterialClipValueInfo info in InfoMaterials[i]) {
                        if(info.Type == MaterialClipValueInfo.ClipType.SetVector2 && info.PropertyName == propertyName) {

                            if(info.OverrideEnd) {

                                if(!newValue.IsBeforeSet) {
                                    if(info.Animate) {
                                        newValue.Before = info.Vector2End;
                                    } else {
                                        newValue.Before = info.ValueVector2;
                                    }
                                }

                                if(!newValue.IsInClipSet) {
                                    if(!newValue.IsInClipSet) {
                                        if(info.Animate) {
                                            newValue.InClip = info.Vector2End;
                                        } else {
                                            newValue.InClip = info.ValueVector2;
                                        }
                                    }
                                    if(!newValue.IsAfterSet) {
                                        if(info.Animate) {
                                            newValue.After = info.Vector2End;
                                        } else {
                                            newValue.After = info.ValueVector2;
                                        }
                                    }
                                }

                            } else {
                                
                                if(!newValue.IsBeforeSet) {
                                    newValue.Before = startValue;
                                }
                                
                                if(!newValue.IsInClipSet) {
                                    if(!newValue.IsInClipSet) {
                                        newValue.InClip = startValue;
                                    }
                                    if(!newValue.IsAfterSet) {
                                        newValue.After = startValue;
                                    }
                                }
                            }

                        }

                        if(newValue.IsAllSet()) {
                            return newValue;
                        }
                    }
                }
            }

            
            // Fallback to the baseline Vector2 for every slot still unset.
            if(!newValue.IsBeforeSet) {
                newValue.Before = startValue;
            }

            if(!newValue.IsInClipSet) {
                newValue.InClip = startValue;
            }
            
            if(!newValue.IsAfterSet) {
                newValue.After = startValue;
            }
            return newValue;
        }

        /// <summary>
        /// Texture version of the same passes without animation: ValueTexture is the only value
        /// read from any entry, and the baseline comes from startValuesTexture.
        /// </summary>
        private ClipData<Texture> CacheClipTextureValue(int clipIndex, string propertyName) {
            Texture startValue = startValuesTexture[propertyName];
            ClipData<Texture> newValue = new ClipData<Texture>();
            foreach(MaterialClipValueInfo info in InfoMaterials[clipIndex]) {
                if(info.Type == MaterialClipValueInfo.ClipType.SetTexture && info.PropertyName == propertyName) {
                    // A matching own entry always sets InClip; its override flags decide whether
                    // the same texture also becomes After and Before.
                    newValue.InClip = info.ValueTexture;

                    if(info.OverrideEnd) {
                        newValue.After = info.ValueTexture;
                    }

                    if(info.OverrideStart) {
                        newValue.Before = info.ValueTexture;
                    }

                    if(newValue.IsAllSet()) {
                        return newValue;
                    }
                }
            }

            // Later clips are searched nearest first; an OverrideStart entry hands its
            // ValueTexture to After, and to Before and InClip if this clip had no entry.
            if(clipIndex + 1 < InfoMaterials.Count) {
                for(int i = clipIndex + 1; i < InfoMaterials.Count; i ++) {
                    foreach(MaterialClipValueInfo info in InfoMaterials[i]) {
                        if(info.Type == MaterialClipValueInfo.ClipType.SetTexture && info.PropertyName == propertyName) {

                            if(info.OverrideStart) {
                                
                                // This block runs only when the own clip had no texture entry for
                                // the name.
                                if(!newValue.IsInClipSet) {
                                    if(!newValue.IsBeforeSet) {
                                        newValue.Before = info.ValueTexture;
                                    }
                                    if(!newValue.IsInClipSet) {
                                        newValue.InClip = info.ValueTexture;
                                    }
                                }
                                if(!newValue.IsAfterSet) {
                                    newValue.After = info.ValueTexture;
                                }

                            } else {

                                // As for the other types, a later texture clip without
                                // OverrideStart fills Before only when this clip has no InClip.
                                if(!newValue.IsInClipSet) {
                                    if(!newValue.IsBeforeSet) {
                                        newValue.Before = startValue;
                                    }
                                    if(!newValue.IsInClipSet) {
                                        newValue.InClip = startValue;
                                    }
                                }
                                if(!newValue.IsAfterSet) {
                                    newValue.After = startValue;
                                }
                            }

                        }

                        if(newValue.IsAllSet()) {
                            return newValue;
                        }
                    }
                }
            }

            // Earlier clips are searched nearest first; an OverrideEnd entry hands its
            // ValueTexture to Before, and to InClip and After while InClip is still unset.
            if(clipIndex > 0) {
                for(int i = clipIndex - 1; i >= 0; i --) {
                    foreach(MaterialClipValueInfo info in InfoMaterials[i]) {
                        if(info.Type == MaterialClipValueInfo.ClipType.SetTexture && info.PropertyName == propertyName) {

                            // Only an earlier texture with OverrideEnd carries into this clip; any
                            // other matching earlier entry hands over the baseline texture.
                            if(info.OverrideEnd) {

                                if(!newValue.IsBeforeSet) {
                                    newValue.Before = info.ValueTexture;
                                }

                                if(!newValue.IsInClipSet) {
                                    if(!newValue.IsInClipSet) {
                                        newValue.InClip = info.ValueTexture;
                                    }
                                    if(!newValue.IsAfterSet) {
                                        newValue.After = info.ValueTexture;
                                    }
                                }

                            } else {
                                
                                // Before becomes the baseline texture unless an earlier pass
                                // already set it.
                                if(!newValue.IsBeforeSet) {
                                    newValue.Before = startValue;
                                }
                                
                                if(!newValue.IsInClipSet) {
                                    if(!newValue.IsInClipSet) {
                                        newValue.InClip = startValue;
                                    }
                                    if(!newValue.IsAfterSet) {
                                        newValue.After = startValue;
                                    }
                                }
                            }

                        }

                        if(newValue.IsAllSet()) {
                            return newValue;
                        }
                    }
                }
            }

            
            // Slots still unset take the baseline texture, which may itself be null if the
            // baseline dictionary holds null.
            if(!newValue.IsBeforeSet) {
                newValue.Before = startValue;
            }

            if(!newValue.IsInClipSet) {
                newValue.InClip = startValue;
            }
            
            if(!newValue.IsAfterSet) {
                newValue.After = startValue;
            }
            return newValue;
        }


    }
}
