/*
 * Names one color property and the start and end colors a clip tweens it between.
 */
using UnityEngine;

namespace Solid.Timeline
{
    [System.Serializable]
    public class RendererColorTweenInfo
    {
        public Color StartValue;
        public Color EndValue;
        public string PropertyName;
        public bool OverrideStart;
        public bool OverrideEnd;
    }
}
