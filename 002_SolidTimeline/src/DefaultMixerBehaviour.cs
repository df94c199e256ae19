/*
 * Base mixers for the generic tracks. Each frame, the generic one records input count, global time
 * and the time step, but only when the binding is an ObjectType.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Solid.Timeline
{
    /// <summary>
    /// A non-generic root lets DefaultTrackAsset constrain its mixer without naming generic
    /// arguments.
    /// </summary>
    public abstract class DefaultMixerBehaviour : PlayableBehaviour
    { }

    public abstract class DefaultMixerBehaviour<BehaviourType, ObjectType> : DefaultMixerBehaviour
        where ObjectType : Component
    {
        private double currentTime;
        private int inputCount;

        private double deltaTime;
        private double lastTime;

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            // Skips frames unless the binding is an ObjectType.
            if ((playerData as ObjectType) == null)
                return;

			inputCount = playable.GetInputCount();
            // Time comes from the graph's first root playable rather than from this mixer's local
            // time.
            currentTime = playable.GetGraph().GetRootPlayable(0).GetTime();
			// For example, times 2.50 then 2.52 give 0.02. lastTime starts at 0, so the first step
			// equals the current time.
			deltaTime = currentTime - lastTime;
            lastTime = currentTime;
        }
    }
}
