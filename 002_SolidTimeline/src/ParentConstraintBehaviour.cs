/*
 * Holds one clip's constraint settings and its TimelineClip, which the mixer reads each frame.
 */
using System;
using UnityEngine.Playables;

namespace Solid.Timeline
{
    [Serializable]
    public class ParentConstraintBehaviour : PlayableBehaviour
    {
        public ParentConstraintInfo Info;
        public UnityEngine.Timeline.TimelineClip Clip;
    }
}
