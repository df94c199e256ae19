/*
 * Holds one clip's ambient target: HDR sky, equator and ground colors without alpha, an intensity,
 * and override flags.
 */
using UnityEngine;

namespace Solid.Timeline
{
    [System.Serializable]
    public class RenderSettingsAmbientInfo
    {
        [ColorUsage(false, true)] public Color SkyColor;
        [ColorUsage(false, true)] public Color EquatorColor;
        [ColorUsage(false, true)] public Color GroundColor;

        public float Intensity;
        public bool OverrideStart;
        public bool OverrideEnd;
    }
}
