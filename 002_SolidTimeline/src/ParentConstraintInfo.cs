/*
 * Data types for parent-constraint clips. ParentConstraintStartInfo snapshots a constraint's
 * weight and sources so they can be put back later. SourceInfo pairs a source Transform with a
 * target weight. ParentConstraintInfo is the per-clip setting the mixer blends toward. Sources are
 * matched by Transform reference, not by list position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Animations;

namespace Solid.Timeline
{
    public class ParentConstraintStartInfo : ICloneable
    {
        public float Weight;
        public List<SourceInfo> Sources;

        /// <summary>
        /// Reads the constraint's current weight and sources into new objects, so later changes to
        /// the constraint leave this snapshot as it is.
        /// </summary>
        public ParentConstraintStartInfo(ParentConstraint parentConstraint)
        {
            Weight = parentConstraint.weight;
            Sources = SourceInfo.GetSourceInfos(parentConstraint);
        }

        public ParentConstraintStartInfo()
        {

        }

        /// <summary>
        /// Deep-copies the sources, so editing weights on the clone leaves this snapshot untouched.
        /// Sources must not be null, because Select throws on a null list.
        /// </summary>
        public object Clone()
        {
            return new ParentConstraintStartInfo()
            {
                Weight = this.Weight,
                Sources = new List<SourceInfo>(Sources.Select(source => source.Clone() as SourceInfo)),
            };
        }
    }

    [Serializable]
    public class SourceInfo : ICloneable
    {
        public Transform SourceTransform { get; set; }
        public ExposedReference<Transform> ExposedSourceTransform;
        public float TargetWeight;

        public SourceInfo()
        {
            TargetWeight = 1.0f;
        }

        public SourceInfo(Transform sourceTransform, float targetWeight) : this()
        {
            SourceTransform = sourceTransform;
            TargetWeight = targetWeight;
        }

        public SourceInfo(ConstraintSource constraintSource) : this(constraintSource.sourceTransform, constraintSource.weight)
        {

        }

        /// <summary>
        /// Copies the constraint's sources in index order into new SourceInfo objects that are
        /// independent of the constraint's own list.
        /// </summary>
        public static List<SourceInfo> GetSourceInfos(ParentConstraint parentConstraint)
        {
            var list = new List<ConstraintSource>();
            parentConstraint.GetSources(list);

            return list.Select(item => new SourceInfo(item)).ToList();
        }

        public static List<SourceInfo> GetSourceInfos(PositionConstraint positionConstraint)
        {
            var list = new List<ConstraintSource>();
            positionConstraint.GetSources(list);

            return list.Select(item => new SourceInfo(item)).ToList();
        }

        /// <summary>
        /// Copies the Transform and weight only; ExposedSourceTransform is not carried over.
        /// </summary>
        public object Clone()
        {
            return new SourceInfo(SourceTransform, TargetWeight);
        }

        /// <summary>
        /// Matches on Transform identity through Unity's equality operator, so the weights play no
        /// part.
        /// </summary>
        public bool IsTargetSource(ConstraintSource constraintSource)
        {
            return this.SourceTransform == constraintSource.sourceTransform;
        }

        public bool IsTargetSource(SourceInfo sourceInfo)
        {
            return this.SourceTransform == sourceInfo.SourceTransform;
        }
    }

    [Serializable]
    public class ParentConstraintInfo
    {
        public float Weight = 1.0f;
        [Tooltip("The weight all the sources that are NOT in the list will get")]
        public float DefaultSourceWeight;
        /// <summary>
        /// Entries whose Transform is not among the bound constraint's starting sources have no
        /// effect in the mixer. If a Transform is listed twice, the later entry wins.
        /// </summary>
        public List<SourceInfo> Sources;
        public ParentConstraint ParentConstraint;

        public ParentConstraintInfo()
        {
            Weight = 1.0f;
        }

        /// <summary>
        /// True once a ParentConstraint has been assigned.
        /// </summary>
        public bool ShowParentConstraintProperty
        {
            get
            {
                return ParentConstraint != null;
            }
        }
    }
}
