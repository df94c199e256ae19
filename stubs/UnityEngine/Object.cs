// Stand-in for the engine (UnityEngine): objects, components and game objects, written from the project's call sites.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only a null reference tests false in this stub, and == compares references; in Unity a
    /// destroyed object also tests false and equals null.
    /// </summary>
    public class Object
    {
        private static int nextInstanceId = 1;
        private readonly int instanceId = nextInstanceId++;

        public string name { get; set; } = "";

        public int GetInstanceID() => instanceId;

        /// <summary>The engine's truth test: false for null.</summary>
        public static implicit operator bool(Object exists) => !ReferenceEquals(exists, null);

        public override string ToString() => name;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal bool awoken, started;

        /// <summary>Runs the routine up to its first yield now, the rest on the frame loop.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }
    }

    public sealed class Coroutine
    {
        private readonly IEnumerator routine;
        private float resumeAt, lastStep = -1f;

        internal Coroutine(IEnumerator routine) { this.routine = routine; }

        internal bool Done { get; private set; }

        /// <summary>Resumes the routine when its wait is over.</summary>
        internal void Step()
        {
            if (Done || Time.time < resumeAt || Time.time == lastStep)
                return;
            lastStep = Time.time;
            if (!routine.MoveNext())
            {
                Done = true;
                return;
            }
            resumeAt = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => SceneLoader.Fill(new T());
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public string tag { get; set; } = "Untagged";

        public IReadOnlyList<Component> Components => components;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            return SceneLoader.Fill(component);
        }

        public T GetComponent<T>()
        {
            foreach (var component in components)
                if (component is T found)
                    return found;
            return default;
        }
    }
}
