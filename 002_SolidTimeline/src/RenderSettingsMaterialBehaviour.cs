/*
 * Per-clip data for the skybox material mixer: which property to drive, its Color or Float target,
 * the override flags and the clip timings.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace Solid.Timeline
{
    [Serializable]
    public class RenderSettingsMaterialBehaviour : PlayableBehaviour
    {
        public RenderSettingsMaterialInfo Info;
        public double Start;
        public double End;
        public double EaseOutDuration;
        public double EaseInDuration;
        public double Duration;
    }

    [Serializable]
    public class RenderSettingsMaterialInfo
    {
        public enum Type
        {
            Color,
            Float
        }
        /// <summary>
        /// Chooses which of Color or Float the mixer reads; the other value is ignored.
        /// </summary>
        public Type PropertyType;
        public string PropertyName;
        public Color Color;
        public float Float;
        public bool OverrideStart;
        public bool OverrideEnd;
    }
}
