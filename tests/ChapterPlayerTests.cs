/*
 * Checks how the chapter player lists and orders the chapters it reads from the chapter track,
 * including invisible, sorted and same-named merged chapters. It also checks how a UI time on that
 * list maps to a timeline time. Further cases cover the default start sought on start, the jump
 * methods and their events, the start and end offsets a chapter can carry, and the chapter track's
 * numbering of clips in edit mode. Each case builds its own ChapterPlayerScene, changes settings,
 * then calls Begin.
 */
using System.Collections.Generic;
using System.Linq;
using Solid.Timeline;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;

public class ChapterPlayerTests
{
    [Fact]
    public void ChaptersAreListedByClipStartAndInvisibleOnesAddNoUITime()
    {
        var scene = new ChapterPlayerScene(10, 3, 5);
        // B spans 10–13 on the timeline but, being invisible, gives no UI time: the UI starts are
        // 0, 10, 10 and the duration is 10 + 5 = 15.
        scene.Infos[1].Invisible = true;
        scene.Begin();
        var chapters = scene.Player.GetChapters();
        Assert.Equal(new[] { "A", "B", "C" }, chapters.Select(c => c.ChapterUIInfo.NameKey));
        Assert.Equal(new[] { 0.0, 10, 10 }, chapters.Select(c => c.ChapterUIInfo.StartTime));
        Assert.Equal(15, scene.Player.Duration);
        Assert.Same(scene.TrackInfo, scene.Player.GetTrackInfo());
    }

    [Fact]
    public void SortIndexOrdersTheChaptersAndTheDefaultStart()
    {
        var scene = new ChapterPlayerScene(2, 3, 4);
        scene.TrackInfo.SortByChapterSortingIndex = true;
        scene.Infos[0].SortIndex = 2;
        scene.Infos[1].SortIndex = 0;
        scene.Infos[2].SortIndex = 1;
        // Sorted as B, C, A with lengths 3, 4, 2, the UI starts are 0, 3, 7, and the director
        // starts at 2, B's timeline start, since B now comes first.
        scene.Begin();
        var chapters = scene.Player.GetChapters();
        Assert.Equal(new[] { "B", "C", "A" }, chapters.Select(c => c.ChapterUIInfo.NameKey));
        Assert.Equal(new[] { 0.0, 3, 7 }, chapters.Select(c => c.ChapterUIInfo.StartTime));
        Assert.Equal(2, scene.Director.time);
        Assert.Equal("B", scene.Current);
    }

    [Fact]
    public void ChaptersWithTheSameNameMergeAndUITimeMapsIntoThem()
    {
        var scene = new ChapterPlayerScene(2, 3, 4);
        scene.TrackInfo.MergeChaptersWithSameName = true;
        // C on 5–9 is renamed A and merges with A on 0–2: the merged chapter lasts 2 + 4 = 6, its
        // members start at UI 0 and 2, and B follows at 6.
        scene.Infos[2].NameKey = "A";
        scene.Begin();
        var chapters = scene.Player.GetChapters();
        var container = Assert.IsType<TimelineChapterContainer>(chapters[0]);
        Assert.Equal(6, container.ChapterUIInfo.Duration);
        Assert.Equal(new[] { 0.0, 2 }, container.RelativeUIInfos.Select(u => u.StartTime));
        Assert.Equal(6, chapters[1].ChapterUIInfo.StartTime);
        Assert.Equal(0, scene.Infos[2].SortIndex);
        // UI 3 is 1 into the second member, so the director goes to 5 + 1 = 6; UI 7 is 1 into B,
        // giving 2 + 1 = 3.
        scene.Player.JumpToTime(3);
        Assert.Equal(6, scene.Director.time);
        Assert.Equal(PlayState.Playing, scene.Director.state);
        scene.Player.JumpToTime(7);
        Assert.Equal(3, scene.Director.time);
    }

    [Fact]
    public void MergedChaptersMovedOnTheBarTakeTheirMembersAlong()
    {
        var scene = new ChapterPlayerScene(3, 2, 4, 1);
        scene.TrackInfo.SortByChapterSortingIndex = true;
        scene.TrackInfo.MergeChaptersWithSameName = true;
        // On the timeline Drive runs 0–3, Specs 3–5, Drive 5–9 and Specs 9–10. The sort indexes
        // put Specs first, filling UI 0–3 with members of 2 and 1 s, then Drive at UI 3–6 and
        // 6–10.
        var names = new[] { "Drive", "Specs", "Drive", "Specs" };
        var sortIndexes = new[] { 1, 0, 3, 2 };
        for (int i = 0; i < 4; i++)
        {
            scene.Infos[i].NameKey = names[i];
            scene.Infos[i].SortIndex = sortIndexes[i];
        }
        scene.Begin();
        var drive = Assert.IsType<TimelineChapterContainer>(scene.Player.GetChapters()[1]);
        Assert.Equal(new[] { 3.0, 6 }, drive.RelativeUIInfos.Select(u => u.StartTime));
        // UI 7.5 is 1.5 into the second Drive member, which starts at 5, giving 6.5; UI 9.5
        // likewise gives 8.5.
        scene.Player.JumpToTime(7.5);
        Assert.Equal((6.5, 7.5), (scene.Director.time, scene.Player.CurrentTime));
        scene.Player.JumpToTime(9.5);
        Assert.Equal((8.5, 9.5), (scene.Director.time, scene.Player.CurrentTime));
        // UI 10, the very end, lands at 9, where the last Drive member ends.
        scene.Player.JumpToTime(10);
        Assert.Equal(9, scene.Director.time);
    }

    [Fact]
    public void AwakeSeeksTheDefaultStartTime()
    {
        // The default start is tried as seconds (2.5 is inside B on 2–5), as a chapter index (B
        // starts at 2), not set (0, in A) and as a signal marker at 3.5 inside B.
        var seconds = new ChapterPlayerScene(2, 3);
        seconds.TrackInfo.DefaultStartTimeType = TrackInfo.StartTimeTypes.Seconds;
        seconds.TrackInfo.DefaultStartTimeSeconds = 2.5;
        seconds.Begin();
        Assert.Equal(2.5, seconds.Director.time);
        Assert.Equal("B", seconds.Current);

        var chapter = new ChapterPlayerScene(2, 3);
        chapter.TrackInfo.DefaultStartTimeType = TrackInfo.StartTimeTypes.Chapter;
        chapter.TrackInfo.DefaultStartTimeChapterIndex = 1;
        chapter.Begin();
        Assert.Equal(2, chapter.Director.time);

        var none = new ChapterPlayerScene(2, 3).Begin();
        Assert.Equal(0, none.Director.time);
        Assert.Equal("A", none.Current);

        var marker = new ChapterPlayerScene(2, 3);
        marker.Timeline.CreateTrack<SignalTrack>().CreateMarker<SignalEmitter>(3.5).name = "go";
        marker.TrackInfo.DefaultStartTimeType = TrackInfo.StartTimeTypes.SignalMarker;
        marker.TrackInfo.DefaultStartTimeSignalMarkerName = "go";
        marker.Begin();
        Assert.Equal((3.5, "B"), (marker.Director.time, marker.Current));
    }

    [Fact]
    public void JumpsMoveTheDirectorAndTellTheListeners()
    {
        var scene = new ChapterPlayerScene(2, 3, 4);
        scene.TrackInfo.SaveAndRestore = true;
        scene.Begin();
        var jumps = new List<double>();
        var saves = new List<double>();
        scene.Player.OnJumpToTime += t => jumps.Add(t);
        scene.Player.OnSave += (id, t) => saves.Add(t);

        // With A on 0–2, B on 2–5 and C on 5–9, index 2 goes to C's start and leaves the director
        // playing.
        scene.Player.JumpToChapter(2);
        Assert.Equal(("C", 5.0, PlayState.Playing), (scene.Current, scene.Director.time, scene.Director.state));
        scene.Player.JumpToPreviousChapter();
        Assert.Equal(("B", 2.0), (scene.Current, scene.Director.time));
        scene.Player.JumpToNextChapter();
        scene.Player.JumpToChapter("A");
        Assert.Equal(("A", 0.0), (scene.Current, scene.Director.time));
        scene.Player.JumpToTimelineTime(3);
        Assert.Equal(("B", 3.0), (scene.Current, scene.Player.CurrentTime));
        // Five jumps give five saves, the last at 3, but only four OnJumpToTime calls.
        Assert.Equal(4, jumps.Count);
        Assert.Equal(5, saves.Count);
        Assert.Equal(3, saves[^1]);

        // An unknown name and an index past the last chapter change nothing.
        scene.Player.JumpToChapter("missing");
        scene.Player.JumpToChapter(7);
        Assert.Equal(("B", 3.0), (scene.Current, scene.Director.time));
    }

    [Fact]
    public void ChapterOffsetsMoveItsStartAndEnd()
    {
        var scene = new ChapterPlayerScene(2, 4);
        var info = scene.Infos[1];
        var marker = scene.Timeline.CreateTrack<SignalTrack>().CreateMarker<SignalEmitter>(3.5);
        marker.name = "in";
        scene.Begin();
        var chapter = scene.Player.GetChapters()[1];
        double Start(ChapterInfo.OffsetTypes type)
        {
            info.TimeOffset = type;
            scene.Player.JumpToChapter(chapter);
            return scene.Director.time;
        }

        // B spans 2–6; offsets of 0.5 and 1 s move it to 2.5–5.
        info.StartTimeOffsetInSeconds = 0.5;
        info.EndTimeOffsetInSeconds = 1;
        Assert.Equal(2.5, Start(ChapterInfo.OffsetTypes.Seconds));
        Assert.Equal(5, scene.Player.CurrentChapter.Value.GetEndTime());
        // Frame offsets are expected to move each end in by 1/60 s.
        Assert.Equal(2 + 1 / 60.0, Start(ChapterInfo.OffsetTypes.Frame), 9);
        Assert.Equal(6 - 1 / 60.0, scene.Player.CurrentChapter.Value.GetEndTime(), 9);
        info.TimeOffsetInPercent = new Vector2(0.25f, 0.5f);
        // 25% of the 4 s chapter puts the start at 3; the end is expected at 4.
        Assert.Equal(3, Start(ChapterInfo.OffsetTypes.Percent));
        Assert.Equal(4, scene.Player.CurrentChapter.Value.GetEndTime());
        info.StartTimeOffsetSignalMarkerName = "in";
        info.EndTimeOffsetSignalMarkerName = "missing";
        // The marker named in sets the start to 3.5; a missing end marker leaves the end at 6.
        Assert.Equal(3.5, Start(ChapterInfo.OffsetTypes.SignalMarker));
        Assert.Equal(6, scene.Player.CurrentChapter.Value.GetEndTime());
        // None drops the offsets, and the jump lands on B's start, 2.
        Assert.Equal(2, Start(ChapterInfo.OffsetTypes.None));
    }

    [Fact]
    public void ChapterTrackNumbersItsClipsInEditModeAndHandsInfoToItsBehaviours()
    {
        var scene = new ChapterPlayerScene(2, 3);
        // In edit mode, an evaluation is expected to number the clips 0 and 1 and fill each info's
        // Duration; the second clip runs 2–5, and 5 is read.
        Application.isPlaying = false;
        scene.Director.Evaluate();
        var assets = scene.ChapterTrack.GetClips().Select(c => (ChapterAsset)c.asset).ToList();
        Assert.Equal(new[] { 0, 1 }, assets.Select(a => a.Index));
        Assert.Equal(5f, assets[1].ChapterInfo.Duration);
        var clip = scene.ChapterTrack.GetClips().Last();
        // CreatePlayable hands the asset's own info object and its clip to the new behaviour.
        var behaviour = ((ScriptPlayable<ChapterBehaviour>)assets[1].CreatePlayable(scene.Director.playableGraph, scene.Host)).GetBehaviour();
        Assert.Same(assets[1].ChapterInfo, behaviour.Info);
        Assert.Same(clip, behaviour.Clip);
    }
}
