using System;
using Solid.Timeline;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

/// <summary>A director playing a timeline on the frame loop, as a scene joins them.</summary>
public class TimelineScene
{
    public readonly TimelineAsset Timeline = ScriptableObject.CreateInstance<TimelineAsset>();
    public readonly GameObject Host = new GameObject("Director");
    public readonly PlayableDirector Director;
    public FrameLoop Loop;

    /// <summary>A scene in play mode; edit-mode tests set Application.isPlaying off themselves.</summary>
    public TimelineScene()
    {
        Application.isPlaying = true;
        Director = Host.AddComponent<PlayableDirector>();
        Director.playableAsset = Timeline;
    }

    public (T track, TimelineClip clip) Track<T, TAsset>(UnityEngine.Object binding, double start = 0, double duration = 2)
        where T : TrackAsset, new() where TAsset : ScriptableObject, IPlayableAsset, new()
    {
        var track = Timeline.CreateTrack<T>();
        if (binding != null)
            Director.SetGenericBinding(track, binding);
        return (track, Clip<TAsset>(track, start, duration));
    }

    public static TimelineClip Clip<TAsset>(TrackAsset track, double start, double duration) where TAsset : ScriptableObject, IPlayableAsset, new()
    {
        var clip = track.CreateClip<TAsset>();
        clip.start = start;
        clip.duration = duration;
        return clip;
    }

    /// <summary>Starts the loop and plays the director on game time.</summary>
    public void Play(params GameObject[] objects)
    {
        Loop = new FrameLoop(objects.Length > 0 ? Append(objects, Host) : new[] { Host });
        Loop.Begin();
        Director.Play();
    }

    /// <summary>A TimelinePlayer beside the director, driving it.</summary>
    public TimelinePlayer AddPlayer()
    {
        var player = Host.AddComponent<TimelinePlayer>();
        SceneLoader.Set(player, "playableDirector", Director);
        return player;
    }

    /// <summary>Shows the given time, as scrubbing the timeline does.</summary>
    public void At(double time)
    {
        Director.time = time;
        Director.Evaluate();
    }

    /// <summary>Plays frames of 0.25 s until the director's time reaches the given time.</summary>
    public void RunTo(double time)
    {
        while (Director.time < time - 1e-6 && Director.state == PlayState.Playing)
            Loop.Step((float)Math.Min(0.25, time - Director.time));
    }

    private static GameObject[] Append(GameObject[] objects, GameObject last)
    {
        var all = new GameObject[objects.Length + 1];
        objects.CopyTo(all, 0);
        all[objects.Length] = last;
        return all;
    }
}

public static class Near
{
    /// <summary>Equal within the engine's vector tolerance.</summary>
    public static void Equal(Vector3 expected, Vector3 actual) =>
        Xunit.Assert.True(expected == actual, $"expected {expected.ToString("F5")}, got {actual.ToString("F5")}");

    public static void Equal(Color expected, Color actual) =>
        Xunit.Assert.True(expected == actual, $"expected {expected}, got {actual}");
}
