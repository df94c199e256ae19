/*
 * One animated VFX property: its name, color-or-float type, start and end values, and two override
 * flags.
 */
using UnityEngine;

namespace Solid.Timeline
{
    [System.Serializable]
    public class VFXAnimationInfo
    {
        public Type Type;
        public float StartFloat;
        public float EndFloat;
        public Color StartColor;
        public Color EndColor;
        public string PropertyName;
        public bool OverrideStart;
        public bool OverrideEnd;
    }
}
