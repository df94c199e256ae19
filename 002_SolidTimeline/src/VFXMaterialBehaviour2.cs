/*
 * Holds the list of property value entries that a clip passes to its playable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace Solid.Timeline {
  [Serializable]
  public class VFXMaterialBehaviour2 : ClipDataBehaviour {
    public List<MaterialClipValueInfo> Infos;
  }
}
