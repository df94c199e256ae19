/*
 * Sets a named bool variable on the actor's PlayMaker FSM to a fixed value when the clip's enter
 * hook runs.
 */
using UnityEngine;

namespace Slate.ActionClips.Playmaker
{

    [Category("Playmaker")]
    public class SetPlayMakerBoolean : ActorActionClip<PlayMakerFSM>
    {
        public string variableName;
        public bool newValue;
        public override string info { get { return string.Format("Set FSM Variable\n'{0}' to '{1}'", variableName, newValue.ToString()); } }

        protected override void OnEnter() {
            // Edit mode skips the write, so editor previews leave the FSM untouched.
            if ( Application.isPlaying ) {
                actor.Fsm.Variables.GetFsmBool(variableName).Value = newValue;
            }
        }
    }
}
