/*
 * Checks how a TransformTrack moves, turns and scales a bound cube, by building clips on one track
 * and then either evaluating the director at fixed times or stepping it on the frame loop. xUnit
 * creates a fresh class instance for each test, so each test gets its own scene, cube and lazily
 * created track. Clip creates the track on its first call and binds it to the cube's transform, so
 * every clip in a test lands on that single track. Tests set each clip's options through the
 * returned info after creating the clip, and expect those settings to apply the next time the
 * director evaluates.
 */
using Solid.Timeline;
using UnityEngine;
using UnityEngine.Timeline;
using Xunit;

public class TransformTrackTests
{
    private readonly TimelineScene scene = new TimelineScene();
    private readonly GameObject cube = new GameObject("Cube");
    private TransformTrack track;

    /// <summary>
    /// Returns the settings of a new TransformAsset clip. Later calls add clips to the same track
    /// instead of creating new tracks.
    /// </summary>
    private TransformInfo Clip(double start = 0, double duration = 2)
    {
        if (track == null)
        {
            track = scene.Timeline.CreateTrack<TransformTrack>();
            scene.Director.SetGenericBinding(track, cube.transform);
        }
        return ((TransformAsset)TimelineScene.Clip<TransformAsset>(track, start, duration).asset).Info;
    }

    [Fact]
    public void TheCubeMovesTurnsAndScalesOnTheFrameLoop()
    {
        // Relative mode measures from this start. Halfway through the two-second clip (t=1) the
        // test expects position (1,0,0)+(0,2,0)*0.5=(1,1,0), rotation 90*0.5=45 and scale
        // 1+(3-1)*0.5=2.
        cube.transform.position = new Vector3(1, 0, 0);
        var info = Clip();
        info.PositionMode = SetMode.Relative;
        info.TargetPosition = new Vector3(0, 2, 0);
        info.RotationMode = SetMode.Absolute;
        info.TargetRotation = new Vector3(0, 90, 0);
        info.ScaleMode = SetMode.Absolute;
        info.TargetScale = new Vector3(3, 3, 3);
        scene.Play(cube);
        scene.RunTo(1);
        Near.Equal(new Vector3(1, 1, 0), cube.transform.position);
        Near.Equal(new Vector3(0, 45, 0), cube.transform.eulerAngles);
        Near.Equal(new Vector3(2, 2, 2), cube.transform.localScale);
        scene.RunTo(2);
        Near.Equal(new Vector3(1, 2, 0), cube.transform.position);
        Near.Equal(new Vector3(0, 90, 0), cube.transform.eulerAngles);
    }

    [Fact]
    public void WorldSpaceTakesTheParentIntoAccountAndSelfSpaceDoesNot()
    {
        // The parent is moved by 10 and its scale is doubled. SetParent with worldPositionStays
        // false keeps the cube's local position at zero, so a world target and a local target give
        // different results.
        var parent = new GameObject("Parent").transform;
        parent.position = new Vector3(10, 0, 0);
        parent.localScale = new Vector3(2, 2, 2);
        cube.transform.SetParent(parent, false);
        var info = Clip();
        info.PositionMode = SetMode.Absolute;
        info.PositionSpace = Space.World;
        info.TargetPosition = new Vector3(14, 0, 0);
        // In world space the cube's world position lands on 14 even with the parent. In self space
        // the same 14 becomes its local position, which puts it at world 10+2*14=38.
        scene.At(2);
        Near.Equal(new Vector3(14, 0, 0), cube.transform.position);
        info.PositionSpace = Space.Self;
        // RebuildGraph makes the director recreate its playables before the self-space check.
        scene.Director.RebuildGraph();
        scene.At(2);
        Near.Equal(new Vector3(14, 0, 0), cube.transform.localPosition);
    }

    [Fact]
    public void AxisMasksKeepTheOtherAxes()
    {
        // Only the X position axis and only the Y and Z scale axes are animated. The masked axes
        // keep their starting value of 1 at the clip end.
        cube.transform.position = new Vector3(1, 1, 1);
        cube.transform.localScale = new Vector3(1, 1, 1);
        var info = Clip();
        info.PositionMode = SetMode.Absolute;
        info.TargetPosition = new Vector3(5, 5, 5);
        info.AnimatePositionForAxis = new BoolVector3 { Y = false, Z = false };
        info.ScaleMode = SetMode.Absolute;
        info.TargetScale = new Vector3(3, 3, 3);
        info.AnimateScaleForAxis = new BoolVector3 { X = false };
        scene.At(2);
        Near.Equal(new Vector3(5, 1, 1), cube.transform.position);
        Near.Equal(new Vector3(1, 3, 3), cube.transform.localScale);
    }

    [Fact]
    public void TheScaleStartIsFilteredWithTheScaleMask()
    {
        // At t=1 the X scale is halfway from the overridden start of 2 to the target of 3, giving
        // 2.5. Y and Z stay at the default 1, so the start override is not applied to masked axes.
        var info = Clip();
        info.ScaleMode = SetMode.Absolute;
        info.OverrideStartScale = true;
        info.StartScale = new Vector3(2, 2, 2);
        info.TargetScale = new Vector3(3, 3, 3);
        info.AnimateScaleForAxis = new BoolVector3 { Y = false, Z = false };
        scene.At(1);
        Near.Equal(new Vector3(2.5f, 1, 1), cube.transform.localScale);
    }

    [Fact]
    public void ReferenceTransformsComeFromTheDirector()
    {
        var start = new GameObject("Start").transform;
        start.position = new Vector3(0, 0, 2);
        var target = new GameObject("Target").transform;
        target.position = new Vector3(4, 0, 2);
        // The clip's exposed names resolve through the director's reference table. The expected
        // midpoint (2,0.5,2) lies between the start transform (0,0,2) and the target transform
        // (4,0,2) shifted by TargetPosition (0,1,0). This means TargetPosition acts as an offset
        // from the target transform.
        scene.Director.SetReferenceValue("start", start);
        scene.Director.SetReferenceValue("target", target);
        var info = Clip();
        info.PositionMode = SetMode.Absolute;
        info.OverrideStartPosition = true;
        info.ExposedStartPositionTransform.exposedName = "start";
        info.ExposedTargetPositionTransform.exposedName = "target";
        info.TargetPosition = new Vector3(0, 1, 0);
        scene.At(1);
        Near.Equal(new Vector3(2, 0.5f, 2), cube.transform.position);
    }

    [Fact]
    public void CurvesRepeatByNumberAndPingPong()
    {
        var info = Clip();
        info.PositionMode = SetMode.Absolute;
        info.TargetPosition = new Vector3(4, 0, 0);
        // Two passes over a two-second clip make each pass one second long, so at 0.5 the first
        // pass is halfway: 4*0.5=2. In ping-pong mode t=1.5 is halfway back from 4 to 0, again 2.
        // With iteration by time and a value of 0.5, each pass lasts half a second, so t=0.25 is
        // also halfway.
        info.PositionCurveIterationsValue = 2;
        scene.At(0.5);
        Near.Equal(new Vector3(2, 0, 0), cube.transform.position);
        info.PositionCurveIterationMode = IterationMode.PingPong;
        scene.At(1.5);
        Near.Equal(new Vector3(2, 0, 0), cube.transform.position);
        info.PositionCurveIterationType = IterationType.ByTime;
        info.PositionCurveIterationsValue = 0.5f;
        scene.At(0.25);
        Near.Equal(new Vector3(2, 0, 0), cube.transform.position);
    }

    [Fact]
    public void CurvePassesOfWholeSecondsRestartEachSecondAndEndOnTheTarget()
    {
        // One-second passes over four seconds put t=1.25 a quarter of the way into the second
        // pass: 8*0.25=2. At the clip end the test expects the full target of 8, not the start of
        // a new pass.
        var info = Clip(0, 4);
        info.PositionMode = SetMode.Absolute;
        info.TargetPosition = new Vector3(8, 0, 0);
        info.PositionCurveIterationType = IterationType.ByTime;
        info.PositionCurveIterationsValue = 1;
        scene.At(1.25);
        Near.Equal(new Vector3(2, 0, 0), cube.transform.position);
        scene.At(4);
        Near.Equal(new Vector3(8, 0, 0), cube.transform.position);
    }

    [Fact]
    public void EulerRotationAddsExtraTurnsInItsDirection()
    {
        var info = Clip();
        info.RotationMode = SetMode.Absolute;
        info.UseEulerAnglesForCalculation = true;
        info.TargetRotation = new Vector3(0, 90, 0);
        // One extra Y turn makes the clockwise path 90+360=450 degrees, so halfway is 225.
        // Counterclockwise, the expected 45 matches halfway along -(270+360)=-630, which is -315
        // and reads back as 45 in eulerAngles.
        info.NumberOfRotations = new Vector3Int(0, 1, 0);
        scene.At(1);
        Near.Equal(new Vector3(0, 225, 0), cube.transform.eulerAngles);
        info.RotationDirection = RotationDirection.Counterclockwise;
        scene.At(1);
        Near.Equal(new Vector3(0, 45, 0), cube.transform.eulerAngles);
    }

    [Fact]
    public void OrbitTurnsAroundAPoint()
    {
        // Orbiting (2,0,0) by 90 degrees about the world up axis ends at (0,0,-2). The cube's own
        // Y rotation turns by the same 90 degrees.
        cube.transform.position = new Vector3(2, 0, 0);
        var info = Clip();
        info.RotateAroundMode = SetUniverseMode.Global;
        info.RotationAxis = Vector3.up;
        info.TargetRotateAroundAngle = 90;
        scene.At(2);
        Near.Equal(new Vector3(0, 0, -2), cube.transform.position);
        Near.Equal(new Vector3(0, 90, 0), cube.transform.eulerAngles);
    }

    [Fact]
    public void TheSecondClipStartsFromTheFirstTargetAndOverlapsCrossFade()
    {
        // The second clip's relative move starts from the first clip's end at (4,0,0), so halfway
        // through it, at t=4, the cube is at (4,2,0).
        var first = Clip(0, 2);
        first.PositionMode = SetMode.Absolute;
        first.TargetPosition = new Vector3(4, 0, 0);
        var second = Clip(3, 2);
        second.PositionMode = SetMode.Relative;
        second.TargetPosition = new Vector3(0, 4, 0);
        scene.At(4);
        Near.Equal(new Vector3(4, 2, 0), cube.transform.position);
        // The third clip overlaps the second from 4.5 to 5. At 4.75, X must lie strictly between
        // the second clip's 4 and the third clip's 0, which shows a blend rather than either value
        // alone.
        var third = Clip(4.5, 2);
        third.PositionMode = SetMode.Absolute;
        third.TargetPosition = new Vector3(0, 0, 0);
        scene.Director.RebuildGraph();
        scene.At(4.75);
        Assert.InRange(cube.transform.position.x, 0.01f, 3.99f);
    }

    [Fact]
    public void ARelativeScaleFromItsOwnStartChainsIntoTheNextClip()
    {
        // The relative scale runs from the overridden start of 2 to 2+1=3, and OverrideEnd holds
        // it there. The second relative clip starts from that 3 and ends at 3+1=4.
        var first = Clip(0, 2);
        first.ScaleMode = SetMode.Relative;
        first.OverrideStartScale = true;
        first.StartScale = new Vector3(2, 2, 2);
        first.TargetScale = new Vector3(1, 1, 1);
        first.OverrideEnd = true;
        var second = Clip(3, 2);
        second.ScaleMode = SetMode.Relative;
        second.TargetScale = new Vector3(1, 1, 1);
        scene.At(5);
        Near.Equal(new Vector3(4, 4, 4), cube.transform.localScale);
    }

    [Fact]
    public void DestroyingTheGraphPutsTheTransformBackOnlyWithResetOn()
    {
        // Stop destroys the graph. With the track's default setting the cube returns to its
        // pre-play position of zero; with ResetOnPlayableDestroy off it keeps the halfway value
        // (2,0,0).
        var info = Clip();
        info.PositionMode = SetMode.Absolute;
        info.TargetPosition = new Vector3(4, 0, 0);
        scene.At(1);
        scene.Director.Stop();
        Near.Equal(Vector3.zero, cube.transform.position);
        track.ResetOnPlayableDestroy = false;
        scene.At(1);
        scene.Director.Stop();
        Near.Equal(new Vector3(2, 0, 0), cube.transform.position);
    }

    [Fact]
    public void AnUnboundTrackChangesNothing()
    {
        var info = Clip();
        info.PositionMode = SetMode.Absolute;
        info.TargetPosition = new Vector3(4, 0, 0);
        // With the binding cleared the track has no transform to write to, so the cube stays at
        // zero.
        scene.Director.SetGenericBinding(track, null);
        scene.At(1);
        Near.Equal(Vector3.zero, cube.transform.position);
    }
}
