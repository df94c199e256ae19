// The start: a short console program that plays the host's part.
using System;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Slate.ActionClips.Playmaker;
using Solid.Timeline;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public static class Program
{
    /// <summary>
    /// The Slate demo runs first and sets Application.isPlaying back to false before it returns, so
    /// the timeline demo starts from that state.
    /// </summary>
    public static void Main()
    {
        SlateClips();
        TransformTimeline();
    }

    private static void TransformTimeline()
    {
        Console.WriteLine("== 002_SolidTimeline: a TimelinePlayer moves a cube ==");
        var cube = new GameObject("Cube");
        var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
        var track = timeline.CreateTrack<TransformTrack>();
        var clip = track.CreateClip<TransformAsset>();
        // This overrides CreateClip's five-second default, so the clip covers 0 to 2 s and the
        // timeline's duration, the end of its last clip, is 2.
        clip.start = 0;
        clip.duration = 2;
        // CreateClip gave the clip a new TransformAsset, typed only as Object, hence the cast.
        var info = ((TransformAsset)clip.asset).Info;
        info.PositionMode = SetMode.Absolute;
        info.TargetPosition = new Vector3(4, 0, 0);

        var host = new GameObject("Director");
        var director = host.AddComponent<PlayableDirector>();
        director.playableAsset = timeline;
        // On each evaluation the graph passes this binding as player data to the track mixer's
        // ProcessFrame.
        director.SetGenericBinding(track, cube.transform);
        var player = host.AddComponent<TimelinePlayer>();
        SceneLoader.Set(player, "playableDirector", director);
        player.Loop = false;

        var loop = new FrameLoop(cube, host);
        loop.Begin();
        player.Play();
        // If the director updates on game time, its time passing 2 makes GameTimeUpdate call Stop,
        // so later lines report Paused.
        loop.Run(3f, 0.25f, () => Console.WriteLine($"t={director.time:F2} position={cube.transform.position} {director.state}"));
        loop.End();
    }

    private static void SlateClips()
    {
        Console.WriteLine("== 001_Slate: FSM clips and WebGLCheck ==");
        var actor = new GameObject("Actor");
        var fsm = actor.AddComponent<PlayMakerFSM>();
        var variables = fsm.Fsm.Variables;
        variables.Add(new FsmBool("flag"));
        variables.Add(new FsmFloat("speed"));
        variables.Add(new FsmInt("count"));
        variables.Add(new FsmGameObject("target"));
        // Each lookup matches both name and type and gives null when nothing matches, so all four
        // variables must be added before Print runs.
        void Print(string when) => Console.WriteLine($"{when}: flag={variables.GetFsmBool("flag").Value} speed={variables.GetFsmFloat("speed").Value} count={variables.GetFsmInt("count").Value} target={(variables.GetFsmGameObject("target").Value ? variables.GetFsmGameObject("target").Value.name : "null")}");

        var clips = new Slate.ActionClip[]
        {
            new SetPlayMakerBoolean { variableName = "flag", newValue = true },
            new SetPlayMakerFloat { variableName = "speed", newValue = 2.5f },
            new SetPlayMakerInteger { variableName = "count", newValue = 7 },
            new SetPlayMakerGameObject { variableName = "target", newValue = new GameObject("Door") },
        };
        Print("before");
        // With isPlaying false, the next Print shows what the integer clip does to count outside
        // play mode.
        Application.isPlaying = false;
        clips[2].Enter(actor);
        Print("count clip entered in edit mode");
        Application.isPlaying = true;
        foreach (var clip in clips)
        {
            clip.Enter(actor);
            Console.WriteLine(clip.info.Replace("\n", " | "));
        }
        Print("after (play mode)");
        // This clip has no newValue set, to show its info in that case.
        Console.WriteLine(new SetPlayMakerGameObject { variableName = "target" }.info.Replace("\n", " | "));

        var own = Application.platform;
        // The saved platform comes second, so Application.platform ends as it started.
        foreach (var platform in new[] { RuntimePlatform.WebGLPlayer, own })
        {
            Application.platform = platform;
            var check = new WebGLCheck { True = new FsmEvent("True"), False = new FsmEvent("False") };
            fsm.Fsm.EnterAction(check);
            // SentEvents keeps the events from both passes, so [^1] reads the latest one, and an
            // empty list would throw.
            Console.WriteLine($"WebGLCheck on {Application.platform} sent '{fsm.Fsm.SentEvents[^1].Name}', finished={check.Finished}");
        }
        Application.isPlaying = false;
    }
}
