/*
 * Settings asset, created from the Create menu under Settings/Timeline/WhiteFadeSettings, that
 * holds fade-out, stay and fade-in times.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace Solid.Timeline
{
    [CreateAssetMenu(fileName = "WhiteFadeSettings", menuName = "Settings/Timeline/WhiteFadeSettings")]
    public class WhiteFadeSettings : SerializedScriptableObject
    {
        public float FadeOutTime;
        public float FadeStayTime;
        public float FadeInTime;
    }
}
