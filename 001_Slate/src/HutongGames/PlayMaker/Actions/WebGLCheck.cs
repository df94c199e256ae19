using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory((ActionCategory)42)]
    [Tooltip("Checks if WebGL is the active platform")]
    public class WebGLCheck : FsmStateAction
    {
        [Tooltip("Event send when platform is WebGL")]
        public FsmEvent True;
        [Tooltip("Event send when platform is NOT WebGL")]
        public FsmEvent False;
        public override void OnEnter()
        {
            // Sends the WebGL event when the active platform is WebGL, else the not-WebGL event.
            Fsm.Event(Application.platform == RuntimePlatform.WebGLPlayer ? True : False);
            // Ends the action in the same call that fired the event.
            Finish();
        }
    }
}
