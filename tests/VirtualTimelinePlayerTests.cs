/*
 * Checks a VirtualTimelinePlayer that chains two TimelinePlayer parts into one timeline. The
 * constructor builds a 10-second scene and a 20-second scene. Each has a transform clip across its
 * whole length and a signal marker at its middle, which serves as its chapter signal. It then runs
 * one frame loop over every object. Overall times map onto the parts in order, so 0 to 10 is the
 * first part and 10 to 30 is the second.
 */
using System.Collections.Generic;
using System.Linq;
using Solid.Timeline;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;

public class VirtualTimelinePlayerTests
{
    private readonly List<TimelinePlayer> parts = new List<TimelinePlayer>();
    private readonly List<GameObject> objects = new List<GameObject>();
    private readonly VirtualTimelinePlayer player;
    private readonly FrameLoop loop;

    public VirtualTimelinePlayerTests()
    {
        // Each part has looping switched off. The tests expect playback to pass from the end of
        // one part into the next, and from the last part back to the first.
        foreach (var length in new[] { 10.0, 20.0 })
        {
            var scene = new TimelineScene();
            var cube = new GameObject("Cube");
            var (_, clip) = scene.Track<TransformTrack, TransformAsset>(cube.transform, 0, length);
            var signal = ScriptableObject.CreateInstance<SignalAsset>();
            var marker = scene.Timeline.CreateTrack<SignalTrack>().CreateMarker<SignalEmitter>(length / 2);
            marker.asset = signal;
            marker.name = "middle of " + length;
            var part = scene.AddPlayer();
            SceneLoader.Set(part, "chapterSignal", signal);
            part.Loop = false;
            parts.Add(part);
            objects.Add(cube);
            objects.Add(scene.Host);
        }
        var host = new GameObject("Virtual");
        player = host.AddComponent<VirtualTimelinePlayer>();
        SceneLoader.Set(player, "timelinePlayers", parts);
        objects.Add(host);
        loop = new FrameLoop(objects.ToArray());
        loop.Begin();
    }

    [Fact]
    public void PlayRunsThroughThePartsAsOneTimeline()
    {
        // Duration is 10+20=30. After 10 seconds of play the second part is running, and after 5
        // more seconds the overall time is 15, with the first part paused and reset to 0.
        Assert.Equal(30, player.Duration);
        player.Play();
        loop.Run(10f, 0.5f);
        Assert.Equal(PlayState.Playing, parts[1].GetComponent<PlayableDirector>().state);
        loop.Run(5f, 0.5f);
        Assert.Equal(15, player.CurrentTime, 1);
        Assert.Equal(PlayState.Paused, parts[0].GetComponent<PlayableDirector>().state);
        Assert.Equal(0, parts[0].CurrentTime);
    }

    [Fact]
    public void SwitchingWithoutPlayHoldsTheNewPartAtItsTime()
    {
        // Switching to part 1 at its own time of 3 without playing shows an overall time of
        // 10+3=13, which stays fixed while the loop runs.
        player.SwitchToTimeline(1, false, 3);
        loop.Run(1f, 0.5f);
        Assert.Equal(13, player.CurrentTime, 6);
        Assert.All(parts, p => Assert.Equal(PlayState.Paused, p.GetComponent<PlayableDirector>().state));
    }

    [Fact]
    public void APausedJumpWithinThePartPlaysOnIntoTheNextPart()
    {
        // From a paused jump to 8, three seconds of running cross the end of the first part and
        // reach 11 overall, which is time 1 in the second part.
        player.JumpToTime(8);
        loop.Run(3f, 0.5f);
        Assert.Equal(11, player.CurrentTime, 1);
    }

    [Fact]
    public void PastTheLastPartItStartsTheFirstAgain()
    {
        // With 0.5 seconds left in the last part, one second of running wraps around to the first
        // part, which is playing at 0.5.
        player.JumpToTime(29.5);
        loop.Run(1f, 0.5f);
        Assert.Equal(PlayState.Playing, parts[0].GetComponent<PlayableDirector>().state);
        Assert.Equal(0.5, player.CurrentTime, 6);
    }

    [Fact]
    public void PauseAndStopActOnTheCurrentPart()
    {
        // After one second of play, pausing keeps the time at 1 through another second. Stop
        // leaves the first part's director without a valid graph.
        player.Play();
        loop.Run(1f, 0.5f);
        player.Pause();
        loop.Run(1f, 0.5f);
        Assert.Equal(1, player.CurrentTime, 6);
        player.Stop();
        Assert.False(parts[0].GetComponent<PlayableDirector>().playableGraph.IsValid());
    }

    [Fact]
    public void SpeedGoesToEveryPart()
    {
        player.Speed = 2;
        Assert.All(parts, p => Assert.Equal(2, p.Speed));
    }

    [Fact]
    public void JumpToTimeFindsThePartAndIgnoresTimesOutsideThem()
    {
        // A time of 12 lands 2 seconds into the second part and starts it playing. Times of 31 and
        // -1 lie outside 0 to 30 and leave the time at 12. A percentage of 0.5 gives 0.5*30=15.
        player.JumpToTime(12);
        Assert.Equal(12, player.CurrentTime, 6);
        Assert.Equal(PlayState.Playing, parts[1].GetComponent<PlayableDirector>().state);
        player.JumpToTime(31);
        player.JumpToTime(-1);
        Assert.Equal(12, player.CurrentTime, 6);
        player.JumpToPercentage(0.5);
        Assert.Equal(15, player.CurrentTime, 6);
    }

    [Fact]
    public void RewindGoesBackToTheFirstPart()
    {
        // Rewind returns to an overall time of 0 and pauses every part, so running the loop
        // afterwards does not advance the time.
        player.JumpToTime(25);
        loop.Run(1f, 0.5f);
        player.Rewind();
        Assert.Equal(0, player.CurrentTime, 6);
        Assert.All(parts, p => Assert.Equal(PlayState.Paused, p.GetComponent<PlayableDirector>().state));
        loop.Run(1f, 0.5f);
        Assert.Equal(0, player.CurrentTime, 6);
    }

    [Fact]
    public void ChaptersAreShiftedOntoTheChainedTimeline()
    {
        // The mid-part markers, at 5 and 10 in each part's own time, become 5 and 10+10=20 on the
        // chained timeline. The second chapter takes its marker's name.
        var chapters = player.GetChapters();
        Assert.Equal(new[] { 5.0, 20.0 }, chapters.Select(c => c.StartTime));
        Assert.Equal("middle of 20", chapters[1].Name);
    }
}
