/*
 * Plays a scene of three two-second chapters, A on 0–2, B on 2–4 and C on 4–6 of the timeline,
 * under play, pause, speed, wrap, loop, jump and activation settings. It checks the director's
 * time and state, the current chapter, the audio volume and the events the player raises. Each
 * case sets the track or chapter settings first, starts the scene, then advances it through Frames
 * with a step of 0.25 s, and every expected time is traced from those steps. Ended chapters are
 * collected by name in ends once Begin has attached the handler.
 */
using System.Collections.Generic;
using R3;
using Solid.Timeline;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;

public class ChapterPlaybackTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every case gets its own scene and end list.
    /// </summary>
    private readonly ChapterPlayerScene scene = new ChapterPlayerScene(2, 2, 2);
    private readonly List<string> ends = new List<string>();

    /// <summary>
    /// Settings must be made before this call, since starting the scene runs Awake and Start; the
    /// end handler is attached only afterwards.
    /// </summary>
    private void Begin()
    {
        scene.Begin();
        scene.Player.OnChapterEndReached += c => ends.Add(c.ChapterInfo.NameKey);
    }

    /// <summary>
    /// Runs the frame loop for the given seconds with 0.25 as the step argument; the timings below
    /// are multiples of it.
    /// </summary>
    private void Frames(float seconds) => scene.Loop.Run(seconds, 0.25f);

    [Fact]
    public void PlayAdvancesThroughTheChaptersAndPausesAfterTheLast()
    {
        scene.TrackInfo.DefaultStartTimeType = TrackInfo.StartTimeTypes.Seconds;
        scene.TrackInfo.DefaultStartTimeSeconds = 1;
        Begin();
        // The default start puts the director at 1, so one second of play reaches 2, the end of A.
        scene.Player.Play();
        Frames(1);
        Assert.Equal(2, scene.Director.time);
        Assert.Equal(2, scene.Player.CurrentTime);
        // The next frame is expected to land on B at exactly 2.0, not at 2.25, so the frame that
        // crosses a chapter end carries no time over.
        Frames(0.25f);
        Assert.Equal(("B", 2.0), (scene.Current, scene.Director.time));
        // 4.5 s more runs out B and C; each end is reported once and the director pauses after the
        // last chapter.
        Frames(4.5f);
        Assert.Equal(new[] { "A", "B", "C" }, ends);
        Assert.Equal(PlayState.Paused, scene.Director.state);
    }

    [Fact]
    public void PauseStopAndRewind()
    {
        Begin();
        scene.Player.Play();
        Frames(1);
        scene.Player.Pause();
        // A second of frames while paused leaves the time at 1.
        Frames(1);
        Assert.Equal(1, scene.Director.time);
        scene.Player.Play();
        Frames(0.5f);
        Assert.Equal(1.5, scene.Director.time);
        // Stop is expected to destroy the playable graph; Rewind then brings time, UI time and
        // chapter to 0, 0 and null and leaves the director paused.
        scene.Player.Stop();
        Assert.False(scene.Director.playableGraph.IsValid());
        scene.Player.Rewind();
        Assert.Equal((0.0, 0.0, null), (scene.Director.time, scene.Player.CurrentTime, scene.Current));
        Assert.Equal(PlayState.Paused, scene.Director.state);
    }

    [Fact]
    public void SpeedAndChapterFactorMultiplyAndMuteTheAudio()
    {
        var mixer = new AudioMixer();
        SceneLoader.Set(scene.Player, "timelineAudioMixerGroup", new AudioMixerGroup { audioMixer = mixer });
        scene.Infos[0].PlaySpeedFactor = 2;
        Begin();
        scene.Player.Play();
        scene.Player.Speed = 1.5f;
        // Speed 1.5 with A's factor 2: the first frame moves 0.25 × 1.5 = 0.375 and the second
        // 0.25 × 3 = 0.75, so the chapter factor is expected to act from the second frame.
        Frames(0.5f);
        Assert.Equal(0.375 + 0.75, scene.Director.time, 6);
        // A combined speed of 3 is expected to set TimelineVolume on the group's mixer to -80 dB.
        Assert.True(mixer.GetFloat("TimelineVolume", out var volume));
        Assert.Equal(-80, volume);
        // At 0.5 × 2 = 1 the volume is back at 0 dB at once, with no frame run.
        scene.Player.Speed = 0.5f;
        Assert.True(mixer.GetFloat("TimelineVolume", out volume));
        Assert.Equal(0, volume);
    }

    [Fact]
    public void TheSetSpeedHoldsAfterStartAndAfterStopAndPlay()
    {
        var mixer = new AudioMixer();
        SceneLoader.Set(scene.Player, "timelineAudioMixerGroup", new AudioMixerGroup { audioMixer = mixer });
        // A speed set before Begin applies from the first frame: one second at 2 reaches 2, and
        // the audio is muted as above.
        SceneLoader.Set(scene.Player, "speed", 2f);
        Begin();
        scene.Player.Play();
        Frames(1);
        Assert.Equal(2, scene.Director.time, 6);
        Assert.True(mixer.GetFloat("TimelineVolume", out var volume));
        Assert.Equal(-80, volume);
        scene.Player.Speed = 1.5f;
        // After Stop and Play the time restarts at 0 and the 1.5 set while playing still holds:
        // 0.5 × 1.5 = 0.75.
        scene.Player.Stop();
        scene.Player.Play();
        Frames(0.5f);
        Assert.Equal(0.75, scene.Director.time, 6);
    }

    [Fact]
    public void PlayFromStopAndActivateTakeTheChapterAtTheNewTime()
    {
        scene.TrackInfo.DefaultStartTimeType = TrackInfo.StartTimeTypes.Seconds;
        scene.TrackInfo.DefaultStartTimeSeconds = 4.5;
        scene.TrackInfo.DefaultStartOnActivate = true;
        Begin();
        scene.Player.JumpToChapter("A");
        scene.Player.Stop();
        // Play after Stop goes to the 4.5 s default start, in C, not back to A where the jump left
        // it.
        scene.Player.Play();
        Assert.Equal("C", scene.Current);
        scene.Player.JumpToChapter("A");
        // DefaultStartOnActivate makes Activate seek 4.5 as well; one frame then gives 4.75.
        scene.Player.Activate();
        Assert.Equal("C", scene.Current);
        Frames(0.25f);
        Assert.Equal(4.75, scene.Director.time);
        // Leaving A by a jump is not a chapter end, so none is reported.
        Assert.Empty(ends);
    }

    [Fact]
    public void NoWrapPlaysOnAndHoldAtEndPauses()
    {
        scene.Infos[0].WrapMode = ChapterInfo.WrapModes.NoWrap;
        scene.Infos[1].WrapMode = ChapterInfo.WrapModes.HoldAtEnd;
        Begin();
        scene.Player.Play();
        // NoWrap lets A run on: 2.25 s is two seconds of play plus the frame that lands on B at 2.
        Frames(2.25f);
        Assert.Equal(2, scene.Director.time);
        // B holds at its end, 4, and pauses there instead of entering C.
        Frames(2.5f);
        Assert.Equal(("B", 4.0, PlayState.Paused), (scene.Current, scene.Director.time, scene.Director.state));
    }

    [Fact]
    public void LoopChapterLoopsForeverOrCountTimesThenGoesOn()
    {
        scene.Infos[0].WrapMode = ChapterInfo.WrapModes.LoopChapter;
        Begin();
        scene.Player.Play();
        // A loops without end and each pass takes 2.25 s of frames, 2 of play and one landing back
        // on 0, so 7 = 3 × 2.25 + 0.25 leaves A at 0.25.
        Frames(7f);
        Assert.Equal(("A", 0.25), (scene.Current, scene.Director.time));

        scene.Infos[0].LoopType = ChapterInfo.LoopTypes.Count;
        scene.Infos[0].LoopCount = 2;
        // From 1, 1.25 s reaches 2 and wraps once more to 0; with the count of 2, the next end,
        // 2.25 s later, goes on to B at 2.0.
        scene.Player.JumpToTime(1);
        Frames(1.25f);
        Assert.Equal(("A", 0.0), (scene.Current, scene.Director.time));
        Frames(2.25f);
        Assert.Equal(("B", 2.0), (scene.Current, scene.Director.time));
    }

    [Fact]
    public void LoopCountThenHoldsAtEndOrJumps()
    {
        foreach (var info in scene.Infos)
        {
            info.WrapMode = ChapterInfo.WrapModes.LoopChapter;
            info.LoopType = ChapterInfo.LoopTypes.Count;
            info.LoopCount = 1;
        }
        scene.Infos[0].LoopWrapMode = ChapterInfo.LoopWrapModes.JumpWhenFinished;
        scene.Infos[0].JumpType = ChapterInfo.JumpTypes.JumpToChapterName;
        scene.Infos[0].JumpWhenFinishedToChapterName = "C";
        scene.Infos[2].LoopWrapMode = ChapterInfo.LoopWrapModes.HoldAtEnd;
        Begin();
        scene.Player.Play();
        // With one loop each, A's first end already jumps to C at 4 without repeating.
        Frames(2.25f);
        Assert.Equal(("C", 4.0), (scene.Current, scene.Director.time));
        // C's 2 s run and one more frame reach 6, where it holds and pauses.
        Frames(2.5f);
        Assert.Equal(("C", 6.0, PlayState.Paused), (scene.Current, scene.Director.time, scene.Director.state));
    }

    [Fact]
    public void JumpWhenFinishedGoesToATimeAChapterOrTheDefaultStart()
    {
        scene.Infos[0].WrapMode = ChapterInfo.WrapModes.JumpWhenFinished;
        scene.Infos[0].JumpType = ChapterInfo.JumpTypes.JumpToChapterIndex;
        scene.Infos[0].JumpWhenFinishedToChapterIndex = 2;
        scene.Infos[2].WrapMode = ChapterInfo.WrapModes.JumpWhenFinished;
        scene.Infos[2].JumpType = ChapterInfo.JumpTypes.JumpToTime;
        scene.Infos[2].JumpWhenFinishedToTime = 3;
        scene.Infos[1].WrapMode = ChapterInfo.WrapModes.JumpWhenFinished;
        scene.Infos[1].JumpType = ChapterInfo.JumpTypes.JumpToDefaultStartTime;
        Begin();
        scene.Player.Play();
        // A ends and jumps by index to C at 4; C then ends and jumps to timeline time 3, inside B.
        Frames(2.25f);
        Assert.Equal(("C", 4.0), (scene.Current, scene.Director.time));
        Frames(2.25f);
        Assert.Equal(3, scene.Director.time);
        // B's last second and one frame end it, and it jumps to the default start, 0 here, while
        // still playing.
        Frames(1.25f);
        Assert.Equal(0, scene.Director.time);
        Assert.Equal(PlayState.Playing, scene.Director.state);
    }

    [Fact]
    public void JumpsWhenFinishedLandOnTheNamedSignalMarker()
    {
        var markers = scene.Timeline.CreateTrack<SignalTrack>();
        markers.CreateMarker<SignalEmitter>(0.5).name = "back";
        markers.CreateMarker<SignalEmitter>(4.5).name = "on";
        scene.Infos[0].WrapMode = ChapterInfo.WrapModes.JumpWhenFinished;
        scene.Infos[0].JumpType = ChapterInfo.JumpTypes.JumpToSignalMarker;
        scene.Infos[0].JumpWhenFinishedToSignalMarkerName = "on";
        scene.Infos[2].WrapMode = ChapterInfo.WrapModes.LoopChapter;
        scene.Infos[2].LoopType = ChapterInfo.LoopTypes.Count;
        scene.Infos[2].LoopCount = 1;
        scene.Infos[2].LoopWrapMode = ChapterInfo.LoopWrapModes.JumpWhenFinished;
        scene.Infos[2].JumpType = ChapterInfo.JumpTypes.JumpToSignalMarker;
        scene.Infos[2].JumpWhenFinishedToSignalMarkerName = "back";
        Begin();
        scene.Player.Play();
        // A ends and jumps to the marker named on, at 4.5.
        Frames(2.25f);
        Assert.Equal(4.5, scene.Director.time);
        // 1.5 s runs C out to 6, and one more frame finishes its single loop and jumps to the back
        // marker at 0.5.
        Frames(1.75f);
        Assert.Equal(0.5, scene.Director.time);
        // Ends are reported only for A and C, whose ends were reached; B was jumped over.
        Assert.Equal(new[] { "A", "C" }, ends);
    }

    [Fact]
    public void AnInvisibleChapterHoldsTheUITime()
    {
        scene.Infos[1].Invisible = true;
        Begin();
        // The jump lands at 1.5 in A; 1.5 s of frames reach 2, spend a frame landing on B and run
        // 0.75 into B, but the UI time stays at 2 because the invisible B adds none.
        scene.Player.JumpToTime(1.5);
        Frames(1.5f);
        Assert.Equal(2.75, scene.Director.time);
        Assert.Equal(2, scene.Player.CurrentTime);
    }

    [Fact]
    public void ActivateUnmutesTheMuteableTracksAndDeactivateMutesAndRewinds()
    {
        var signal = ScriptableObject.CreateInstance<SignalAsset>();
        SceneLoader.Set(scene.Player, "muteableSignal", signal);
        var cube = new GameObject("Cube");
        // A clip over the whole 0–6 that moves the cube to x = 6, with a marker at 0 carrying the
        // muteable signal, makes this a track the player mutes while inactive.
        var (track, clip) = scene.Track<TransformTrack, TransformAsset>(cube.transform, 0, 6);
        track.CreateMarker<SignalEmitter>(0).asset = signal;
        ((TransformAsset)clip.asset).Info.PositionMode = SetMode.Absolute;
        ((TransformAsset)clip.asset).Info.TargetPosition = new Vector3(6, 0, 0);
        scene.TrackInfo.SaveAndRestore = true;
        var saves = new List<double>();
        scene.Player.OnSave += (id, t) => saves.Add(t);
        scene.Begin(cube);
        Assert.True(track.muted);
        scene.Player.Play();
        Frames(1);
        // While muted, the track leaves the cube at the origin after a second of play.
        Assert.Equal(Vector3.zero, cube.transform.position);

        scene.Player.Activate();
        Assert.False(track.muted);
        // Unmuted at time 1, the cube is a sixth of the way to 6, at x = 1; the strings compare to
        // six places to absorb float error.
        Assert.Equal(new Vector3(1, 0, 0).ToString("F6"), cube.transform.position.ToString("F6"));
        scene.Player.Deactivate();
        Assert.True(track.muted);
        // Deactivate mutes again, rewinds to 0 and pauses, and the one save reported carries time
        // 0.
        Assert.Equal((0.0, PlayState.Paused), (scene.Director.time, scene.Director.state));
        Assert.Equal(new[] { 0.0 }, saves);
    }

    [Fact]
    public void DeactivateHoldsWhenAskedAndActivateCanSeekTheDefaultStart()
    {
        scene.TrackInfo.HoldOnDeactivate = true;
        scene.TrackInfo.DefaultStartOnActivate = true;
        scene.Infos[0].WrapMode = ChapterInfo.WrapModes.LoopChapter;
        scene.Infos[0].LoopType = ChapterInfo.LoopTypes.Count;
        scene.Infos[0].LoopCount = 3;
        Begin();
        scene.Player.Play();
        // 2.25 s is one full pass of A, so its loop counter reads 1.
        Frames(2.25f);
        Assert.Equal(1, scene.Player.CurrentChapter.Value.CurrentLoop);
        scene.Player.Activate();
        // Activate seeks the default start, 0 here.
        Assert.Equal(0, scene.Director.time);
        Frames(1);
        scene.Player.Deactivate();
        // HoldOnDeactivate keeps the time at 1 instead of rewinding, pauses, and resets A's loop
        // counter to 0.
        Assert.Equal((1.0, PlayState.Paused), (scene.Director.time, scene.Director.state));
        Assert.Equal(0, scene.Player.CurrentChapter.Value.CurrentLoop);
    }

    [Fact]
    public void SubscribersHearEachChapterChange()
    {
        Begin();
        var heard = new List<string>();
        // A is heard though the player already stood on it before subscribing, so the subscription
        // reports the current chapter at once, then B and C as play reaches them.
        using (scene.Player.CurrentChapter.Subscribe(c => heard.Add(c?.ChapterInfo.NameKey)))
        {
            scene.Player.Play();
            Frames(4.5f);
        }
        Assert.Equal(new[] { "A", "B", "C" }, heard);
    }
}
