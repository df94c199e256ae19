/*
 * Tests for the parent and position constraint tracks. Over a clip's ease-in, they blend a
 * constraint's overall weight and its source weights, and they hold the clip targets once the clip
 * has ended. They also check that the captured weights come back when the graph is destroyed or a
 * player stops. Each test gives one holder a constraint with sources A and B at weight 1 and
 * overall weight 0. It adds a clip from 0 to 2 seconds, then compares the weights as a string.
 */
using System.Collections.Generic;
using System.Linq;
using Solid.Timeline;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Timeline;
using Xunit;

public class ConstraintTrackTests
{
    private readonly TimelineScene scene = new TimelineScene();
    private readonly GameObject holder = new GameObject("Constrained");
    private readonly Transform a = new GameObject("A").transform, b = new GameObject("B").transform;

    /// <summary>
    /// Setting weight 0 with both sources at 1 makes "0 1 1" the untouched state that the reset
    /// tests expect to see again.
    /// </summary>
    private T Constraint<T>() where T : Constraint, new()
    {
        var constraint = holder.AddComponent<T>();
        constraint.weight = 0;
        constraint.SetSources(new List<ConstraintSource> { new ConstraintSource { sourceTransform = a, weight = 1 }, new ConstraintSource { sourceTransform = b, weight = 1 } });
        return constraint;
    }

    /// <summary>The constraint's weight and its sources' weights, rounded.</summary>
    private static string Weights(IConstraint constraint)
    {
        var sources = new List<ConstraintSource>();
        constraint.GetSources(sources);
        // The overall weight comes first, then each source in list order, so weight 0.5 with
        // sources 0.6 and 0.75 reads "0.5 0.6 0.75". Rounding to four places keeps float noise
        // from blending out of the comparison.
        return string.Join(" ", new[] { constraint.weight }.Concat(sources.Select(s => s.weight)).Select(w => System.Math.Round(w, 4)));
    }

    private SourceInfo Source(Transform transform, float weight)
    {
        // The transform is registered with the director under its own name, so the exposed
        // reference built from that name resolves to it.
        scene.Director.SetReferenceValue(transform.name, transform);
        return new SourceInfo { ExposedSourceTransform = new ExposedReference<Transform> { exposedName = transform.name }, TargetWeight = weight };
    }

    /// <summary>
    /// A gets target 0.2 and B, not listed, falls back to DefaultSourceWeight 0.5. The clip eases
    /// in over easeIn seconds.
    /// </summary>
    private (ParentConstraint, ParentConstraintTrack) Parent(double easeIn = 1)
    {
        var constraint = Constraint<ParentConstraint>();
        var (track, clip) = scene.Track<ParentConstraintTrack, ParentConstraintAsset>(constraint, 0, 2);
        clip.easeInDuration = easeIn;
        var info = ((ParentConstraintAsset)clip.asset).Info;
        info.DefaultSourceWeight = 0.5f;
        info.Sources.Add(Source(a, 0.2f));
        return (constraint, track);
    }

    [Fact]
    public void ParentConstraintTrackBlendsTheWeightsOnTheFrameLoop()
    {
        var (constraint, _) = Parent();
        scene.Play(holder);
        scene.RunTo(0.5);
        // At 0.5 s of a 1 s ease-in the clip weight is 0.5. The overall weight goes 0→1 to 0.5, A
        // goes 1→0.2 to 0.6, and B goes 1→0.5 to 0.75.
        Assert.Equal("0.5 0.6 0.75", Weights(constraint));
        scene.RunTo(1.5);
        // Past the ease-in the targets apply in full.
        Assert.Equal("1 0.2 0.5", Weights(constraint));
    }

    [Fact]
    public void AFinishedClipHoldsItsTargets()
    {
        var (constraint, _) = Parent();
        // At time 3 the clip from 0 to 2 is over, yet its targets stay.
        scene.At(3);
        Assert.Equal("1 0.2 0.5", Weights(constraint));
    }

    [Fact]
    public void ResetPutsBackTheCapturedWeightsOnlyWhenOn()
    {
        var (constraint, track) = Parent();
        scene.At(3);
        scene.Director.Stop();
        // Stopping destroys the graph, and with ResetOnPlayableDestroy on by default the captured
        // "0 1 1" returns.
        Assert.Equal("0 1 1", Weights(constraint));
        track.ResetOnPlayableDestroy = false;
        scene.At(3);
        scene.Director.Stop();
        // With the reset off, the finished clip's overall weight of 1 stays after Stop.
        Assert.Equal(1f, constraint.weight);
    }

    [Fact]
    public void TimelinePlayerResetOnStopPutsBackTheSources()
    {
        var (constraint, track) = Parent();
        track.ResetOnPlayableDestroy = false;
        var player = scene.AddPlayer();
        player.ReflectionBasedResetOnStop = true;
        player.Loop = false;
        scene.Loop = new FrameLoop(holder, scene.Host);
        scene.Loop.Begin();
        player.JumpToTime(1.5);
        Assert.Equal("1 0.2 0.5", Weights(constraint));
        // The track's own reset is off, so the restore here comes from the player's
        // reflection-based reset on Stop.
        player.Stop();
        Assert.Equal("0 1 1", Weights(constraint));
    }

    [Fact]
    public void PositionConstraintTrackBlendsTheWeightsOnTheFrameLoop()
    {
        var constraint = Constraint<PositionConstraint>();
        var (track, clip) = scene.Track<PositionConstraintTrack, PositionConstraintAsset>(constraint, 0, 2);
        clip.easeInDuration = 1;
        var info = ((PositionConstraintAsset)clip.asset).Info;
        info.Weight = 0.8f;
        info.DefaultSourceWeight = 0;
        info.Sources.Add(Source(b, 0.6f));
        scene.Play(holder);
        scene.RunTo(0.5);
        // Half of the ease-in: overall 0→0.8 gives 0.4, A 1→0 gives 0.5, and B 1→0.6 gives 0.8.
        Assert.Equal("0.4 0.5 0.8", Weights(constraint));
        // Time 4 lies after the clip, so the full targets hold.
        scene.Director.time = 4;
        scene.Director.Evaluate();
        Assert.Equal("0.8 0 0.6", Weights(constraint));
        scene.Director.Stop();
        Assert.Equal("0 1 1", Weights(constraint));
    }

    [Fact]
    public void AnUnboundTrackChangesNothing()
    {
        var (constraint, track) = Parent();
        // Without a binding the mixer has no constraint, so the weights keep their start values.
        scene.Director.SetGenericBinding(track, null);
        scene.At(1);
        Assert.Equal("0 1 1", Weights(constraint));
    }
}
