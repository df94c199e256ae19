/*
 * Clip asset that builds a VFXMaterialBehaviour2 from its template when its playable is created,
 * and passes its timing values and entry list on to that behaviour. The clip allows blending only.
 * AddNewInfoEntry appends an entry that starts with the first entry's option lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.VFX;

namespace Solid.Timeline {
  [Serializable]
  public class VFXMaterialAsset2 : PlayableAsset, ITimelineClipAsset {
    internal VFXMaterialBehaviour2 template = new VFXMaterialBehaviour2();

    internal double Start;

    internal double End;

    internal double EaseOutDuration;

    internal double EaseInDuration;

    internal double Duration;

    public List<MaterialClipValueInfo> Infos;

    public ClipCaps clipCaps {
      get {
        return ClipCaps.Blending;
      }
    }

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
      var playable = ScriptPlayable<VFXMaterialBehaviour2>.Create(graph, template);

      VFXMaterialBehaviour2 behaviour = playable.GetBehaviour();
      // The list reference is handed over and not copied, so later edits to the asset's entries
      // reach the behaviour.
      behaviour.Infos = Infos;
      behaviour.Start = Start;
      behaviour.End = End;
      behaviour.EaseOutDuration = EaseOutDuration;
      behaviour.EaseInDuration = EaseInDuration;
      behaviour.Duration = Duration;

      return playable;
    }

    public void AddNewInfoEntry() {
      MaterialClipValueInfo newInfo = new MaterialClipValueInfo();
      // Infos must already exist. With an empty list, the new entry keeps its default option
      // lists.
      if (Infos.Count > 0) {
        newInfo.PossiblePropertyNames = Infos[0].PossiblePropertyNames;
        newInfo.PossibleClipTypes = Infos[0].PossibleClipTypes;
      }
      Infos.Add(newInfo);
    }
  }
}
