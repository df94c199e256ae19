/*
 * Tests a driving timeline whose TimelinePlayerActionTrack is bound to a chapter player, so its
 * clips send play commands to it. The chapter scene has chapters A, B and C starting at 0, 2 and 4
 * s, as the asserted times show. Each Action call adds a clip of 0.5 s at the given start.
 */
using Solid.Timeline;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;

public class TimelinePlayerActionTests
{
    private readonly ChapterPlayerScene chapters = new ChapterPlayerScene(2, 2, 2);
    private readonly TimelineScene drive = new TimelineScene();
    private readonly TimelinePlayerActionTrack track;

    public TimelinePlayerActionTests()
    {
        track = drive.Timeline.CreateTrack<TimelinePlayerActionTrack>();
        drive.Director.SetGenericBinding(track, chapters.Player);
        chapters.Begin();
    }

    private TimelinePlayerActionInfo Action(TimelinePlayAction action, double start)
    {
        var info = ((TimelinePlayerActionAsset)TimelineScene.Clip<TimelinePlayerActionAsset>(track, start, 0.5).asset).Info;
        info.Action = action;
        return info;
    }

    [Fact]
    public void TheDrivingTimelineCommandsTheChapterPlayer()
    {
        var jump = Action(TimelinePlayAction.JumpToChapterAndPause, 1);
        jump.Identifier = ChapterIdentifier.Name;
        jump.ChapterName = "C";
        Action(TimelinePlayAction.Play, 2);
        drive.Play(chapters.Host);
        drive.RunTo(1.25);
        // Jumping by the name C moves the chapter director to 4 and leaves it paused.
        Assert.Equal(("C", 4.0, PlayState.Paused), (chapters.Current, chapters.Director.time, chapters.Director.state));
        drive.RunTo(2.25);
        Assert.Equal(PlayState.Playing, chapters.Director.state);
        // The Play clip at 2 resumes the player, and the 0.25 s that follows moves it from 4 to
        // 4.25.
        Assert.Equal(4.25, chapters.Director.time);
    }

    [Fact]
    public void EachActionRunsOnceWhenItsClipReachesFullWeight()
    {
        Action(TimelinePlayAction.NextChapter, 0);
        Action(TimelinePlayAction.Nothing, 1);
        Action(TimelinePlayAction.PreviousChapter, 2);
        Action(TimelinePlayAction.JumpToTime, 3).JumpTime = 5;
        var byIndex = Action(TimelinePlayAction.JumpToChapterAndPlay, 4);
        byIndex.ChapterIndex = 1;
        Action(TimelinePlayAction.Pause, 5);
        Action(TimelinePlayAction.Stop, 6);

        drive.At(0.1);
        // Moving within the same clip does not repeat NextChapter, so A advances only once to B.
        drive.At(0.3);
        Assert.Equal("B", chapters.Current);
        drive.At(1.2);
        Assert.Equal("B", chapters.Current);
        // Going back into the first clip runs its action again, and B advances to C.
        drive.At(0.2);
        Assert.Equal("C", chapters.Current);
        drive.At(2.2);
        Assert.Equal("B", chapters.Current);
        drive.At(3.2);
        // JumpToTime 5 lands inside chapter C.
        Assert.Equal(("C", 5.0), (chapters.Current, chapters.Director.time));
        drive.At(4.2);
        // ChapterIndex 1 is the second chapter, B, at 2 s. The player then plays.
        Assert.Equal(("B", 2.0, PlayState.Playing), (chapters.Current, chapters.Director.time, chapters.Director.state));
        drive.At(5.2);
        Assert.Equal(PlayState.Paused, chapters.Director.state);
        drive.At(6.2);
        // The Stop action destroys the chapter director's graph.
        Assert.False(chapters.Director.playableGraph.IsValid());
    }

    [Fact]
    public void DestroyingTheGraphRunsTheResetActionWhenResetIsOn()
    {
        // The private ResetAction is set by field name, and destroying the driving graph with the
        // reset on runs it, playing the chapter player.
        SceneLoader.Set(track, "ResetAction", new TimelinePlayerActionInfo { Action = TimelinePlayAction.Play });
        drive.At(0.1);
        drive.Director.Stop();
        Assert.Equal(PlayState.Playing, chapters.Director.state);

        chapters.Player.Pause();
        track.ResetOnPlayableDestroy = false;
        drive.At(0.1);
        drive.Director.Stop();
        // With the reset off, stopping the driving graph leaves the paused player alone.
        Assert.Equal(PlayState.Paused, chapters.Director.state);
    }

    [Fact]
    public void AnUnboundTrackDoesNothing()
    {
        // With no binding, the action has no player to command, so the chapter stays A.
        drive.Director.SetGenericBinding(track, null);
        Action(TimelinePlayAction.NextChapter, 0);
        drive.At(0.1);
        Assert.Equal("A", chapters.Current);
    }
}
