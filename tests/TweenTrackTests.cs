/*
 * Checks the renderer and material tween tracks. Float and colour tweens on a renderer go into its
 * MaterialPropertyBlock, while the material colour track writes to the material itself. Each test
 * gets a fresh renderer whose only material starts with _Glow at 0 and _Tint black, and these
 * start values are the base that eases and overrides blend against. Tests either step the frame
 * loop or evaluate the director at fixed times.
 */
using System.Linq;
using Solid.Timeline;
using UnityEngine;
using UnityEngine.Timeline;
using Xunit;

public class TweenTrackTests
{
    private readonly TimelineScene scene = new TimelineScene();
    private readonly GameObject holder = new GameObject("Renderer");
    private readonly Renderer renderer;
    private readonly Material material = new Material();

    public TweenTrackTests()
    {
        material.SetFloat("_Glow", 0);
        material.SetColor("_Tint", Color.black);
        renderer = holder.AddComponent<Renderer>();
        renderer.sharedMaterials = new[] { material };
    }

    /// <summary>
    /// Reads _Glow from the renderer's property block rather than from the material, because the
    /// renderer tracks write to the block.
    /// </summary>
    private float Glow
    {
        get
        {
            var block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(block);
            return block.GetFloat("_Glow");
        }
    }

    /// <summary>
    /// Adds one tween entry to a new clip's Infos list. A clip's Infos can hold several entries.
    /// </summary>
    private RendererFloatTweenInfo FloatClip(RendererFloatTweenTrack track, double start, double duration, float from, float to)
    {
        var info = new RendererFloatTweenInfo { PropertyName = "_Glow", StartValue = from, EndValue = to };
        ((RendererFloatTweenAsset)TimelineScene.Clip<RendererFloatTweenAsset>(track, start, duration).asset).Infos.Add(info);
        return info;
    }

    private RendererFloatTweenTrack FloatTrack()
    {
        var track = scene.Timeline.CreateTrack<RendererFloatTweenTrack>();
        scene.Director.SetGenericBinding(track, renderer);
        return track;
    }

    [Fact]
    public void RendererFloatTweenWritesThePropertyBlockAndKeepsItsOtherEntries()
    {
        // An unrelated block entry is set first. Halfway through, at t=1, the test expects _Glow
        // at 0.5 alongside the preserved _Other at 5, with the material still at 0.
        var other = new MaterialPropertyBlock();
        other.SetFloat("_Other", 5);
        renderer.SetPropertyBlock(other);
        FloatClip(FloatTrack(), 0, 2, 0, 1);
        scene.Play(holder);
        scene.RunTo(1);
        var block = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(block);
        Assert.Equal((0.5f, 5f), (block.GetFloat("_Glow"), block.GetFloat("_Other")));
        Assert.Equal(0f, material.GetFloat("_Glow"));
    }

    [Fact]
    public void RendererColorTweenWritesThePropertyBlock()
    {
        var (_, clip) = scene.Track<RendererColorTweenTrack, RendererColorTweenAsset>(renderer, 0, 2);
        ((RendererColorTweenAsset)clip.asset).Infos.Add(new RendererColorTweenInfo { PropertyName = "_Tint", StartValue = Color.black, EndValue = Color.white });
        scene.Play(holder);
        scene.RunTo(1);
        var block = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(block);
        Near.Equal(new Color(0.5f, 0.5f, 0.5f, 1), block.GetColor("_Tint"));
        Near.Equal(Color.black, material.GetColor("_Tint"));
    }

    [Fact]
    public void MaterialColorTweenWritesTheMaterial()
    {
        var (_, clip) = scene.Track<MaterialColorTweenTrack, MaterialColorTweenAsset>(material, 0, 2);
        ((MaterialColorTweenAsset)clip.asset).Infos.Add(new RendererColorTweenInfo { PropertyName = "_Tint", StartValue = Color.red, EndValue = Color.green });
        // With a one-second ease in, t=0.5 is tween point 0.25 between red and green,
        // (0.75,0.25,0). This is applied at weight 0.5 over the black start, giving
        // (0.375,0.125,0). At 1.5 the ease has finished, and tween point 0.75 gives (0.25,0.75,0).
        clip.easeInDuration = 1;
        scene.Play(holder);
        scene.RunTo(0.5);
        Near.Equal(new Color(0.375f, 0.125f, 0, 1), material.GetColor("_Tint"));
        scene.RunTo(1.5);
        Near.Equal(new Color(0.25f, 0.75f, 0, 1), material.GetColor("_Tint"));
        var track = scene.Timeline.GetOutputTracks().Single();
        var later = TimelineScene.Clip<MaterialColorTweenAsset>(track, 2, 2);
        ((MaterialColorTweenAsset)later.asset).Infos.Add(new RendererColorTweenInfo { PropertyName = "_Tint", StartValue = new Color(0, 0, 1, 1), EndValue = new Color(0, 0, 1, 1) });
        later.easeInDuration = 1;
        ((MaterialColorTweenAsset)clip.asset).Infos[0].OverrideEnd = true;
        scene.Director.RebuildGraph();
        scene.At(2.5);
        Near.Equal(new Color(0, 0.5f, 0.5f, 1), material.GetColor("_Tint"));
    }

    [Fact]
    public void EaseRampsBlendOverTheFirstSeenValue()
    {
        // The material's value of 1 is the base. The clip's 0 eases out over its last second, so
        // at 1.5 its weight is 0.5 and the block receives 0.5.
        material.SetFloat("_Glow", 1);
        var track = FloatTrack();
        FloatClip(track, 0, 2, 0, 0);
        track.GetClips().Single().easeOutDuration = 1;
        scene.At(1.5);
        Assert.Equal(0.5f, Glow, 5);
    }

    [Fact]
    public void ASecondClipBlendsOverTheFirst()
    {
        var track = FloatTrack();
        // The clips overlap from 1 to 2, and the expectation at 1.5 gives each clip half weight:
        // 0.25 from the first and 1.5 from the second, 1.75 in total.
        FloatClip(track, 0, 2, 1, 1).OverrideEnd = true;
        FloatClip(track, 1, 2, 3, 3);
        scene.At(1.5);
        Assert.Equal(0.5f * 0.5f + 3f * 0.5f, Glow, 5);
    }

    [Fact]
    public void OverridesHoldTheClipValueBeforeAndAfterIt()
    {
        var track = FloatTrack();
        var info = FloatClip(track, 1, 2, 0.25f, 0.75f);
        // Before the clip starts the block holds the base value 0, until OverrideStart shows the
        // clip's start value of 0.25. After the clip ends, OverrideEnd likewise replaces 0 with
        // the end value of 0.75. The info is changed without rebuilding the graph and still takes
        // effect.
        scene.At(0.5);
        Assert.Equal(0f, Glow);
        info.OverrideStart = true;
        scene.At(0.5);
        Assert.Equal(0.25f, Glow);
        scene.At(4);
        Assert.Equal(0f, Glow);
        info.OverrideEnd = true;
        scene.At(4);
        Assert.Equal(0.75f, Glow);
    }

    [Fact]
    public void MissingOrEmptyPropertiesAreSkipped()
    {
        var track = FloatTrack();
        // A property name the material lacks and an empty name both write nothing, so the block
        // stays empty.
        FloatClip(track, 0, 2, 1, 1).PropertyName = "_Missing";
        FloatClip(track, 0, 2, 1, 1).PropertyName = "";
        scene.At(1);
        var block = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(block);
        Assert.True(block.isEmpty);
    }

    [Fact]
    public void TimelinePlayerResetOnStopClearsThePropertyBlock()
    {
        FloatClip(FloatTrack(), 0, 2, 1, 1);
        var player = scene.AddPlayer();
        player.ReflectionBasedResetOnStop = true;
        // The loop is built by hand instead of through Play, so the director is driven only by the
        // player's JumpToTime. Stop with reflection-based reset returns _Glow to 0.
        scene.Loop = new FrameLoop(holder, scene.Host);
        scene.Loop.Begin();
        player.JumpToTime(1);
        Assert.Equal(1f, Glow);
        player.Stop();
        Assert.Equal(0f, Glow);
    }
}
