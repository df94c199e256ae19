/*
 * Per-clip data for transform clips: the clip, its TransformInfo and a TransformStartInfo holding
 * position, rotation and scale, initialised to a new instance.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    [Serializable]
    public class TransformBehaviour : ClipDataBehaviour
    {
        public TimelineClip Clip;
        public TransformInfo Info;
        public TransformStartInfo TransformTargetInfo = new TransformStartInfo();
    }

    public class TransformStartInfo
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Scale;
    }
}
