/*
 * Static helpers for timeline mixers. They classify the playhead against a clip and its
 * neighbours, interpolate Euler angles in a chosen direction with extra full turns, and sample a
 * curve repeated over several passes. They also place or rotate a Transform in local or world
 * space. The methods keep no state of their own. RotateAround builds on SetPosition and
 * SetRotation, and all angles are in degrees.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    public class MixerHelper
    {
        /// <summary>
        /// Befor and After mean no clip covers the time. InOtherClip means a neighbouring clip
        /// covers it. The two Mixes values mean this clip and a neighbour both cover it.
        /// </summary>
        public enum TimelineRelativeToClipState
        {
            InClip
            , Befor
            , After
            , InOtherClip
            , MixesWithNextClip
            , MixesWithPreviousClip
        }
        /// <summary>
        /// Compares currentTime with the clip's Start and End and with the edges of its neighbours;
        /// previousClip and nextClip may be null. The clip's Start is inclusive and its End
        /// exclusive. Example: clip 2 to 5, previous clip 0 to 3, no next clip. Time 2.5 gives
        /// MixesWithPreviousClip, time 1 gives InOtherClip and time 6 gives After.
        /// </summary>
        public static TimelineRelativeToClipState GetTimelineRelativeToClipState(double currentTime, ClipDataBehaviour input, ClipDataBehaviour previousClip, ClipDataBehaviour nextClip)
        {
            if (input.Start > currentTime)
            {
                if (previousClip == null)
                {
                    return TimelineRelativeToClipState.Befor;
                }
                else
                {
                    // The comparison is strict, so a time equal to the previous clip's End still
                    // counts as inside that clip and gives InOtherClip.
                    if (previousClip.End < currentTime)
                    {
                        return TimelineRelativeToClipState.Befor;
                    }
                    return TimelineRelativeToClipState.InOtherClip;
                }
            }
            else if (input.End <= currentTime)
            {
                if (nextClip == null)
                {
                    return TimelineRelativeToClipState.After;
                }
                else
                {
                    // A next clip that starts exactly at currentTime takes over, which gives
                    // InOtherClip.
                    if (nextClip.Start > currentTime)
                    {
                        return TimelineRelativeToClipState.After;
                    }
                    return TimelineRelativeToClipState.InOtherClip;
                }
            }
            else
            {
                // The next neighbour is checked before the previous one, so a time overlapped by
                // both neighbours reports MixesWithNextClip.
                if (nextClip != null && nextClip.Start <= currentTime)
                {
                    return TimelineRelativeToClipState.MixesWithNextClip;
                }
                if (previousClip != null && previousClip.End >= currentTime)
                {
                    return TimelineRelativeToClipState.MixesWithPreviousClip;
                }
                return TimelineRelativeToClipState.InClip;
            }
        }

        /// <summary>
        /// Takes the difference of the Euler angles on each axis and divides it by 180, so a y
        /// change from 0 to 270 gives 1.5. eulerAngles lie between 0 and 360, so each component
        /// falls between -2 and 2 and can be negative.
        /// </summary>
        public static Vector3 GetNumberOfHalfRotations(Quaternion start, Quaternion end)
        {
            Vector3 returnVector = Vector3.zero;
            Vector3 startE = start.eulerAngles;
            Vector3 endE = end.eulerAngles;
            returnVector.x = (endE.x - startE.x) / 180.0f;
            returnVector.y = (endE.y - startE.y) / 180.0f;
            returnVector.z = (endE.z - startE.z) / 180.0f;
            return returnVector;
        }
        /// <summary>
        /// Interpolates each Euler axis on its own from start toward end and adds numberOfRotations
        /// full turns per axis. Clockwise moves the angle upward; any other direction moves it
        /// downward. The result is wrapped on one side only, so it can fall outside 0 to 360:
        /// clockwise from 350 to 10 at percent 0 returns -10.
        /// </summary>
        public static Vector3 GetRotationAtPercentage(Vector3 start, Vector3 end, float percent, Vector3Int numberOfRotations, RotationDirection rotationDirection)
        {
            Vector3 returnRotation = Vector3.zero;
            Vector3 s = start;
            Vector3 e = end;
            Vector3 delta = Vector3.zero;
            // Moves the start down one turn when it is above the end, so the clockwise path
            // increases. Example: s 350, e 10, percent 0.5 makes s -10 and gives 0. With one extra
            // turn and percent 1 the value reaches 370 and wraps to 10.
            if (rotationDirection == RotationDirection.Clockwise)
            {
                if (s.x > e.x)
                {
                    s.x -= 360.0f;
                }
                if (s.y > e.y)
                {
                    s.y -= 360.0f;
                }
                if (s.z > e.z)
                {
                    s.z -= 360.0f;
                }
                returnRotation.x = s.x + ((e.x + (360) * numberOfRotations.x) - s.x) * percent;
                returnRotation.y = s.y + ((e.y + (360) * numberOfRotations.y) - s.y) * percent;
                returnRotation.z = s.z + ((e.z + (360) * numberOfRotations.z) - s.z) * percent;
                // Only values above 360 are pulled back, one turn at a time.
                while (returnRotation.x > 360.0f)
                {
                    returnRotation.x -= 360.0f;
                }
                while (returnRotation.y > 360.0f)
                {
                    returnRotation.y -= 360.0f;
                }
                while (returnRotation.z > 360.0f)
                {
                    returnRotation.z -= 360.0f;
                }

            }
            else
            {
                // delta is the downward distance from start to end; a turn is added when the start
                // is below the end. Example: s 10, e 350 gives delta 20, and percent 0.5 gives 0.
                delta = s - e;
                if (s.x < e.x)
                {
                    delta.x += 360.0f;
                }
                if (s.y < e.y)
                {
                    delta.y += 360.0f;
                }
                if (s.z < e.z)
                {
                    delta.z += 360.0f;
                }
                returnRotation.x = s.x - ((delta.x + (360) * numberOfRotations.x)) * percent;
                returnRotation.y = s.y - ((delta.y + (360) * numberOfRotations.y)) * percent;
                returnRotation.z = s.z - ((delta.z + (360) * numberOfRotations.z)) * percent;
                // Only values below -360 are pushed up, so results between -360 and 0 stay
                // negative.
                while (returnRotation.x < -360.0f)
                {
                    returnRotation.x += 360.0f;
                }
                while (returnRotation.y < -360.0f)
                {
                    returnRotation.y += 360.0f;
                }
                while (returnRotation.z < -360.0f)
                {
                    returnRotation.z += 360.0f;
                }
            }
            return returnRotation;
        }
        /// <summary>
        /// Single-angle form of GetRotationAtPercentage, with the same direction, extra-turn and
        /// wrapping rules.
        /// </summary>
        public static float GetAngleAtPercentage(float start, float end, float percent, int numberOfRotations, RotationDirection rotationDirection)
        {
            float returnvalue = 0;
            float s = start;
            float e = end;
            float delta = 0;
            if (rotationDirection == RotationDirection.Clockwise)
            {
                if (s > e)
                {
                    s -= 360.0f;
                }
                returnvalue = s + ((e + (360) * numberOfRotations) - s) * percent;
                while (returnvalue > 360.0f)
                {
                    returnvalue -= 360.0f;
                }

            }
            else
            {
                delta = s - e;
                if (s < e)
                {
                    delta += 360.0f;
                }
                returnvalue = s - ((delta + (360) * numberOfRotations)) * percent;
                while (returnvalue < -360.0f)
                {
                    returnvalue += 360.0f;
                }
            }
            return returnvalue;
        }

        /// <summary>
        /// Maps clip progress onto a curve that repeats over several passes; iterationValue 0
        /// samples the curve once. ByNumber splits 0 to 1 into iterationValue equal passes. ByTime
        /// makes each pass iterationValue long, measured against duration. PingPong plays the odd
        /// passes backwards. Example: ByNumber 3 with PingPong at percentage 0.4 gives a step of
        /// 1/3 and progress 1.2; pass 1 is odd, so the curve is sampled at 0.8.
        /// </summary>
        public static float EvaluateCurveWithIterations(float percentage, AnimationCurve curve, float iterationValue, IterationType iterationType, IterationMode iterationMode, float duration)
        {
            if (iterationValue == 0)
            {
                return curve.Evaluate(percentage);
            }
            float stepsize = 1;
            float p = 1;
            if (iterationType == IterationType.ByNumber)
            {
                stepsize = 1 / iterationValue;
            }
            else
            {
                // stepsize is the fraction of the clip that one pass takes. For example, 2 over a
                // duration of 8 gives 0.25, which is four passes.
                stepsize = iterationValue / duration;
            }
            float passProgress = percentage / stepsize;
            int passIndex = Mathf.FloorToInt(passProgress);
            // On the last pass boundary p stays 1, so full progress ends on the curve's end rather
            // than wrapping to 0. ByTime has 1 / stepsize passes, not iterationValue.
            if (passIndex != (iterationType == IterationType.ByNumber ? iterationValue : 1 / stepsize))
            {
                p = passProgress - passIndex;
                if (iterationMode == IterationMode.PingPong)
                {
                    if (passIndex % 2 == 1)
                    {
                        p = 1 - p;
                    }
                }
            }
            return curve.Evaluate(p);
        }

        /// <summary>
        /// Turns the Euler angles, in degrees, into a rotation and passes it to the quaternion
        /// overload.
        /// </summary>
        public static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
        {
            return RotatePointAroundPivot(point, pivot, Quaternion.Euler(angles));
        }

        /// <summary>
        /// Rotates the offset from the pivot and then adds the pivot back, so the point keeps its
        /// distance from the pivot.
        /// </summary>
        public static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Quaternion rotation)
        {
            return rotation * (point - pivot) + pivot;
        }
        /// <summary>
        /// Places the transform as if its start pose were turned by angle about axis through
        /// cachedRotatePoint and then shifted so that pivot lands on point. Position and rotation
        /// are both rebuilt from startInfo on every call, so angle is the total turn, not a
        /// per-frame step. Everything is written in the space chosen by mode, so startInfo, point
        /// and cachedRotatePoint must be in that same space.
        /// </summary>
        public static void RotateAround(Transform transform, TransformStartInfo startInfo,
            Vector3 point, Vector3 cachedRotatePoint, Vector3 axis, float angle, bool setPositionOnly, SetUniverseMode mode)
        {
            Quaternion rotation = Quaternion.AngleAxis(angle, axis);
            Vector3 v = startInfo.Position - cachedRotatePoint;
            v = rotation * v;
            SetPosition(transform, point + v, mode);
            if (!setPositionOnly)
            {
                // Going back to the start rotation first keeps repeated calls from piling up
                // turns. Global then turns about a world axis, and Local turns about the
                // transform's own axes.
                SetRotation(transform, startInfo.Rotation, mode);

                if (mode == SetUniverseMode.Global)
                {
                    transform.Rotate(axis, angle, Space.World);
                }
                else
                {
                    transform.Rotate(axis, angle);
                }
            }
        }

        /// <summary>
        /// A mode that is neither Local nor Global leaves the transform unchanged.
        /// </summary>
        public static void SetPosition(Transform transform, Vector3 newPosition, SetUniverseMode mode)
        {
            if (mode == SetUniverseMode.Local)
            {
                transform.localPosition = newPosition;
                return;
            }
            if (mode == SetUniverseMode.Global)
            {
                transform.position = newPosition;
                return;
            }
        }

        /// <summary>
        /// Same dispatch as SetPosition, for rotation; any other mode changes nothing.
        /// </summary>
        public static void SetRotation(Transform transform, Quaternion newRotation, SetUniverseMode mode)
        {
            if (mode == SetUniverseMode.Local)
            {
                transform.localRotation = newRotation;
                return;
            }
            if (mode == SetUniverseMode.Global)
            {
                transform.rotation = newRotation;
                return;
            }
        }
    }
}
