/*
 * Tests TimelinePlayer against a 2 s timeline whose one clip moves a cube absolutely to x = 4,
 * driven frame by frame through a FrameLoop. The tests cover play, pause, speed, jumps, rewind,
 * looping to a marker, the white-fade loop, chapters from signal markers and the reflection-based
 * reset on Stop. Looping is off unless a test turns it on.
 */
using System.Collections.Generic;
using System.Linq;
using Solid.Timeline;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;

public class TimelinePlayerTests
{
    /// <summary>
    /// The fader records each call with the game time, so a test can check both the fade length
    /// passed and when the call happened.
    /// </summary>
    private class RecordingFader : IWhiteFader
    {
        public readonly List<string> Calls = new List<string>();
        public void Show(float time) => Calls.Add($"Show {time} at {Time.time}");
        public void Hide(float time) => Calls.Add($"Hide {time} at {Time.time}");
    }

    private readonly TimelineScene scene = new TimelineScene();
    private readonly GameObject cube = new GameObject("Cube");
    private readonly TransformTrack track;
    private readonly TimelinePlayer player;

    public TimelinePlayerTests()
    {
        TimelineClip clip;
        (track, clip) = scene.Track<TransformTrack, TransformAsset>(cube.transform, 0, 2);
        var info = ((TransformAsset)clip.asset).Info;
        info.PositionMode = SetMode.Absolute;
        info.TargetPosition = new Vector3(4, 0, 0);
        player = scene.AddPlayer();
        player.Loop = false;
        scene.Loop = new FrameLoop(cube, scene.Host);
    }

    /// <summary>
    /// Markers always uses one signal track, creating it if needed, and names each marker "at
    /// &lt;time&gt;". It assigns the shared signal to the player's private field by name. The tests
    /// pass times out of order to show the player sorts them.
    /// </summary>
    private SignalAsset Markers(string field, params double[] times)
    {
        var signal = ScriptableObject.CreateInstance<SignalAsset>();
        var signals = scene.Timeline.GetOutputTracks().OfType<SignalTrack>().FirstOrDefault() ?? scene.Timeline.CreateTrack<SignalTrack>();
        foreach (var time in times)
        {
            var marker = signals.CreateMarker<SignalEmitter>(time);
            marker.asset = signal;
            marker.name = "at " + time;
        }
        SceneLoader.Set(player, field, signal);
        return signal;
    }

    [Fact]
    public void PlayMovesTheCubeAlongTheClipAndPausesPastTheEnd()
    {
        scene.Loop.Begin();
        player.Play();
        scene.Loop.Run(1f, 0.25f);
        // After 1 s in quarter steps the cube is halfway, at x = 2.
        Assert.Equal(new Vector3(2, 0, 0), cube.transform.position);
        scene.Loop.Run(1f, 0.25f);
        Assert.Equal(new Vector3(4, 0, 0), cube.transform.position);
        scene.Loop.Step(0.25f);
        // The step that runs past the 2 s end pauses the director instead of stopping it.
        Assert.Equal(PlayState.Paused, scene.Director.state);
    }

    [Fact]
    public void PauseHoldsTheTime()
    {
        scene.Loop.Begin();
        player.Play();
        scene.Loop.Run(0.5f, 0.25f);
        player.Pause();
        scene.Loop.Run(0.5f, 0.25f);
        // Time played after Pause does not advance the player, so it stays at 0.5.
        Assert.Equal(0.5, player.CurrentTime, 6);
    }

    [Fact]
    public void SpeedScalesEachFrame()
    {
        scene.Loop.Begin();
        player.Speed = 2;
        player.Play();
        scene.Loop.Step(0.25f);
        // Speed 2 makes a 0.25 s frame advance the timeline by 0.5, to x = 1.
        Assert.Equal(0.5, player.CurrentTime, 6);
        Assert.Equal(new Vector3(1, 0, 0), cube.transform.position);
    }

    [Fact]
    public void JumpToTimeShowsThatTimeAndIgnoresNegativeTimes()
    {
        scene.Loop.Begin();
        player.JumpToTime(1.5);
        Assert.Equal(new Vector3(3, 0, 0), cube.transform.position);
        // The jump evaluates the time at once (x = 3 at 1.5) and leaves the director playing.
        Assert.Equal(PlayState.Playing, scene.Director.state);
        player.JumpToTime(-1);
        // A negative time is ignored, and the player stays at 1.5.
        Assert.Equal(1.5, player.CurrentTime, 6);
    }

    [Fact]
    public void JumpToPercentageIsAFractionOfTheDuration()
    {
        scene.Loop.Begin();
        player.JumpToPercentage(0.25);
        // The timeline lasts 2 s, so 0.25 of it is 0.5 s.
        Assert.Equal(0.5, player.CurrentTime, 6);
        Assert.Equal(new Vector3(1, 0, 0), cube.transform.position);
    }

    [Fact]
    public void RewindShowsTimeZeroAndStopsTheDirector()
    {
        scene.Loop.Begin();
        player.Play();
        scene.Loop.Run(1f, 0.25f);
        player.Rewind();
        Assert.Equal(0, player.CurrentTime);
        Assert.Equal(Vector3.zero, cube.transform.position);
        Assert.Equal(PlayState.Paused, scene.Director.state);
        // Rewind shows time 0 and then destroys the graph, which leaves the director paused.
        Assert.False(scene.Director.playableGraph.IsValid());
    }

    [Fact]
    public void LoopGoesBackToTheFirstLoopMarker()
    {
        Markers("loopSignal", 1.5, 0.5);
        player.Loop = true;
        scene.Loop.Begin();
        player.Play();
        scene.Loop.Run(2.25f, 0.25f);
        // The loop markers sit at 1.5 and 0.5, and the earlier one is used. The step past the end
        // lands on 0.5 itself, with play going on.
        Assert.Equal(0.5, player.CurrentTime, 6);
        Assert.Equal(PlayState.Playing, scene.Director.state);
    }

    [Fact]
    public void LoopWithoutLoopSignalStartsAgainAtZero()
    {
        player.Loop = true;
        scene.Loop.Begin();
        player.JumpToTime(1.75);
        scene.Loop.Run(0.5f, 0.25f);
        // Starting at 1.75, the play passes the end at 2, and with no loop signal the player goes
        // back to 0.
        Assert.Equal(0, player.CurrentTime, 6);
    }

    [Fact]
    public void WhiteFadeLoopsBehindTheFader()
    {
        var fader = new RecordingFader();
        var settings = ScriptableObject.CreateInstance<WhiteFadeSettings>();
        settings.FadeOutTime = 0.5f;
        settings.FadeStayTime = 0.25f;
        settings.FadeInTime = 1f;
        SceneLoader.Set(player, "whiteFadeHidebable", fader);
        SceneLoader.Set(player, "whiteFadeSettings", settings);
        player.Loop = true;
        player.WhiteFade = true;
        int loops = 0;
        player.OnLoop += () => loops++;
        scene.Loop.Begin();
        player.Play();
        scene.Loop.Run(1.75f, 0.25f);
        // In the first 1.75 s the fader is shown once with the fade-out time of 0.5.
        Assert.Equal(new[] { "Show 0.5 at 1.75" }, fader.Calls);
        scene.Loop.Run(0.5f, 0.25f);
        Assert.Equal(1, loops);
        Assert.Equal(0, player.CurrentTime, 6);
        // Reaching the end counts one loop and waits at time 0 with the director paused while the
        // screen is white.
        Assert.Equal(PlayState.Paused, scene.Director.state);
        scene.Loop.Run(0.25f, 0.25f);
        Assert.Equal(new[] { "Show 0.5 at 1.75", "Hide 1 at 2.5" }, fader.Calls);
        // After the stay time of 0.25 the fader hides over the fade-in time of 1, and play
        // resumes.
        Assert.Equal(PlayState.Playing, scene.Director.state);
    }

    [Fact]
    public void WhiteFadeLoopStaysPausedAfterPause()
    {
        SceneLoader.Set(player, "whiteFadeHidebable", new RecordingFader());
        SceneLoader.Set(player, "whiteFadeSettings", ScriptableObject.CreateInstance<WhiteFadeSettings>());
        player.Loop = true;
        player.WhiteFade = true;
        scene.Loop.Begin();
        player.JumpToTime(1.9);
        scene.Loop.Step(0.25f);
        player.Pause();
        scene.Loop.Run(0.5f, 0.25f);
        // A Pause during the white-fade loop wins: the director stays paused after the stay time
        // passes.
        Assert.Equal(PlayState.Paused, scene.Director.state);
    }

    [Fact]
    public void ChaptersComeFromChapterMarkersInTimeOrder()
    {
        Markers("chapterSignal", 0.5, 0);
        var chapters = player.GetChapters();
        // Markers at 0.5 and 0 come back sorted. Each chapter lasts until the next chapter or
        // until the timeline's end at 2.
        Assert.Equal(new[] { 0, 0.5 }, chapters.Select(c => c.StartTime));
        Assert.Equal(new[] { 0.5, 1.5 }, chapters.Select(c => c.ChapterUIInfo.Duration));
        // A chapter's name key is the marker's name.
        Assert.Equal("at 0.5", chapters[1].ChapterUIInfo.NameKey);
    }

    [Fact]
    public void StopPutsATransformBackWhereItWasBeforeAwake()
    {
        // The track's own reset is off, so only the player's reflection-based reset can restore
        // the cube.
        track.ResetOnPlayableDestroy = false;
        cube.transform.position = new Vector3(0, 1, 0);
        player.ReflectionBasedResetOnStop = true;
        scene.Loop.Begin();
        player.Play();
        scene.Loop.Run(1f, 0.25f);
        // Halfway through, the blend runs from (0, 1, 0) toward (4, 0, 0), giving (2, 0.5, 0).
        Assert.Equal(new Vector3(2, 0.5f, 0), cube.transform.position);
        player.Stop();
        Assert.Equal(new Vector3(0, 1, 0), cube.transform.position);
    }

    [Fact]
    public void AnAnimatorBindingIsResetThroughItsTransform()
    {
        // Binding the track to an Animator checks that the reset finds the transform through that
        // component.
        scene.Director.SetGenericBinding(track, cube.AddComponent<Animator>());
        player.ReflectionBasedResetOnStop = true;
        scene.Loop.Begin();
        cube.transform.position = new Vector3(5, 0, 0);
        player.Stop();
        // The cube was at the origin when the loop began, so Stop puts it back there even though
        // it was moved to x = 5 since.
        Assert.Equal(Vector3.zero, cube.transform.position);
    }

    [Fact]
    public void ResetFilterLimitsTheResetToItsProperties()
    {
        track.ResetOnPlayableDestroy = false;
        cube.transform.localScale = new Vector3(2, 2, 2);
        var filter = ScriptableObject.CreateInstance<TimelineResetFilter>();
        // The filter limits the reset of TransformTrack bindings to localScale.
        filter.ResetFilters.Add(new TimelineResetFilter.ResetFilter { TrackTypeName = nameof(TransformTrack), Properties = new[] { "localScale" } });
        player.TimelineResetFilter = filter;
        player.ReflectionBasedResetOnStop = true;
        scene.Loop.Begin();
        player.Play();
        scene.Loop.Run(1f, 0.25f);
        cube.transform.localScale = Vector3.one;
        player.Stop();
        Assert.Equal(new Vector3(2, 2, 2), cube.transform.localScale);
        // The scale goes back to 2, but the position is outside the filter, so it stays at the
        // halfway x = 2.
        Assert.Equal(new Vector3(2, 0, 0), cube.transform.position);
    }
}
