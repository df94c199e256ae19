/*
 * Playable behaviour base that calls the overridable ResetValues hook when the playable is
 * destroyed, but only if ResetOnPlayableDestroy is set.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Solid.Timeline
{
    public class ResetablePlayableBehaviour : PlayableBehaviour
    {
        protected bool resetOnPlayableDestroy;

        public bool ResetOnPlayableDestroy { get { return resetOnPlayableDestroy; } set { resetOnPlayableDestroy = value; } }

        /// <summary>
        /// Empty by default; subclasses restore whatever they changed.
        /// </summary>
        protected virtual void ResetValues()
        {
        }

        public override void OnPlayableDestroy(Playable playable)
        {
            base.OnPlayableDestroy(playable);

            if (resetOnPlayableDestroy)
            {
                ResetValues();
            }
        }
    }
}
