/*
 * Per-clip runtime data for the single-material mixer: the clip's value entries, alongside the
 * timing that the ClipDataBehaviour base holds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace Solid.Timeline
{
    [Serializable]
    public class ProjectMaterialBehaviour : ClipDataBehaviour
    {
        public List<MaterialClipValueInfo> Infos;
    }
}
