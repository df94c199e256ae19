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
        void GetSources(List<ConstraintSource> sources);
        void SetSources(List<ConstraintSource> sources);
    }

    /// <summary>
    /// This stub only stores the weight and sources, while Unity's constraints drive their
    /// GameObject's transform from them.
    /// </summary>
    public abstract class Constraint : Behaviour, IConstraint
    {
        private readonly List<ConstraintSource> sources = new List<ConstraintSource>();

        public float weight { get; set; } = 1f;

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
    }

    public sealed class ParentConstraint : Constraint { }

    public sealed class PositionConstraint : Constraint { }
}
