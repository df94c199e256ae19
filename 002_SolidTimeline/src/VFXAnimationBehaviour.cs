/*
 * Per-clip data read by VFXAnimatonMixerBehaviour: timing in timeline seconds copied from the
 * asset, plus the property entries to animate.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Solid.Timeline
{
    [System.Serializable]
    public class VFXAnimationBehaviour : PlayableBehaviour
    {
        public double Start;
        public double End;
        public double EaseOutDuration;
        public double EaseInDuration;
        public double Duration;

        public System.Collections.Generic.List<VFXAnimationInfo> Infos;
    }
}
