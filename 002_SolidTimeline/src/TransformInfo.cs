/*
 * Holds the serializable settings for animating a transform's position, rotation, rotate-around
 * motion and scale on a timeline, and turns them into values expressed in the animated transform's
 * parent space. Each channel has a mode, a space, per-axis flags, start and target values with
 * optional reference transforms, and an animation curve with iteration settings; the Show and
 * Label members only decide what the inspector shows. When a reference transform is set, the Get
 * methods bring its world value into parent space and combine the stored vector with it as an
 * offset; otherwise the stored vector is used alone, converted from world space only when the
 * channel's space is World. The runtime Transform properties are not filled from the
 * ExposedReference fields here, so until something assigns them they are null and only the stored
 * vectors count.
 */
using System;
using UnityEngine;
using Sirenix.Utilities;

namespace Solid.Timeline
{
    [Serializable]
    public class TransformInfo
    {
        #region Position

        public bool OverrideStart = false;

        public SetMode PositionMode;

        public Space PositionSpace;

        public BoolVector3 AnimatePositionForAxis;

        public bool OverrideStartPosition = false;

        public ExposedReference<Transform> ExposedStartPositionTransform;
        /// <summary>
        /// Runtime-only property that is not serialized; while it is null, GetStartPosition treats
        /// StartPosition as the full start point instead of an offset.
        /// </summary>
        public Transform StartPositionTransform { get; set; }

        public Vector3 StartPosition;

        public bool OverrideEnd = true;

        public ExposedReference<Transform> ExposedTargetPositionTransform;
        public Transform TargetPositionTransform { get; set; }

        public Vector3 TargetPosition;

        public IterationMode PositionCurveIterationMode;

        public IterationType PositionCurveIterationType;

        /// <summary>
        /// The default is a straight line from (0,0) to (1,1), so progress maps to itself until the
        /// curve is edited.
        /// </summary>
        public AnimationCurve PositionCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        /// <summary>
        /// One float serves two meanings: PositionIterationsLabelText labels it a duration when the
        /// iteration type is ByTime and a count otherwise.
        /// </summary>
        public float PositionCurveIterationsValue = 1f;

        public bool ShowPositionValue => PositionMode != SetMode.None;
        public bool ShowPositionTransformValue => PositionMode == SetMode.Absolute;

        /// <summary>
        /// Outside Absolute mode, or whenever a target transform supplies the base position, the
        /// stored TargetPosition is labeled as an offset.
        /// </summary>
        public string TargetPositionLabel => PositionMode == SetMode.Absolute && TargetPositionTransform == null ? "TargetPosition" : "Offset";
        public string StartPositionLabel => StartPositionTransform != null ? "Offset" : "StartPosition";

        public string PositionIterationsLabelText => PositionCurveIterationType == IterationType.ByTime ? "IterationDuration" : "NumberOfIterations";

        public Vector3 GetStartPosition(Transform transform)
        {
            // Example: with an unrotated, unscaled parent at (10,0,0), a reference at world
            // (12,0,0) and StartPosition (0,1,0) in Self space, this returns (2,0,0) + (0,1,0) =
            // (2,1,0).
            if(StartPositionTransform != null)
                return InverseTransformPoint(transform, StartPositionTransform.position) + TransformDirection(transform, StartPosition);
            return TransformPoint(transform, StartPosition);
        }

        public Vector3 GetTargetPosition(Transform transform)
        {
            if(TargetPositionTransform != null)
                return InverseTransformPoint(transform, TargetPositionTransform.position) + TransformDirection(transform, TargetPosition);
            return TransformPoint(transform, TargetPosition);
        }

        /// <summary>
        /// Despite the name, the result is in parent space: a Self-space value is taken to be local
        /// already and returned unchanged, and only a World-space value is converted.
        /// </summary>
        public Vector3 TransformPoint(Transform transform, Vector3 pos)
        {
            if(PositionSpace == Space.World)
                pos = InverseTransformPoint(transform, pos);
            return pos;
        }

        public Vector3 TransformDirection(Transform transform, Vector3 direction)
        {
            if(PositionSpace == Space.World)
                direction = InverseTransformDirection(transform, direction);
            return direction;
        }

        public static Vector3 InverseTransformPoint(Transform transform, Vector3 pos)
        {
            // A root transform has no parent, so its local and world frames match and the value
            // passes through unchanged.
            if(transform.parent != null)
                pos = transform.parent.InverseTransformPoint(pos);
            return pos;
        }

        public static Vector3 InverseTransformDirection(Transform transform, Vector3 direction)
        {
            if(transform.parent != null)
                direction = transform.parent.InverseTransformDirection(direction);
            return direction;
        }

        #endregion

        /*
        ///////////////////////////////////////////////////////////////////
        Rotation
        */

        public SetMode RotationMode;

        public Space RotationSpace;

        public BoolVector3 AnimateRotationForAxis;

        public bool OverrideStartRotation = false;

        public ExposedReference<Transform> ExposedStartRotationTransform;
        public Transform StartRotationTransform { get; set; }

        public Vector3 StartRotation;

        public ExposedReference<Transform> ExposedTargetRotationTransform;
        public Transform TargetRotationTransform { get; set; }

        public Vector3 TargetRotation;

        public bool UseEulerAnglesForCalculation = false;

        public Vector3Int NumberOfRotations;
        public RotationDirection RotationDirection;

        public IterationMode RotationCurveIterationMode;

        public IterationType RotationCurveIterationType;

        public AnimationCurve RotationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        public float RotationCurveIterationsValue = 1f;

        public bool ShowRotationValue => RotationMode != SetMode.None;
        public bool ShowRotationTransformValue => RotationMode == SetMode.Absolute;

        public string TargetRotationLabel => RotationMode == SetMode.Absolute && TargetRotationTransform == null ? "TargetRotation" : "Offset";
        public string StartRotationLabel => StartRotationTransform != null ? "Offset" : "StartRotation";

        public string RotationIterationsLabelText => RotationCurveIterationType == IterationType.ByTime ? "IterationDuration" : "NumberOfIterations";

        public Quaternion GetStartRotation(Transform transform)
        {
            // The offset is multiplied on the left, so it rotates about the parent's axes after
            // the reference rotation; swapping the operands would turn it about the reference's
            // own axes instead.
            if(StartRotationTransform != null)
                return TransformRotation(transform, StartRotation) * InverseTransformRotation(transform, StartRotationTransform.rotation);
            return TransformRotation(transform, StartRotation);
        }

        public Quaternion GetTargetRotation(Transform transform)
        {
            if(TargetRotationTransform != null)
                return TransformRotation(transform, TargetRotation) * InverseTransformRotation(transform, TargetRotationTransform.rotation);
            return TransformRotation(transform, TargetRotation);
        }

        public static Quaternion InverseTransformRotation(Transform transform, Quaternion rot)
        {
            // Pre-multiplying by the inverse parent rotation turns a world rotation into a local
            // one; with a parent turned 90° about Y, a world rotation of 90° about Y comes out as
            // identity.
            if(transform.parent != null)
                return Quaternion.Inverse(transform.parent.rotation) * rot;
            return rot;
        }

        public Quaternion TransformRotation(Transform transform, Vector3 eulerAngles)
        {
            // Euler angles are turned into a quaternion before the space conversion, so
            // World-space angles are world-axis rotations expressed relative to the parent.
            if(RotationSpace == Space.World)
                return InverseTransformRotation(transform, Quaternion.Euler(eulerAngles));
            return Quaternion.Euler(eulerAngles);
        }

        // Rotate around
        public SetUniverseMode RotateAroundMode;

        public bool RotateAroundSetPositionOnly = false;

        /// <summary>
        /// <para>Position to rotate the transform around.</para>
        /// <see cref="RotateAroundPoint"/>
        /// </summary>
        [SerializeField] private Vector3 rotateAroundPoint;

        public ExposedReference<Transform> ExposedRotateAroundTransform;
        public Transform RotateAroundTransform { get; set; }

        public Transform TargetRotateAroundTransform { get; set; }

        public Vector3 RotationAxis;
        public float StartRotateAroundAngle;
        public float TargetRotateAroundAngle;
        public int NumberOfRotateArounds;
        public RotationDirection RotateAroundDirection;

        public bool ShowRotateAroundValue => RotateAroundMode != SetUniverseMode.None;

        /// <summary>
        /// <para>Point the transform will rotate around.</para>
        /// <para>If <see cref="RotateAroundTransform"/> is not null will be its position, otherwise the set <see cref="rotateAroundPoint"/>.</para>
        /// </summary>
        public Vector3 RotateAroundPoint
        {
            get
            {
                // The switch has only a default case, so every RotateAroundMode returns the
                // transform's world position; unlike the other channels, this point is not
                // converted into parent space.
                if(RotateAroundTransform != null)
                switch(RotateAroundMode)
                {
                    default: return RotateAroundTransform.position;
                }
                
                // With no transform assigned, the serialized point is returned exactly as stored.
                return rotateAroundPoint;
            }
        }

        /// <summary>
        /// Same as <see cref="RotateAroundPoint"/>.
        /// </summary>
        public Vector3 CachedRotateAroundPoint => RotateAroundPoint;
        private Vector3 cachedRotateAroundPoint = Vector3.zero;
        private bool rotateRoundPointCached = false;

        // Animation curve for the rotate around animation
        public AnimationCurve RotateAroundCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        /*
        ///////////////////////////////////////////////////////////////////
        Scale
        */

        public SetMode ScaleMode;

        public Space ScaleSpace;

        public BoolVector3 AnimateScaleForAxis;

        public bool OverrideStartScale = false;

        public ExposedReference<Transform> ExposedStartScaleTransform;
        public Transform StartScaleTransform { get; set; }

        public Vector3 StartScale;

        public ExposedReference<Transform> ExposedTargetScaleTransform;
        public Transform TargetScaleTransform { get; set; }

        public Vector3 TargetScale;

        public IterationMode ScaleCurveIterationMode;

        public IterationType ScaleCurveIterationType;

        public AnimationCurve ScaleCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        public float ScaleCurveIterationsValue = 1f;

        public bool ShowScaleValue => ScaleMode != SetMode.None;
        public bool ShowScaleTransformValue => ScaleMode == SetMode.Absolute;

        /// <summary>
        /// As with position, the stored scale counts as an offset that is added to the reference
        /// transform's scale when one is set.
        /// </summary>
        public string TargetScaleLabel => ScaleMode == SetMode.Absolute && TargetScaleTransform == null ? "TargetScale" : "Offset";
        public string StartScaleLabel => StartScaleTransform != null ? "Offset" : "StartScale";

        public string ScaleIterationsLabelText => ScaleCurveIterationType == IterationType.ByTime ? "IterationDuration" : "NumberOfIterations";

        public Vector3 GetStartScale(Transform transform)
        {
            // Example: with a parent lossy scale of (2,2,2), a reference lossy scale of (4,1,2)
            // and StartScale (0,0,0) in Self space, this returns (2,0.5,1). The offset is added
            // rather than multiplied.
            if(StartScaleTransform != null)
                return InverseTransformScale(transform, StartScaleTransform.lossyScale) + TransformScale(transform, StartScale);
            return TransformScale(transform, StartScale);
        }

        public Vector3 GetTargetScale(Transform transform)
        {
            if(TargetScaleTransform != null)
                return InverseTransformScale(transform, TargetScaleTransform.lossyScale) + TransformScale(transform, TargetScale);
            return TransformScale(transform, TargetScale);
        }

        public static Vector3 InverseTransformScale(Transform transform, Vector3 scale)
        {
            if(transform.parent != null)
            {
                // The parent's lossyScale is inverted one axis at a time, because Unity has no
                // built-in inverse scale for transforms.
                Vector3 invParentScale = transform.parent.lossyScale;
                // A zero parent axis is left at zero instead of being divided by, so that axis of
                // the result becomes 0 rather than infinity.
                if(invParentScale.x != 0)
                    invParentScale.x = 1f / invParentScale.x;
                if(invParentScale.y != 0)
                    invParentScale.y = 1f / invParentScale.y;
                if(invParentScale.z != 0)
                    invParentScale.z = 1f / invParentScale.z;

                // Component-wise multiplication divides the world scale by the parent's scale on
                // each axis, giving the local scale that would produce it.
                return Vector3.Scale(invParentScale, scale);
            }
            return scale;
        }

        public Vector3 TransformScale(Transform transform, Vector3 scale)
        {
            // A World-space scale is divided by the parent's lossy scale; lossyScale is
            // approximate under skewed hierarchies, so this can differ slightly from the true
            // world size.
            if(ScaleSpace == Space.World)
                scale = InverseTransformScale(transform, scale);
            return scale;
        }
        
        /*
        #################################################################
        Transform
        */

        public Transform TargetTransform = null;

        /// <summary>
        /// True only after a TargetTransform has been assigned, which lets the inspector hide the
        /// field while it is empty.
        /// </summary>
        public bool ShowTargetTransform => TargetTransform != null;
    }
}
