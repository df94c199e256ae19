/*
 * Assigns a fixed GameObject reference to a named variable on the actor's PlayMaker FSM when the
 * clip's enter hook runs.
 */
using UnityEngine;

namespace Slate.ActionClips.Playmaker
{

    [Category("Playmaker")]
    public class SetPlayMakerGameObject : ActorActionClip<PlayMakerFSM>
    {
        public string variableName;
        public GameObject newValue;
        /// <summary>
        /// Unity's object-to-bool test shows "null" for an unassigned or destroyed object.
        /// </summary>
        public override string info { get { return string.Format("Set FSM Variable\n'{0}' to '{1}'", variableName, newValue? newValue.name : "null"); } }

        protected override void OnEnter() {
            if ( Application.isPlaying ) {
                actor.Fsm.Variables.GetFsmGameObject(variableName).Value = newValue;
            }
        }
    }
}
