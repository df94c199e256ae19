/*
 * Base behaviour for generic clip assets, exposing the TimelineClip that the asset passes in.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;


namespace Solid.Timeline
{
    public abstract class DefaultBehaviour : PlayableBehaviour
    {
        public TimelineClip Clip { get; set; }
    }
}
