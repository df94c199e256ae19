/*
 * Mixes the TransformBehaviour clips on one timeline track into one local position, rotation and
 * scale for the Transform bound to the track, and also drives rotate-around motion through
 * MixerHelper. On the first processed frame it captures the transform's local values in StartInfo
 * and scans the inputs once to learn which channels any clip animates. Each ProcessFrame resets
 * those channels to StartInfo, then walks the inputs in index order, asks MixerHelper how the
 * timeline time relates to each clip and its neighbours, and blends a start value toward a target
 * with curve-shaped weights. After each clip, CacheClipTargetValues stores that clip's end state
 * in its TransformTargetInfo so the next clip can start from it. Position, rotation and scale are
 * written once after the loop, while rotate-around is applied to the transform inside the loop.
 */
using UnityEngine;
using UnityEngine.Playables;
using UniRx;
using UnityEngine.Timeline;


namespace Solid.Timeline
{
    /// <summary>
    /// Every input of the mixer playable is cast to ScriptPlayable&lt;TransformBehaviour&gt; in
    /// CacheClipOperations and ProcessFrame, so the track may only feed inputs of that type; any
    /// other playable type makes those casts fail.
    /// </summary>
    public class TransformMixerBehaviour : ResetablePlayableBehaviour
    {
        /// <summary>
        /// When true, ProcessFrame logs every frame, each clip's state from MixerHelper, and the
        /// start, target, weight and final values it computes, so it is meant to stay off outside
        /// of inspection.
        /// </summary>
        public bool ShowDebug;
        /// <summary>
        /// Local position, rotation and scale captured from the bound transform on the first
        /// processed frame. Every frame resets the animated channels to these values before
        /// blending, ResetValues restores them, and they are the base for the first clip in
        /// CacheClipTargetValues.
        /// </summary>
        public TransformStartInfo StartInfo;

        private double lastTime;

        /// <summary>
        /// Assigned only once by CacheTransform; while it is null ResetValues does nothing. A later
        /// frame with a different bound transform replaces neither this field nor StartInfo.
        /// </summary>
        private Transform cachedTransform;

        /// <summary>
        /// Behaviour of the input handled just before the current one in ProcessFrame's loop, null
        /// while handling input 0. Its TransformTargetInfo supplies start values and relative bases
        /// for the current clip.
        /// </summary>
        private TransformBehaviour previousInput;
        /// <summary>
        /// Behaviour of input i + 1 while handling input i, or null for the last input; it is
        /// handed to MixerHelper so the state can account for the following clip.
        /// </summary>
        private TransformBehaviour nextInput;

        /// <summary>
        /// Guards CacheClipOperations so the input scan runs once; nothing in this class sets it
        /// back to false, so the flags below describe the inputs present on the first processed
        /// frame.
        /// </summary>
        private bool clipDataCached = false;
        /// <summary>
        /// Each flag is true when at least one input has a mode other than None for that channel;
        /// ProcessFrame resets and writes a channel only when its flag is set.
        /// </summary>
        private bool hasPositionClip;
        private bool hasRotationClip;
        private bool hasScaleClip;
        private bool hasRotateAroundClip;

        /// <summary>
        /// These lifecycle overrides only forward to the base class and add no behaviour of their
        /// own.
        /// </summary>
        public override void OnPlayableCreate(Playable playable)
        {
            base.OnPlayableCreate(playable);
        }

        public override void OnGraphStart(Playable playable)
        {
            base.OnGraphStart(playable);
        }

        public override void OnGraphStop(Playable playable)
        {
            base.OnGraphStop(playable);
        }

        public override void OnPlayableDestroy(Playable playable)
        {
            base.OnPlayableDestroy(playable);
        }

        public override void PrepareData(Playable playable, FrameData info)
        {
            base.PrepareData(playable, info);
        }

        /// <summary>
        /// Puts the bound transform back to the local values captured in StartInfo. Before any
        /// frame has cached a transform there is nothing to restore and StartInfo is still unset,
        /// hence the null check.
        /// </summary>
        protected override void ResetValues()
        {
            if (cachedTransform != null)
            {
                cachedTransform.localPosition = StartInfo.Position;
                cachedTransform.localRotation = StartInfo.Rotation;
                cachedTransform.localScale = StartInfo.Scale;
            }
        }

        /// <summary>
        /// Only the first transform passed in is kept; its local values at that moment become
        /// StartInfo, the rest pose that every later frame resets to. Calls after that return
        /// without reading the transform at all.
        /// </summary>
        private void CacheTransform(Transform transform)
        {
            if (cachedTransform == null)
            {
                cachedTransform = transform;
                StartInfo = new TransformStartInfo
                {
                    Position = transform.localPosition,
                    Rotation = transform.localRotation,
                    Scale = transform.localScale
                };
            }
        }

        /// <summary>
        /// Computes the state a clip reaches once fully played and stores it in
        /// input.TransformTargetInfo. The base is StartInfo for the first clip, otherwise
        /// previousInput.TransformTargetInfo, so end states chain from clip to clip in input order.
        /// For each channel, None copies the base, Relative adds the clip's transformed offset to
        /// the base or to the clip's own start when its start override is set, and Absolute takes
        /// the clip's target. Position, scale and Euler-path rotation results pass through the
        /// clip's AnimateXForAxis.GetFiltered with the base as first argument; quaternion-path
        /// rotations do not.
        /// </summary>
        private void CacheClipTargetValues(TransformBehaviour input, TransformBehaviour previousInput, Transform transform)
        {
            // First clip in the chain: every channel is measured from the rest pose in StartInfo.
            if (previousInput == null)
            {
                switch (input.Info.PositionMode)
                {
                    case SetMode.None:
                        input.TransformTargetInfo.Position = StartInfo.Position;
                        break;
                    // Example: with StartInfo.Position (1,0,0) and TransformDirection returning
                    // (0,2,0), the stored end position is (1,2,0) before filtering against
                    // StartInfo.Position.
                    case SetMode.Relative:
                        if (input.Info.OverrideStartPosition)
                        {
                            input.TransformTargetInfo.Position = 
                                input.Info.AnimatePositionForAxis.GetFiltered(StartInfo.Position, 
                                    input.Info.GetStartPosition(transform) +
                                    input.Info.TransformDirection(transform, input.Info.TargetPosition));
                        }
                        else
                        {
                            input.TransformTargetInfo.Position = 
                                input.Info.AnimatePositionForAxis.GetFiltered(StartInfo.Position, StartInfo.Position +
                                                                 input.Info.TransformDirection(transform,
                                                                     input.Info.TargetPosition));
                        }

                        break;
                    // Absolute ignores the base for the value itself; the base only serves as the
                    // first argument of the filter.
                    case SetMode.Absolute:
                        input.TransformTargetInfo.Position = 
                            input.Info.AnimatePositionForAxis.GetFiltered(StartInfo.Position, input.Info.GetTargetPosition(transform));
                        break;
                }

                switch (input.Info.RotationMode)
                {
                    case SetMode.None:
                        input.TransformTargetInfo.Rotation = StartInfo.Rotation;
                        break;
                    case SetMode.Relative:
                        // The Euler path adds angles component-wise, so a start of 30 degrees on y
                        // plus a target of 90 on y gives 120 on y before Quaternion.Euler rebuilds
                        // the rotation.
                        if (input.Info.UseEulerAnglesForCalculation)
                        {
                            if (input.Info.OverrideStartRotation)
                            {
                                input.TransformTargetInfo.Rotation = 
                                    Quaternion.Euler(
                                        input.Info.AnimateRotationForAxis.GetFiltered(StartInfo.Rotation.eulerAngles, input.Info.GetStartRotation(transform).eulerAngles +
                                                                   input.Info.GetTargetRotation(transform).eulerAngles));
                            }
                            else
                            {
                                input.TransformTargetInfo.Rotation = Quaternion.Euler(
                                    input.Info.AnimateRotationForAxis.GetFiltered(StartInfo.Rotation.eulerAngles, StartInfo.Rotation.eulerAngles +
                                                               input.Info.GetTargetRotation(transform).eulerAngles));
                            }
                        }
                        else
                        {
                            // The quaternion path composes rotations instead of adding angles: the
                            // start rotation is multiplied on the left of the transformed target,
                            // and the result is not passed through the axis filter.
                            if (input.Info.OverrideStartRotation)
                            {
                                input.TransformTargetInfo.Rotation = input.Info.GetStartRotation(transform) *
                                                                    input.Info.TransformRotation(transform,
                                                                        input.Info.GetTargetRotation(transform)
                                                                            .eulerAngles);
                            }
                            else
                            {
                                input.TransformTargetInfo.Rotation = StartInfo.Rotation *
                                                                    input.Info.TransformRotation(transform,
                                                                        input.Info.GetTargetRotation(transform)
                                                                            .eulerAngles);
                            }
                        }

                        break;
                    // Absolute Euler targets are filtered against the start angles; the quaternion
                    // path takes the transformed target rotation as is.
                    case SetMode.Absolute:
                        if (input.Info.UseEulerAnglesForCalculation)
                        {
                            input.TransformTargetInfo.Rotation = Quaternion.Euler(
                                input.Info.AnimateRotationForAxis.GetFiltered(StartInfo.Rotation.eulerAngles, input.Info.GetTargetRotation(transform).eulerAngles));
                        }
                        else
                        {
                            input.TransformTargetInfo.Rotation = input.Info.TransformRotation(transform,
                                input.Info.GetTargetRotation(transform).eulerAngles);
                        }

                        break;
                }

                switch (input.Info.ScaleMode)
                {
                    case SetMode.None:
                        input.TransformTargetInfo.Scale = StartInfo.Scale;
                        break;
                    // Relative scale is additive: a base of (1,1,1) with TransformScale returning
                    // (0.5,0.5,0.5) gives (1.5,1.5,1.5), not a multiplied scale.
                    case SetMode.Relative:
                        if (input.Info.OverrideStartScale)
                        {
                            input.TransformTargetInfo.Scale = input.Info.AnimateScaleForAxis.GetFiltered(StartInfo.Scale,
                                input.Info.GetStartScale(transform) + input.Info.TransformScale(transform, input.Info.TargetScale));
                        }
                        else
                        {
                            input.TransformTargetInfo.Scale =
                                input.Info.AnimateScaleForAxis.GetFiltered(StartInfo.Scale,
                                StartInfo.Scale + input.Info.TransformScale(transform, input.Info.TargetScale));
                        }
                        break;
                    case SetMode.Absolute:
                        input.TransformTargetInfo.Scale =
                            input.Info.AnimateScaleForAxis.GetFiltered(StartInfo.Scale, input.Info.GetTargetScale(transform));
                        break;
                }
            }
            else
            {
                // Later clips build on the previous clip's stored end state instead of StartInfo,
                // so a channel left at None carries the previous clip's value forward unchanged.
                switch (input.Info.PositionMode)
                {
                    case SetMode.None:
                        input.TransformTargetInfo.Position = previousInput.TransformTargetInfo.Position;
                        break;
                    case SetMode.Relative:
                        if (input.Info.OverrideStartPosition)
                        {
                            input.TransformTargetInfo.Position =
                                input.Info.AnimatePositionForAxis.GetFiltered(previousInput.TransformTargetInfo.Position, input.Info.GetStartPosition(transform) + input.Info.TransformDirection(transform,input.Info.TargetPosition));
                        }
                        else
                        {
                            // Example: previous end position (1,2,0) and a transformed offset of
                            // (0,0,3) give (1,2,3), so a relative clip continues from where the
                            // previous clip ended.
                            input.TransformTargetInfo.Position = input.Info.AnimatePositionForAxis.GetFiltered(
                                previousInput.TransformTargetInfo.Position,
                                previousInput.TransformTargetInfo.Position +
                                input.Info.TransformDirection(transform, input.Info.TargetPosition));
                        }

                        break;
                    case SetMode.Absolute:
                        input.TransformTargetInfo.Position =
                            input.Info.AnimatePositionForAxis.GetFiltered(previousInput.TransformTargetInfo.Position, input.Info.GetTargetPosition(transform));
                        break;
                }

                switch (input.Info.RotationMode)
                {
                    case SetMode.None:
                        input.TransformTargetInfo.Rotation = previousInput.TransformTargetInfo.Rotation;
                        break;
                    case SetMode.Relative:
                        if (input.Info.UseEulerAnglesForCalculation)
                        {
                            // With OverrideStartRotation on the Euler path, the relative target
                            // starts from the clip's own start rotation and is filtered against
                            // StartInfo.Rotation, not against the previous clip's rotation.
                            if (input.Info.OverrideStartRotation)
                            {
                                input.TransformTargetInfo.Rotation = Quaternion.Euler(
                                    input.Info.AnimateRotationForAxis.GetFiltered(StartInfo.Rotation.eulerAngles,
                                        input.Info.GetStartRotation(transform).eulerAngles + input.Info.GetTargetRotation(transform).eulerAngles));
                            }
                            else
                            {
                                input.TransformTargetInfo.Rotation = Quaternion.Euler(
                                    input.Info.AnimateRotationForAxis.GetFiltered(previousInput.TransformTargetInfo.Rotation.eulerAngles,
                                        previousInput.TransformTargetInfo.Rotation.eulerAngles +
                                        input.Info.GetTargetRotation(transform).eulerAngles));
                            }
                        }
                        else
                        {
                            if (input.Info.OverrideStartRotation)
                            {
                                input.TransformTargetInfo.Rotation = input.Info.GetStartRotation(transform) *
                                                                    input.Info.TransformRotation(transform,
                                                                        input.Info.GetTargetRotation(transform)
                                                                            .eulerAngles);
                            }
                            else
                            {
                                // Quaternion relative rotations stack: the previous clip's end
                                // rotation times this clip's transformed rotation.
                                input.TransformTargetInfo.Rotation = previousInput.TransformTargetInfo.Rotation *
                                                                    input.Info.TransformRotation(transform,
                                                                        input.Info.GetTargetRotation(transform)
                                                                            .eulerAngles);
                            }
                        }

                        break;
                    case SetMode.Absolute:
                        if (input.Info.UseEulerAnglesForCalculation)
                        {
                            input.TransformTargetInfo.Rotation = Quaternion.Euler(
                                input.Info.AnimateRotationForAxis.GetFiltered(previousInput.TransformTargetInfo.Rotation.eulerAngles, input.Info.GetTargetRotation(transform).eulerAngles));
                        }
                        else
                        {
                            input.TransformTargetInfo.Rotation = input.Info.TransformRotation(transform,
                                input.Info.GetTargetRotation(transform).eulerAngles);
                        }

                        break;
                }

                switch (input.Info.ScaleMode)
                {
                    case SetMode.None:
                        input.TransformTargetInfo.Scale = previousInput.TransformTargetInfo.Scale;
                        break;
                    case SetMode.Relative:
                        // With OverrideStartScale the relative target starts from the clip's own
                        // start scale and is filtered against StartInfo.Scale rather than the
                        // previous clip's scale.
                        if (input.Info.OverrideStartScale)
                        {
                            input.TransformTargetInfo.Scale = input.Info.AnimateScaleForAxis.GetFiltered(StartInfo.Scale,
                                input.Info.GetStartScale(transform) + input.Info.TransformScale(transform, input.Info.TargetScale));
                        }
                        else
                        {
                            input.TransformTargetInfo.Scale =
                                input.Info.AnimateScaleForAxis.GetFiltered(previousInput.TransformTargetInfo.Scale, previousInput.TransformTargetInfo.Scale +
                                 input.Info.TransformScale(transform, input.Info.TargetScale));
                        }
                        break;
                    case SetMode.Absolute:
                        input.TransformTargetInfo.Scale =
                            input.Info.AnimateScaleForAxis.GetFiltered(previousInput.TransformTargetInfo.Scale, input.Info.GetTargetScale(transform));
                        break;
                }
            }
        }

        /// <summary>
        /// Scans every input once and records which channels any clip animates. ProcessFrame uses
        /// these flags to decide which channels to reset to StartInfo at the start of a frame and
        /// which to write at the end, so a channel no clip animates is never written by this mixer.
        /// RotateAroundMode is not part of this scan.
        /// </summary>
        private void CacheClipOperations(Playable playable)
        {
            if (!clipDataCached)
            {
                clipDataCached = true;
                hasPositionClip = false;
                hasRotationClip = false;
                hasScaleClip = false;

                var inputCount = playable.GetInputCount();
                for (var i = 0; i < inputCount; i++)
                {
                    // Same cast as in ProcessFrame; the behaviour's Info holds the per-channel
                    // modes being tested.
                    var input = ((ScriptPlayable<TransformBehaviour>)playable.GetInput(i)).GetBehaviour();

                    if (input.Info.PositionMode != SetMode.None)
                    {
                        hasPositionClip = true;
                    }

                    if (input.Info.RotationMode != SetMode.None)
                    {
                        hasRotationClip = true;
                    }

                    if (input.Info.ScaleMode != SetMode.None)
                    {
                        hasScaleClip = true;
                    }
                }
            }
        }

        /// <summary>
        /// Called by the playable graph for each evaluated frame. Returns early when the track is
        /// not bound to a Transform; otherwise caches the transform and channel flags, resets
        /// animated channels to StartInfo, folds every input in index order into running start and
        /// end values, and writes the final local position, rotation and scale. Neighbours are
        /// taken by input index, previousInput for i - 1 and nextInput for i + 1, so index order is
        /// the order in which clips chain.
        /// </summary>
        public override void 
            ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            if (ShowDebug)
            {
                Debug.Log("ProcessFrame");
            }

            // playerData is the object bound to the track; anything that is not a Transform, null
            // included, makes the frame a no-op.
            var transform = playerData as Transform;

            if (transform == null)
                return;

            // Must run before StartInfo is read below, because on the first frame this call is
            // what fills StartInfo.
            CacheTransform(transform);

            CacheClipOperations(playable);

            var inputCount = playable.GetInputCount();

            // Time comes from the graph's first root playable rather than this mixer's local time,
            // because it is compared directly with each clip's Start and End.
            var timelineTime = playable.GetGraph().GetRootPlayable(0).GetTime();

            lastTime = timelineTime;

            // Running start values; clip blocks below may replace them, and a later clip can
            // inherit whatever an earlier clip left here when it does not pick its own start.
            var startPosition = StartInfo.Position;
            var startRotation = StartInfo.Rotation;
            // Rotate-around angles start at 0 degrees each frame; they are not carried between
            // frames.
            var startRotateAroundAngle = 0f;
            var startScale = StartInfo.Scale;

            // Final result accumulator init value
            var endPosition = StartInfo.Position;
            var endRotation = StartInfo.Rotation;
            var endRotateAroundAngle = 0f;
            var endScale = StartInfo.Scale;

            // We set our clip0 to the initial position, since we cant know in wich direction we are blending, always starting by "from the first"
            // And since some clips might not want to modify all values and we only have one instance of the cached transform object, we also need to revert this object fully
            if (hasPositionClip)
            {
                // Resetting here means a channel whose flag is set but which no clip ends up
                // writing this frame shows the StartInfo value, apart from changes made by
                // rotate-around calls.
                transform.localPosition = StartInfo.Position;
            }

            if (hasRotationClip)
            {
                transform.localRotation = StartInfo.Rotation;
            }

            if (hasScaleClip)
            {
                transform.localScale = StartInfo.Scale;
            }

            // Per clip flags for overrideing rotations/positions in between and optimize return of native values 
            bool blendingPos = false;
            bool blendingRot = false;
            bool blendingRotAnchor = false;
            bool blendingScale = false;
            // Clips values
            previousInput = null;

            // Inputs are handled strictly in index order. Every path through the body, each
            // continue included, ends by setting previousInput to the current behaviour, so it
            // always names the last handled input.
            for (var i = 0; i < inputCount; i++)
            {
                // Timeline's mixing weight for this input, typically 0 outside the clip and
                // ramping inside blends; several lines below override it to 1.
                var inputWeight = playable.GetInputWeight(i);
                var input = (ScriptPlayable<TransformBehaviour>)playable.GetInput(i);

                var inputBehaviour = input.GetBehaviour();
                // Negative before the clip starts, and clamped from above to the clip length: with
                // Start 2, End 5 and timeline time 7 it becomes 3, so times after the end read as
                // the clip's last moment.
                var clipRelativeTime = timelineTime - inputBehaviour.Start;

                if (clipRelativeTime > (inputBehaviour.End - inputBehaviour.Start))
                    clipRelativeTime = inputBehaviour.End - inputBehaviour.Start;

                // Example: timeline time 3.5 in a clip from 2 to 5 with Duration 3 gives
                // clipRelativeTime 1.5 and clipPercentage 0.5; before the clip it is negative. A
                // zero Duration gives infinity or NaN in double division rather than an exception.
                var clipDuration = inputBehaviour.Duration;
                var clipPercentage = (float)(clipRelativeTime / clipDuration);

                // The last input has no following neighbour, so nextInput is cleared instead of
                // keeping the value from the previous iteration.
                if (i < inputCount - 1)
                {
                    var nextInputPlayable = (ScriptPlayable<TransformBehaviour>)playable.GetInput(i + 1);
                    nextInput = nextInputPlayable.GetBehaviour();
                }
                else
                {
                    nextInput = null;
                }

                // MixerHelper classifies the timeline time against this clip and its neighbours;
                // every channel block below branches on this state.
                var timelineRelativeToClipState = MixerHelper.GetTimelineRelativeToClipState(timelineTime, inputBehaviour, previousInput, nextInput);
                if (ShowDebug)
                    Debug.Log("timelineRelativeToClipState " + i + " " + timelineRelativeToClipState);

                // A clip that has not started yet, while the state is InOtherClip, contributes
                // nothing to this frame, but its end state is still cached so the
                // TransformTargetInfo chain stays complete for the clips after it.
                if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InOtherClip &&
                    clipPercentage < 0)
                {
                    CacheClipTargetValues(inputBehaviour, previousInput, transform);
                    previousInput = inputBehaviour;
                    continue;
                }

                // When the timeline clip has a blend-in, this ease-in is treated as 0, which also
                // leaves easeOutFactor at 1 below and makes vanillaEasePercentage equal
                // clipPercentage when Duration is the divisor.
                var easeInDuration = inputBehaviour.EaseInDuration;
                if (inputBehaviour.Clip.hasBlendIn)
                    easeInDuration = 0d;

                // Likewise the clip's ease-out is treated as 0 when the clip has a blend-out.
                var easeOutDuration = inputBehaviour.Clip.easeOutDuration;
                if (inputBehaviour.Clip.hasBlendOut)
                    easeOutDuration = 0d;
                // Length of the tail where the clip fades out, the longer of ease-out and mix-out;
                // ease-out 0.5 and mix-out 1 give 1.
                var mixOutDuration = Mathf.Max((float)easeOutDuration, (float)inputBehaviour.Clip.mixOutDuration);

                // Progress over the part of the clip after its ease-in: Duration 4, ease-in 1 and
                // clip time 2.5 give (2.5 - 1) / (4 - 1) = 0.5. It is negative during the ease-in
                // and 0 where the ease-in ends.
                var vanillaEasePercentage = (float)((clipRelativeTime - easeInDuration) / (clipDuration - easeInDuration));
                // Holds progress through the ease-in, clipRelativeTime / easeInDuration: 0.25 s
                // into a 1 s ease-in gives 0.25. It passes 1 after the ease-in, and stays 1 when
                // there is no ease-in.
                var easeOutFactor = 1f;
                if(easeInDuration != 0d)
                {
                    easeOutFactor = (float)(clipRelativeTime / easeInDuration);
                }
                // At or past the clip end with no ease-out, full weight holds the clip's final
                // value regardless of Timeline's weight.
                if (clipPercentage >= 1f && easeOutDuration == 0d)
                    inputWeight = 1f;
                // From the start of the blend-out tail onward the weight is forced to 1: Duration
                // 4, mix-out 1 and clip time 3 give 3 / (4 - 1) = 1.
                if (inputBehaviour.Clip.hasBlendOut && (float)(clipRelativeTime / (clipDuration - mixOutDuration)) >= 1)
                    inputWeight = 1f;
                var modifiedInputWeight = inputWeight * inputBehaviour.Info.PositionCurve.Evaluate(vanillaEasePercentage);

                // With OverrideStart the clip's own start values apply immediately instead of
                // being reached gradually over the ease-in.
                if (inputBehaviour.Info.OverrideStart)
                    easeOutFactor = 1f;

                // Position: choose a start, choose a target, pick a weight for the current state,
                // then lerp and filter into endPosition.
                if (inputBehaviour.Info.PositionMode != SetMode.None)
                {
                    blendingPos = true;
                    // The iteration settings let the position curve repeat or change across the
                    // clip's Duration before the weight is scaled by Timeline's input weight.
                    modifiedInputWeight = inputWeight * MixerHelper.EvaluateCurveWithIterations(vanillaEasePercentage, inputBehaviour.Info.PositionCurve,
                        inputBehaviour.Info.PositionCurveIterationsValue, inputBehaviour.Info.PositionCurveIterationType,
                        inputBehaviour.Info.PositionCurveIterationMode, (float)inputBehaviour.Duration);

                    // With a start-position override and vanillaEasePercentage not past 1, the
                    // clip's own start position is used in the InClip state, or in the Befor state
                    // when OverrideStart is set; && binds tighter than || in this condition.
                    if (inputBehaviour.Info.OverrideStartPosition && vanillaEasePercentage <= 1)
                    {
                        if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor && inputBehaviour.Info.OverrideStart ||
                            timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InClip)
                        {
                            var clipStart = inputBehaviour.Info.GetStartPosition(transform);
                            // Slides from the running start to the clip's start over the ease-in:
                            // running start (0,0,0), clip start (2,0,0) and easeOutFactor 0.25
                            // give (0.5,0,0). Vector3.Lerp clamps, so once easeOutFactor exceeds 1
                            // it is the clip's start exactly.
                            clipStart = Vector3.Lerp(startPosition, clipStart, easeOutFactor);
                            startPosition = inputBehaviour.Info.AnimatePositionForAxis.GetFiltered(startPosition, clipStart);
                            if (ShowDebug)
                                Debug.Log("startPosition " + startPosition);
                        }
                        else if (previousInput != null)
                        {
                            // Continue from the previous clip's stored end only when that clip has
                            // OverrideEnd while this one is not past 1, or when the clips overlap;
                            // otherwise startPosition keeps what earlier clips left in it.
                            if (previousInput.Info.OverrideEnd && vanillaEasePercentage <= 1 ||
                                previousInput.End > inputBehaviour.Start)
                            {
                                startPosition = previousInput.TransformTargetInfo.Position;
                                if (ShowDebug)
                                    Debug.Log("start " + startPosition + " from previos clip");
                            }
                        }
                        else
                        {
                            // Without a previous clip: outside the Befor state the clip's start
                            // position is used, filtered against StartInfo.Position; in the Befor
                            // state the rest pose is used.
                            if (inputBehaviour.Info.OverrideStartPosition &&
                                timelineRelativeToClipState != MixerHelper.TimelineRelativeToClipState.Befor)
                            {
                                var clipStart = inputBehaviour.Info.GetStartPosition(transform);
                                startPosition = inputBehaviour.Info.AnimatePositionForAxis.GetFiltered(StartInfo.Position, clipStart);
                            }
                            else
                            {
                                startPosition = StartInfo.Position;
                            }

                            if (ShowDebug)
                                Debug.Log("start " + startPosition);
                        }
                    }
                    else
                    {
                        // No start override for this clip, or it is past 1: the start comes from
                        // the previous clip or the rest pose only.
                        if (previousInput != null)
                        {
                            if (previousInput.Info.OverrideEnd && vanillaEasePercentage <= 1 ||
                                previousInput.End > inputBehaviour.Start)
                            {
                                startPosition = previousInput.TransformTargetInfo.Position;
                                if (ShowDebug)
                                    Debug.Log("start " + startPosition + " from previos clip");
                            }
                        }
                        else
                        {
                            if (inputBehaviour.Info.OverrideStartPosition &&
                                timelineRelativeToClipState != MixerHelper.TimelineRelativeToClipState.Befor)
                            {
                                var clipStart = inputBehaviour.Info.GetStartPosition(transform);
                                startPosition = inputBehaviour.Info.AnimatePositionForAxis.GetFiltered(StartInfo.Position, clipStart);
                            }
                            else
                            {
                                startPosition = StartInfo.Position;
                            }

                            if (ShowDebug)
                                Debug.Log("start " + startPosition);
                        }
                    }
                    // Lerp of two clips
                    Vector3 targetPosition = startPosition;
                    // Absolute clips aim at their fixed target; Relative clips aim at start plus
                    // the transformed offset, e.g. start (1,0,0) plus (0,0,3) gives (1,0,3), so a
                    // relative clip moves from wherever the chain left it.
                    if (inputBehaviour.Info.PositionMode == SetMode.Absolute)
                    {
                        targetPosition = inputBehaviour.Info.GetTargetPosition(transform);
                    }
                    else if (inputBehaviour.Info.PositionMode == SetMode.Relative)
                    {
                        var clipEnd = inputBehaviour.Info.TransformDirection(transform, inputBehaviour.Info.TargetPosition);
                        targetPosition = targetPosition + clipEnd;
                    }

                    // In the Befor state with OverrideStart the clip holds its start value fully,
                    // since target and start are the same and the weight is 1.
                    if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor && inputBehaviour.Info.OverrideStart)
                    {
                        targetPosition = startPosition;

                        modifiedInputWeight = 1;
                    }
                    else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After && inputBehaviour.Info.OverrideEnd)
                    {
                        // In the After state with OverrideEnd the weight of 1 holds the clip's
                        // target after it ends.
                        modifiedInputWeight = 1;
                    }
                    else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip)
                    {
                        // While overlapping the previous clip, blending begins from the
                        // endPosition produced by the clips already handled this frame, so the
                        // crossfade starts where the previous clip currently is.
                        startPosition = endPosition;
                    }
                    else if(timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithNextClip)
                    {

                    }
                    else
                    {
                        if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InOtherClip)
                        {
                            // InOtherClip gives full weight, so the result is this clip's target.
                            modifiedInputWeight = 1;
                        }
                        else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor)
                        {
                            // In the Befor state without OverrideStart a weight of 0 leaves the
                            // result at startPosition.
                            modifiedInputWeight = 0;
                        }
                        else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After)
                        {
                            // After the clip without OverrideEnd, only its end state is cached.
                            // The continue also skips this clip's rotation, rotate-around and
                            // scale blocks, and clearing blendingPos means that, unless a later
                            // clip sets it again, the position reset to StartInfo above stays in
                            // place.
                            CacheClipTargetValues(inputBehaviour, previousInput, transform);
                            previousInput = inputBehaviour;
                            blendingPos = false;
                            continue;
                        }
                        else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InClip)
                        {
                            // Past the eased range the weight comes from the clip's ease-out
                            // percentage, or stays at 1 when OverrideEnd holds the target.
                            if (vanillaEasePercentage > 1)
                            {
                                if (!inputBehaviour.Info.OverrideEnd)
                                    modifiedInputWeight = (float)inputBehaviour.GetEaseOutPercentage(clipRelativeTime);
                                else
                                {
                                    modifiedInputWeight = 1;
                                }

                            }
                        }
                    }

                    if (ShowDebug)
                        Debug.Log("From:+" + startPosition.ToString("F4") + " to:" + targetPosition.ToString("F4") + " t:" +
                                  modifiedInputWeight);

                    // Unclamped so curve values outside 0..1 can overshoot: start (0,0,0), target
                    // (2,0,0) and weight 1.2 give (2.4,0,0).
                    targetPosition = Vector3.LerpUnclamped(startPosition, targetPosition, modifiedInputWeight);
                    // The filter takes start and blended target; this becomes the running result
                    // that a MixesWithPreviousClip state in the next clip starts from.
                    endPosition = inputBehaviour.Info.AnimatePositionForAxis.GetFiltered(startPosition, targetPosition);
                    if (ShowDebug)
                        Debug.Log("final " + endPosition.ToString("F4"));
                }

                // Rotation follows the position pattern, but the ease-in slide uses
                // Quaternion.Slerp and the start value is not filtered; the Euler and quaternion
                // paths then differ in curve evaluation and interpolation.
                if (inputBehaviour.Info.RotationMode != SetMode.None)
                {
                    blendingRot = true;
                    // Extra turn counts are used only on the Euler path, via
                    // MixerHelper.GetRotationAtPercentage, and are zeroed during the ease-out.
                    var rotations = inputBehaviour.Info.NumberOfRotations;
                    if (inputBehaviour.Info.OverrideStartRotation)
                    {
                        if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor && inputBehaviour.Info.OverrideStart ||
                            timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InClip)
                        {
                            var clipStart = inputBehaviour.Info.GetStartRotation(transform);
                            // Quaternion.Slerp clamps its factor, so easeOutFactor above 1 simply
                            // gives the clip's start rotation.
                            startRotation = Quaternion.Slerp(startRotation, clipStart, easeOutFactor);
                        }
                        else if (previousInput != null)
                        {
                            // Same rule as for position: inherit the previous clip's stored end
                            // rotation only when it has OverrideEnd while this clip is not past 1,
                            // or when the clips overlap.
                            if (previousInput.Info.OverrideEnd && vanillaEasePercentage <= 1 ||
                                previousInput.End > inputBehaviour.Start)
                            {
                                startRotation = previousInput.TransformTargetInfo.Rotation;
                            }
                        }
                        else
                        {
                            if (inputBehaviour.Info.OverrideStartRotation &&
                                timelineRelativeToClipState != MixerHelper.TimelineRelativeToClipState.Befor)
                            {
                                startRotation = inputBehaviour.Info.GetStartRotation(transform);
                            }
                            else
                            {
                                startRotation = StartInfo.Rotation;
                            }

                        }
                    }
                    else
                    {
                        if (previousInput != null)
                        {
                            if (previousInput.Info.OverrideEnd && vanillaEasePercentage <= 1 ||
                                previousInput.End > inputBehaviour.Start)
                            {
                                startRotation = previousInput.TransformTargetInfo.Rotation;
                            }
                        }
                        else if (inputBehaviour.Info.OverrideStartRotation &&
                                 timelineRelativeToClipState != MixerHelper.TimelineRelativeToClipState.Befor)
                        {
                            startRotation = inputBehaviour.Info.GetStartRotation(transform);
                        }
                        else
                        {
                            startRotation = StartInfo.Rotation;
                        }
                    }

                    // The Euler path evaluates RotationCurve directly, without the iteration
                    // settings the quaternion path applies below.
                    if (inputBehaviour.Info.UseEulerAnglesForCalculation)
                    {
                        modifiedInputWeight = inputWeight *
                                              inputBehaviour.Info.RotationCurve.Evaluate(vanillaEasePercentage);

                        // Target angles default to the start; Absolute replaces them, Relative
                        // adds the transformed clip rotation's Euler angles, e.g. start y 30 plus
                        // 90 gives 120.
                        var targetEulerAngles = startRotation.eulerAngles;
                        if (inputBehaviour.Info.RotationMode == SetMode.Absolute)
                        {
                            targetEulerAngles = inputBehaviour.Info.GetTargetRotation(transform).eulerAngles;
                        }
                        else if (inputBehaviour.Info.RotationMode == SetMode.Relative)
                        {
                            var clipEnd =
                                inputBehaviour.Info.TransformRotation(transform, inputBehaviour.Info.TargetRotation);
                            if (inputBehaviour.Info.UseEulerAnglesForCalculation)
                                targetEulerAngles = targetEulerAngles + clipEnd.eulerAngles;
                            else
                                targetEulerAngles = clipEnd * targetEulerAngles;
                        }

                        if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor && inputBehaviour.Info.OverrideStart)
                        {
                            targetEulerAngles = startRotation.eulerAngles;

                            modifiedInputWeight = 1;
                        }
                        else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After && inputBehaviour.Info.OverrideEnd)
                        {
                            modifiedInputWeight = 1;
                        }
                        else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip)
                        {
                            // While overlapping the previous clip, interpolation starts from the
                            // rotation the clips handled so far produced this frame.
                            startRotation = endRotation;
                        }
                        else
                        {
                            if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InOtherClip)
                            {
                                modifiedInputWeight = 1;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor)
                            {
                                modifiedInputWeight = 0;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After)
                            {
                                // After the clip without OverrideEnd: cache the end state and skip
                                // the rest of this clip, including its rotate-around and scale
                                // blocks.
                                CacheClipTargetValues(inputBehaviour, previousInput, transform);
                                previousInput = inputBehaviour;
                                blendingRot = false;
                                continue;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InClip)
                            {
                                // In the ease-out the interpolation runs backwards: start and
                                // target are swapped, the weight becomes 1 minus the ease-out
                                // percentage, and the extra turn counts are zeroed.
                                if (vanillaEasePercentage > 1)
                                {
                                    if (!inputBehaviour.Info.OverrideEnd)
                                    {
                                        modifiedInputWeight =
                                            1 - (float) inputBehaviour.GetEaseOutPercentage(clipRelativeTime);
                                        var previousStartRotation = startRotation;
                                        startRotation = Quaternion.Euler(targetEulerAngles);
                                        targetEulerAngles = previousStartRotation.eulerAngles;
                                    }
                                    else
                                    {
                                        modifiedInputWeight =
                                            1;
                                    }
                                    rotations = Vector3Int.zero;
                                }
                            }
                            
                        }
                        
                        if (ShowDebug)
                            Debug.Log("From:+" + startRotation.eulerAngles + " to:" + targetEulerAngles +
                                      " t:" + modifiedInputWeight);

                        // MixerHelper interpolates the Euler angles with the weight, extra turns
                        // and RotationDirection; the result is then filtered per axis against the
                        // start angles.
                        var newRotation = MixerHelper.GetRotationAtPercentage(startRotation.eulerAngles,
                            targetEulerAngles, modifiedInputWeight, rotations, inputBehaviour.Info.RotationDirection);

                        endRotation = Quaternion.Euler(inputBehaviour.Info.AnimateRotationForAxis.GetFiltered(startRotation.eulerAngles, newRotation));
                    }
                    else
                    {
                        // The quaternion path evaluates the curve with the same iteration settings
                        // used for position and scale.
                        modifiedInputWeight = inputWeight *
                                              MixerHelper.EvaluateCurveWithIterations(vanillaEasePercentage,
                                                  inputBehaviour.Info.RotationCurve,
                                                  inputBehaviour.Info.RotationCurveIterationsValue,
                                                  inputBehaviour.Info.RotationCurveIterationType,
                                                  inputBehaviour.Info.RotationCurveIterationMode,
                                                  (float) inputBehaviour.Duration);

                        var targetRotation = startRotation;
                        if (inputBehaviour.Info.RotationMode == SetMode.Absolute)
                        {
                            targetRotation = inputBehaviour.Info.GetTargetRotation(transform);
                        }
                        else if (inputBehaviour.Info.RotationMode == SetMode.Relative)
                        {
                            // Relative rotation on this path composes: the transformed clip
                            // rotation is multiplied on the left of the start rotation.
                            targetRotation =
                                inputBehaviour.Info.TransformRotation(transform, inputBehaviour.Info.TargetRotation) *
                                targetRotation;
                        }

                        if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor && inputBehaviour.Info.OverrideStart)
                        {
                            targetRotation = startRotation;

                            modifiedInputWeight = 1;
                        }
                        else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After && inputBehaviour.Info.OverrideEnd)
                        {
                            modifiedInputWeight = 1;
                        }
                        else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip)
                        {
                            startRotation = endRotation;
                        }
                        else
                        {
                            if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InOtherClip)
                            {
                                modifiedInputWeight = 1;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor)
                            {
                                modifiedInputWeight = 0;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After)
                            {
                                CacheClipTargetValues(inputBehaviour, previousInput, transform);
                                previousInput = inputBehaviour;
                                blendingRot = false;
                                continue;
                            }
                            else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InClip)
                            {
                                if (vanillaEasePercentage > 1)
                                {
                                    if (!inputBehaviour.Info.OverrideEnd)
                                    {
                                        // Backwards ease-out: with ease-out percentage 0.25 the
                                        // weight is 0.75, placing the result three quarters of the
                                        // way from the clip target back toward the start rotation.
                                        modifiedInputWeight =
                                            1 - (float) inputBehaviour.GetEaseOutPercentage(clipRelativeTime);
                                        var previousStartRotation = startRotation;
                                        startRotation = targetRotation;
                                        targetRotation = previousStartRotation;
                                    }
                                    else
                                    {
                                        modifiedInputWeight =
                                            1;
                                    }
                                    rotations = Vector3Int.zero;
                                }
                            }

                        }

                        if (ShowDebug)
                            Debug.Log("From:+" + startRotation.eulerAngles + " to:" + targetRotation +
                                      " t:" + modifiedInputWeight);

                        // Quaternion.Slerp clamps the weight to 0..1, so curve overshoot is not
                        // extrapolated here, unlike position.
                        endRotation = Quaternion.Slerp(startRotation, targetRotation, modifiedInputWeight);
                    }

                    if (ShowDebug)
                        Debug.Log("final " + endRotation.eulerAngles);
                }

                // Unlike the other channels, rotate-around writes to the transform inside the loop
                // through MixerHelper, passing StartInfo and the clip's pivot settings. Its angle
                // is not read from TransformTargetInfo; the previous clip's
                // TargetRotateAroundAngle is used only when that clip has OverrideEnd or this clip
                // mixes with it.
                if (inputBehaviour.Info.RotateAroundMode != SetUniverseMode.None)
                {
                    blendingRotAnchor = true;
                    var rotations = 0;
                    if (inputBehaviour.Info.NumberOfRotateArounds > 0)
                        rotations = inputBehaviour.Info.NumberOfRotateArounds - 1;
                    // The turn count used below is NumberOfRotateArounds as is; it is zeroed
                    // during the ease-out.
                    rotations = inputBehaviour.Info.NumberOfRotateArounds;
                    if (previousInput != null)
                    {
                        // In the Befor state the rest pose is restored unless the previous clip
                        // holds its end, and the start angle is applied when OverrideStart is set.
                        // The continue then skips this clip's scale block and its end-state
                        // caching.
                        if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor)
                        {
                            if(!previousInput.Info.OverrideEnd)
                            {
                                MixerHelper.SetPosition(transform, StartInfo.Position, inputBehaviour.Info.RotateAroundMode);
                                if(!inputBehaviour.Info.RotateAroundSetPositionOnly)
                                    MixerHelper.SetRotation(transform, StartInfo.Rotation, inputBehaviour.Info.RotateAroundMode);
                                
                            }
                            if (inputBehaviour.Info.OverrideStart)
                            {
                                startRotateAroundAngle = inputBehaviour.Info.StartRotateAroundAngle;
                                MixerHelper.RotateAround(transform, StartInfo, inputBehaviour.Info.RotateAroundPoint, inputBehaviour.Info.CachedRotateAroundPoint, 
                                    inputBehaviour.Info.RotationAxis, startRotateAroundAngle, inputBehaviour.Info.RotateAroundSetPositionOnly, inputBehaviour.Info.RotateAroundMode);
                            }
                            previousInput = inputBehaviour;
                            continue;
                        }
                        else if (inputBehaviour.GetEaseOutPercentage(clipRelativeTime) > 0)
                        {
                            startRotateAroundAngle = 0;
                        }
                        else if(timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InClip)
                        {
                            if (previousInput.Info.OverrideEnd)
                            {
                                // Ramps the start angle from the previous clip's target to this
                                // clip's start over the ease-in: 90 to 30 with easeOutFactor 0.5
                                // gives 60; Mathf.Lerp clamps the factor.
                                startRotateAroundAngle = Mathf.Lerp(previousInput.Info.TargetRotateAroundAngle,
                                    inputBehaviour.Info.StartRotateAroundAngle, easeOutFactor);
                            }
                            else
                            {
                                startRotateAroundAngle = Mathf.Lerp(0,
                                    inputBehaviour.Info.StartRotateAroundAngle, easeOutFactor);
                            }
                        }
                        else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After)
                        {
                            // After the clip, OverrideEnd keeps its target angle applied;
                            // otherwise only the last input restores the rest pose, so a later
                            // clip is not overwritten by an earlier one ending.
                            if (inputBehaviour.Info.OverrideEnd)
                            {
                                endRotateAroundAngle = inputBehaviour.Info.TargetRotateAroundAngle;
                                MixerHelper.RotateAround(transform, StartInfo, inputBehaviour.Info.RotateAroundPoint, inputBehaviour.Info.CachedRotateAroundPoint,
                                    inputBehaviour.Info.RotationAxis, endRotateAroundAngle, inputBehaviour.Info.RotateAroundSetPositionOnly, inputBehaviour.Info.RotateAroundMode);
                            }
                            else
                            {
                                if (i == inputCount - 1)
                                {
                                    MixerHelper.SetPosition(transform, StartInfo.Position, inputBehaviour.Info.RotateAroundMode);
                                    if (!inputBehaviour.Info.RotateAroundSetPositionOnly)
                                        MixerHelper.SetRotation(transform, StartInfo.Rotation, inputBehaviour.Info.RotateAroundMode);
                                }
                            }
                            previousInput = inputBehaviour;
                            continue;
                        }
                        else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip)
                        {
                            // Example: previous End 6 and this Start 5 give an overlap of 1; clip
                            // time 0.25 gives 0.25, so the angle moves from a previous target of
                            // 90 toward a start of 30 and reaches 75.
                            var overlapDuration = previousInput.End - inputBehaviour.Start;
                            var overlapPercentage = (float) (clipRelativeTime / overlapDuration);
                            startRotateAroundAngle = Mathf.Lerp(previousInput.Info.TargetRotateAroundAngle,
                                inputBehaviour.Info.StartRotateAroundAngle, overlapPercentage);
                        }
                        else
                        {
                            // Any other state leaves the transform as it is for this clip.
                            previousInput = inputBehaviour;
                            continue;
                        }
                    }
                    else
                    {
                        // Without a previous clip the same rules apply, with 0 standing in for a
                        // previous target angle.
                        if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor)
                        {
                            MixerHelper.SetPosition(transform, StartInfo.Position, inputBehaviour.Info.RotateAroundMode);
                            if (!inputBehaviour.Info.RotateAroundSetPositionOnly)
                                MixerHelper.SetRotation(transform, StartInfo.Rotation, inputBehaviour.Info.RotateAroundMode);
                            if (inputBehaviour.Info.OverrideStart)
                            {
                                startRotateAroundAngle = inputBehaviour.Info.StartRotateAroundAngle;
                                MixerHelper.RotateAround(transform, StartInfo, inputBehaviour.Info.RotateAroundPoint, inputBehaviour.Info.CachedRotateAroundPoint,
                                    inputBehaviour.Info.RotationAxis, startRotateAroundAngle, inputBehaviour.Info.RotateAroundSetPositionOnly, inputBehaviour.Info.RotateAroundMode);
                            }
                            previousInput = inputBehaviour;
                            continue;
                        }
                        else if (inputBehaviour.GetEaseOutPercentage(clipRelativeTime) > 0)
                        {
                            startRotateAroundAngle = 0;
                        }
                        else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InClip)
                        {
                            startRotateAroundAngle = Mathf.Lerp(0,
                                inputBehaviour.Info.StartRotateAroundAngle, easeOutFactor);
                        }
                        else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After)
                        {
                            if (inputBehaviour.Info.OverrideEnd)
                            {
                                endRotateAroundAngle = inputBehaviour.Info.TargetRotateAroundAngle;
                                MixerHelper.RotateAround(transform, StartInfo, inputBehaviour.Info.RotateAroundPoint, inputBehaviour.Info.CachedRotateAroundPoint,
                                    inputBehaviour.Info.RotationAxis, endRotateAroundAngle, inputBehaviour.Info.RotateAroundSetPositionOnly, inputBehaviour.Info.RotateAroundMode);
                            }
                            else
                            {
                                if (i == inputCount - 1)
                                {
                                    MixerHelper.SetPosition(transform, StartInfo.Position, inputBehaviour.Info.RotateAroundMode);
                                    if (!inputBehaviour.Info.RotateAroundSetPositionOnly)
                                        MixerHelper.SetRotation(transform, StartInfo.Rotation, inputBehaviour.Info.RotateAroundMode);
                                }
                            }
                            previousInput = inputBehaviour;
                            continue;
                        }
                        else
                        {
                            previousInput = inputBehaviour;
                            continue;
                        }
                    }

                    // The rotate-around weight uses RotateAroundCurve directly, without iteration
                    // settings.
                    modifiedInputWeight = inputWeight *
                                          inputBehaviour.Info.RotateAroundCurve.Evaluate(vanillaEasePercentage);

                    var targetRotateAroundAngle = inputBehaviour.Info.TargetRotateAroundAngle;

                    if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor &&
                             inputBehaviour.Info.OverrideStart)
                    {
                        targetRotateAroundAngle = startRotateAroundAngle;

                        modifiedInputWeight = 1;
                    }
                    else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After &&
                             inputBehaviour.Info.OverrideEnd)
                    {
                        modifiedInputWeight = 1;
                    }
                    else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip)
                    {
                        // In the overlap the target equals the start angle computed from the
                        // overlap lerp above, so that angle drives both ends of the interpolation.
                        targetRotateAroundAngle = startRotateAroundAngle;
                    }
                    else
                    {
                        if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InOtherClip)
                        {
                            // InOtherClip reaches here only through the positive ease-out check;
                            // the clip is skipped without calling RotateAround.
                            modifiedInputWeight = 1;
                            previousInput = inputBehaviour;
                            continue;
                        }
                        else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor)
                        {
                            modifiedInputWeight = 0;
                            previousInput = inputBehaviour;
                            continue;


                        }
                        else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After)
                        {
                            CacheClipTargetValues(inputBehaviour, previousInput, transform);
                            previousInput = inputBehaviour;
                            blendingRotAnchor = false;
                            continue;
                        }
                        else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InClip)
                        {
                            if (vanillaEasePercentage > 1)
                            {
                                if (!inputBehaviour.Info.OverrideEnd)
                                {
                                    // Same backwards ease-out as rotation: angles swapped, weight
                                    // 1 minus the ease-out percentage, extra turns zeroed.
                                    modifiedInputWeight =
                                        1 - (float) inputBehaviour.GetEaseOutPercentage(clipRelativeTime);
                                    var previousStartAngle = startRotateAroundAngle;
                                    startRotateAroundAngle = targetRotateAroundAngle;
                                    targetRotateAroundAngle = previousStartAngle;
                                }
                                else
                                {
                                    modifiedInputWeight =
                                        1;
                                }
                                rotations = 0;
                            }

                        }
                    }

                    // MixerHelper turns start angle, target angle, weight, turns and direction
                    // into one angle, which is applied around the clip's pivot immediately.
                    endRotateAroundAngle = MixerHelper.GetAngleAtPercentage(startRotateAroundAngle, targetRotateAroundAngle, modifiedInputWeight, rotations, inputBehaviour.Info.RotateAroundDirection);
                    MixerHelper.RotateAround(transform, StartInfo, inputBehaviour.Info.RotateAroundPoint, inputBehaviour.Info.CachedRotateAroundPoint,
                        inputBehaviour.Info.RotationAxis, endRotateAroundAngle, inputBehaviour.Info.RotateAroundSetPositionOnly, inputBehaviour.Info.RotateAroundMode);
                }

                // Scale mirrors position, including the iteration-aware curve, but the final
                // interpolation clamps the weight.
                if (inputBehaviour.Info.ScaleMode != SetMode.None)
                {
                    blendingScale = true;
                    modifiedInputWeight = inputWeight * MixerHelper.EvaluateCurveWithIterations(vanillaEasePercentage,
                        inputBehaviour.Info.ScaleCurve, inputBehaviour.Info.ScaleCurveIterationsValue, inputBehaviour.Info.ScaleCurveIterationType,
                        inputBehaviour.Info.ScaleCurveIterationMode, (float)inputBehaviour.Duration);

                    if (inputBehaviour.Info.OverrideStartScale)
                    {
                        if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor && inputBehaviour.Info.OverrideStart ||
                            timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InClip)
                        {
                            var clipStart = inputBehaviour.Info.GetStartScale(transform);
                            // Slides from the running start scale to the clip's start scale over
                            // the ease-in, clamped once easeOutFactor passes 1.
                            clipStart = Vector3.Lerp(startScale, clipStart, easeOutFactor);
                            startScale = inputBehaviour.Info.AnimateScaleForAxis.GetFiltered(startScale, clipStart);
                        }
                        else if (previousInput != null)
                        {
                            if (previousInput.Info.OverrideEnd && vanillaEasePercentage <= 1 ||
                                previousInput.End > inputBehaviour.Start)
                            {
                                // Inherit the previous clip's stored end scale only when it has
                                // OverrideEnd while this clip is not past 1, or when the clips
                                // overlap.
                                startScale = previousInput.TransformTargetInfo.Scale;
                            }
                        }
                        else
                        {
                            if (inputBehaviour.Info.OverrideStartScale &&
                                timelineRelativeToClipState != MixerHelper.TimelineRelativeToClipState.Befor)
                            {
                                var clipStart = inputBehaviour.Info.GetStartScale(transform);
                                // Without a previous clip, the clip's own start scale is filtered
                                // against the running startScale, which at this point is still
                                // StartInfo.Scale unless an earlier clip changed it.
                                startScale = inputBehaviour.Info.AnimateScaleForAxis.GetFiltered(startScale, clipStart);
                            }
                            else
                            {
                                startScale = StartInfo.Scale;
                            }
                        }
                    }
                    else
                    {
                        if (previousInput != null)
                        {
                            if (previousInput.Info.OverrideEnd && vanillaEasePercentage <= 1 ||
                                previousInput.End > inputBehaviour.Start)
                            {
                                startScale = previousInput.TransformTargetInfo.Scale;
                            }
                        }
                        else if (inputBehaviour.Info.OverrideStartScale &&
                                 timelineRelativeToClipState != MixerHelper.TimelineRelativeToClipState.Befor)
                        {
                            var clipStart = inputBehaviour.Info.GetStartScale(transform);
                            startScale = inputBehaviour.Info.AnimateScaleForAxis.GetFiltered(startScale, clipStart);
                        }
                        else
                        {
                            startScale = StartInfo.Scale;
                        }
                    }

                    // Absolute replaces the target; Relative adds the transformed TargetScale,
                    // e.g. start (1,1,1) plus (0.5,0.5,0.5) gives (1.5,1.5,1.5).
                    var targetScale = startScale;

                    if (inputBehaviour.Info.ScaleMode == SetMode.Absolute)
                    {
                        targetScale = inputBehaviour.Info.GetTargetScale(transform);
                    }
                    else if (inputBehaviour.Info.ScaleMode == SetMode.Relative)
                    {
                        var clipEnd = inputBehaviour.Info.TransformScale(transform, inputBehaviour.Info.TargetScale);
                        targetScale = targetScale + clipEnd;
                    }

                    if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor && inputBehaviour.Info.OverrideStart)
                    {
                        targetScale = startScale;

                        modifiedInputWeight = 1;
                    }
                    else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After && inputBehaviour.Info.OverrideEnd)
                    {
                        modifiedInputWeight = 1;
                    }
                    else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.MixesWithPreviousClip)
                    {
                        // While overlapping the previous clip, scaling starts from the scale the
                        // clips handled so far produced this frame.
                        startScale = endScale;
                    }
                    else
                    {
                        if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InOtherClip)
                        {
                            modifiedInputWeight = 1;
                        }
                        else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.Befor)
                        {
                            modifiedInputWeight = 0;
                        }
                        else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.After)
                        {
                            // After the clip without OverrideEnd: cache the end state and clear
                            // blendingScale so the reset value stays unless a later clip blends
                            // scale.
                            CacheClipTargetValues(inputBehaviour, previousInput, transform);
                            previousInput = inputBehaviour;
                            blendingScale = false;
                            continue;
                        }
                        else if (timelineRelativeToClipState == MixerHelper.TimelineRelativeToClipState.InClip)
                        {
                            // Past the eased range the weight follows the ease-out percentage
                            // directly, without swapping start and target, or stays at 1 with
                            // OverrideEnd.
                            if (vanillaEasePercentage > 1)
                            {
                                if (!inputBehaviour.Info.OverrideEnd)
                                    modifiedInputWeight = (float)inputBehaviour.GetEaseOutPercentage(clipRelativeTime);
                                else
                                {
                                    modifiedInputWeight = 1;
                                }
                            }
                        }
                    }

                    // Vector3.Lerp clamps the weight, so a curve value of 1.3 acts as 1 and scale
                    // never overshoots the target.
                    targetScale = Vector3.Lerp(startScale, targetScale, modifiedInputWeight);

                    endScale = inputBehaviour.Info.AnimateScaleForAxis.GetFiltered(startScale, targetScale);
                }

                // Reached only by clips that did not continue above; stores this clip's end state
                // so the next input's relative targets and inherited start values build on it.
                CacheClipTargetValues(inputBehaviour, previousInput, transform);
                previousInput = inputBehaviour;
            }

            // Each blending flag is set by any clip that reaches its channel block and cleared by
            // a clip that leaves it through the After state, so the last such clip decides whether
            // the channel is written. The non-short-circuit & gives the same result as && on these
            // booleans.
            if (hasPositionClip & blendingPos)
            {
                transform.localPosition = endPosition;
                if (ShowDebug)
                    Debug.Log("Set " + endPosition.ToString("F4"));
            }

            if (hasRotationClip & blendingRot)
            {
                // Written after every input has been folded in, so only the accumulated rotation
                // reaches the transform, not the intermediate per-clip values.
                transform.localRotation = endRotation;
                if (ShowDebug)
                    Debug.Log("Set " + endRotation.eulerAngles.ToString("F4"));
            }

            if (hasScaleClip & blendingScale)
            {
                // Scale has no debug log, unlike position and rotation.
                transform.localScale = endScale;
            }
        }
    }
}
