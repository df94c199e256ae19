// Stand-in for the sequencer host (Slate): action clips on an actor, entered by the host.
using System;
using UnityEngine;

namespace Slate
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CategoryAttribute : Attribute
    {
        public CategoryAttribute(string category) { Category = category; }
        public string Category { get; }
    }

    public abstract class ActionClip
    {
        public virtual string info => GetType().Name;

        protected virtual void OnEnter() { }

        /// <summary>The host enters the clip when the sequencer's time reaches it.</summary>
        public void Enter(GameObject actorObject)
        {
            ActorObject = actorObject;
            OnEnter();
        }

        public GameObject ActorObject { get; private set; }
    }

    public abstract class ActorActionClip<T> : ActionClip where T : Component
    {
        public T actor => ActorObject ? ActorObject.GetComponent<T>() : null;
    }
}
