/*
 * Per-clip runtime data for the multi-renderer mixer: the clip's indexed value entries, alongside
 * the timing held by ClipDataBehaviour.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace Solid.Timeline
{
    [Serializable]
    public class RendererMaterialBehaviour : ClipDataBehaviour
    {
        public List<RendererMaterialClipValueInfo> Infos;
    }
}
