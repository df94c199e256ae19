/*
 * Holds material value entries; timing fields set by VFXMaterialAsset come from ClipDataBehaviour.
 */
using UnityEngine;

using UnityEngine.Playables;

namespace Solid.Timeline
{
    [System.Serializable]
    public class VFXMaterialBehaviour : ClipDataBehaviour
    {
        public System.Collections.Generic.List<MaterialClipValueInfo> Infos;
    }
}
