// Stand-in for the engine's constraints (UnityEngine.Animations): they hold their weight and sources.
using System.Collections.Generic;

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }

    public interface IConstraint
    {
        float weight { get; set; }
        bool constraintActive { get; set; }
        int sourceCount { get; }
        void GetSources(List<ConstraintSource> sources);
        void SetSources(List<ConstraintSource> sources);
        ConstraintSource GetSource(int index);
        void SetSource(int index, ConstraintSource source);
        int AddSource(ConstraintSource source);
    }

    public abstract class Constraint : Behaviour, IConstraint
    {
        private readonly List<ConstraintSource> sources = new List<ConstraintSource>();

        public float weight { get; set; } = 1f;
        public bool constraintActive { get; set; }
        public int sourceCount => sources.Count;

        public void GetSources(List<ConstraintSource> sources)
        {
            sources.Clear();
            sources.AddRange(this.sources);
        }

        public void SetSources(List<ConstraintSource> sources)
        {
            this.sources.Clear();
            this.sources.AddRange(sources);
        }

        public ConstraintSource GetSource(int index) => sources[index];
        public void SetSource(int index, ConstraintSource source) => sources[index] = source;

        public int AddSource(ConstraintSource source)
        {
            sources.Add(source);
            return sources.Count - 1;
        }
    }

    public sealed class ParentConstraint : Constraint { }

    public sealed class PositionConstraint : Constraint { }
}
