/*
 * Track base that keeps a serialized reset setting and forwards it to the mixer behaviour that the
 * subclass stores during CreateTrackMixer.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    public abstract class ResetableTrackAsset : TrackAsset
    {
        [SerializeField]
        protected bool resetOnPlayableDestroy = true;

        /// <summary>
        /// Null until a subclass's CreateTrackMixer assigns it.
        /// </summary>
        protected ResetablePlayableBehaviour resetablePlayableBehaviour;

        public bool ResetOnPlayableDestroy { get { return resetOnPlayableDestroy; } set {
                resetOnPlayableDestroy = value;
                UpdateResetMode();
            } }

        /// <summary>
        /// Does nothing before a mixer exists, so subclasses call it right after creating their
        /// mixer.
        /// </summary>
        protected void UpdateResetMode()
        {
            if (resetablePlayableBehaviour != null)
            {
                resetablePlayableBehaviour.ResetOnPlayableDestroy = ResetOnPlayableDestroy;
            }
        }
    }
}
