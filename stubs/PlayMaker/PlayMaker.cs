// Stand-in for the state machine host (HutongGames.PlayMaker): an FSM keeps named variables and records the events its actions send.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// The enum is empty here, unlike PlayMaker's ActionCategory, which names many categories.
    /// </summary>
    public enum ActionCategory
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActionCategoryAttribute : Attribute
    {
        public ActionCategoryAttribute(ActionCategory category) { Category = category; }
        public ActionCategory Category { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string text) { Text = text; }
        public string Text { get; }
    }

    public class FsmEvent
    {
        public FsmEvent(string name) { Name = name; }
        public string Name { get; }
    }

    public abstract class NamedVariable
    {
        protected NamedVariable(string name) { Name = name; }
        public string Name { get; }
    }

    public class FsmBool : NamedVariable { public FsmBool(string name) : base(name) { } public bool Value { get; set; } }
    public class FsmFloat : NamedVariable { public FsmFloat(string name) : base(name) { } public float Value { get; set; } }
    public class FsmInt : NamedVariable { public FsmInt(string name) : base(name) { } public int Value { get; set; } }
    public class FsmGameObject : NamedVariable { public FsmGameObject(string name) : base(name) { } public GameObject Value { get; set; } }

    public class FsmVariables
    {
        private readonly List<NamedVariable> variables = new List<NamedVariable>();

        public void Add(NamedVariable variable) => variables.Add(variable);

        private T Find<T>(string name) where T : NamedVariable => (T)variables.Find(v => v is T && v.Name == name);

        public FsmBool GetFsmBool(string name) => Find<FsmBool>(name);
        public FsmFloat GetFsmFloat(string name) => Find<FsmFloat>(name);
        public FsmInt GetFsmInt(string name) => Find<FsmInt>(name);
        public FsmGameObject GetFsmGameObject(string name) => Find<FsmGameObject>(name);
    }

    public class Fsm
    {
        public FsmVariables Variables { get; } = new FsmVariables();

        /// <summary>The events the actions sent, in order.</summary>
        public List<FsmEvent> SentEvents { get; } = new List<FsmEvent>();

        /// <summary>
        /// Here an event is only recorded, while PlayMaker's Fsm.Event hands it to the state
        /// machine, which may take a transition.
        /// </summary>
        public void Event(FsmEvent fsmEvent) => SentEvents.Add(fsmEvent);

        /// <summary>The host enters an action of this FSM's active state.</summary>
        public void EnterAction(FsmStateAction action)
        {
            action.Fsm = this;
            action.Finished = false;
            action.OnEnter();
        }
    }

    public abstract class FsmStateAction
    {
        public Fsm Fsm { get; internal set; }
        public bool Finished { get; internal set; }

        public virtual void OnEnter() { }

        /// <summary>
        /// Here Finish only sets the flag, while in PlayMaker the FSM gets a FINISHED event once
        /// every action of the state has finished.
        /// </summary>
        public void Finish() => Finished = true;
    }
}

public class PlayMakerFSM : MonoBehaviour
{
    public HutongGames.PlayMaker.Fsm Fsm { get; } = new HutongGames.PlayMaker.Fsm();
}
