/*
 * Checks the VFX tracks that write exposed properties of a VisualEffect. The two material tracks
 * set, animate or swap values per clip, and the animation track tweens a float or a colour. The
 * constructor exposes one name per type: float Rate, Vector4 Tint, Vector3 Size and Texture Main.
 * It gives Rate the value 1 and Main a first texture; these are the values that eases blend over
 * and that Stop restores. Tests read results directly from the effect after stepping the frame
 * loop or evaluating the director at fixed times.
 */
using System.Collections.Generic;
using Solid.Timeline;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.VFX;
using Xunit;
using ClipType = Solid.Timeline.MaterialClipValueInfo.ClipType;

public class VFXTrackTests
{
    private readonly TimelineScene scene = new TimelineScene();
    private readonly VisualEffect effect;
    private readonly Texture2D original = new Texture2D(1, 1), clipTexture = new Texture2D(1, 1);

    public VFXTrackTests()
    {
        var asset = new VisualEffectAsset();
        asset.Expose("Rate", typeof(float));
        asset.Expose("Tint", typeof(Vector4));
        asset.Expose("Size", typeof(Vector3));
        asset.Expose("Main", typeof(Texture));
        effect = new GameObject("Effect").AddComponent<VisualEffect>();
        effect.visualEffectAsset = asset;
        effect.SetFloat("Rate", 1);
        effect.SetTexture("Main", original);
    }

    /// <summary>
    /// Builds a SetFloat entry for Rate with a fixed value. Callers set Animate or OverrideEnd on
    /// it where needed.
    /// </summary>
    private static MaterialClipValueInfo Rate(float value) =>
        new MaterialClipValueInfo { Type = ClipType.SetFloat, PropertyName = "Rate", ValueFloat = value };

    private TrackAsset track;

    /// <summary>
    /// Creates the track on the first call and binds it to the effect, so all clips in a test share
    /// one track of the first TTrack type given. The returned list is the Infos of whichever of the
    /// two asset types the clip holds, and entries added to it configure that clip.
    /// </summary>
    private List<MaterialClipValueInfo> Clip<TTrack, TAsset>(double start, double duration, double easeIn = 0)
        where TTrack : TrackAsset, new() where TAsset : UnityEngine.Playables.PlayableAsset, new()
    {
        if (track == null)
        {
            track = scene.Timeline.CreateTrack<TTrack>();
            scene.Director.SetGenericBinding(track, effect);
        }
        var clip = track.CreateClip<TAsset>();
        clip.start = start;
        clip.duration = duration;
        clip.easeInDuration = easeIn;
        return clip.asset is VFXMaterialAsset first ? first.Infos : ((VFXMaterialAsset2)clip.asset).Infos;
    }

    [Fact]
    public void VFXMaterialTrackAnimatesAnExposedPropertyOnTheFrameLoop()
    {
        // Animating from 2 to 4 over two seconds gives 3 halfway through, at t=1.
        var rate = Rate(0);
        rate.Animate = true;
        rate.FloatStart = 2;
        rate.FloatEnd = 4;
        Clip<VFXMaterialTrack, VFXMaterialAsset>(0, 2).Add(rate);
        scene.Play(effect.gameObject);
        scene.RunTo(1);
        Assert.Equal(3f, effect.GetFloat("Rate"), 4);
    }

    [Fact]
    public void VFXMaterialTrackEasesOverTheStartValueAndResets()
    {
        Clip<VFXMaterialTrack, VFXMaterialAsset>(0, 2, easeIn: 1).Add(Rate(3));
        var tint = new MaterialClipValueInfo { Type = ClipType.SetColor, PropertyName = "Tint", ValueColorNormal = Color.white };
        Clip<VFXMaterialTrack, VFXMaterialAsset>(2, 2).Add(tint);
        // With a one-second ease in, t=0.5 weights the clip's 3 at 0.5 over the effect's 1:
        // 1+(3-1)*0.5=2. Stop then returns Rate to 1 and Tint to the zero vector it held before
        // playback.
        scene.At(0.5);
        Assert.Equal(2f, effect.GetFloat("Rate"), 4);
        scene.At(3);
        Assert.Equal((Vector4)Color.white, effect.GetVector4("Tint"));
        scene.Director.Stop();
        Assert.Equal(1f, effect.GetFloat("Rate"));
        Assert.Equal(Vector4.zero, effect.GetVector4("Tint"));
    }

    [Fact]
    public void VFXMaterialTrackTexturesGoBackToTheStartOutsideTheirClip()
    {
        // Only Rate carries OverrideEnd; the texture entry does not. So Main shows the clip
        // texture inside the second clip (t=2.5) but the first texture in the gap at 1.5 and after
        // the clip at 3.5, while Rate holds 4 after the clip.
        var rate = Rate(2);
        rate.OverrideEnd = true;
        Clip<VFXMaterialTrack, VFXMaterialAsset>(0, 1).AddRange(new[] { new MaterialClipValueInfo { Type = ClipType.SetColor, PropertyName = "Tint" }, rate });
        var laterRate = Rate(4);
        laterRate.OverrideEnd = true;
        Clip<VFXMaterialTrack, VFXMaterialAsset>(2, 1).AddRange(new[] { laterRate, new MaterialClipValueInfo { Type = ClipType.SetTexture, PropertyName = "Main", ValueTexture = clipTexture } });
        scene.At(2.5);
        Assert.Same(clipTexture, effect.GetTexture("Main"));
        scene.At(1.5);
        Assert.Same(original, effect.GetTexture("Main"));
        scene.At(3.5);
        Assert.Equal(4f, effect.GetFloat("Rate"));
        Assert.Same(original, effect.GetTexture("Main"));
    }

    [Fact]
    public void VFXMaterialTrackGathersTheExposedNamesOfEachTypeInEditMode()
    {
        var infos = Clip<VFXMaterialTrack, VFXMaterialAsset>(0, 2);
        infos.Add(Rate(3));
        infos.Add(new MaterialClipValueInfo { Type = ClipType.SetVector3 });
        // In edit mode, after a rebuild, each entry lists the exposed names of its own type. The
        // SetFloat entry sees only Rate and the SetVector3 entry only Size, and Tint, a Vector4,
        // appears in neither list.
        Application.isPlaying = false;
        scene.Director.RebuildGraph();
        Assert.Equal(new[] { "Rate" }, infos[0].PossiblePropertyNames);
        Assert.Equal(new[] { "Size" }, infos[1].PossiblePropertyNames);
        Assert.True(infos[0].PropertyNameIsValid);
    }

    [Fact]
    public void VFXMaterialTrackSkipsNamesTheEffectDoesNotExpose()
    {
        var infos = Clip<VFXMaterialTrack, VFXMaterialAsset>(0, 2);
        infos.Add(Rate(3));
        // The first entry names a property the effect does not expose, and the second names none.
        // Neither writes anything, so Rate keeps its value of 1.
        infos[0].PropertyName = "Missing";
        infos.Add(Rate(3));
        infos[1].PropertyName = "";
        scene.At(1);
        Assert.Equal(1f, effect.GetFloat("Rate"));
    }

    [Fact]
    public void VFXMaterialTrack2SetsThePropertyOnTheFrameLoop()
    {
        // This uses the same ease as the first material track: 2 at t=0.5 with weight 0.5 over the
        // start value 1, and the full 3 once the ease ends.
        Clip<VFXMaterialTrack2, VFXMaterialAsset2>(0, 2, easeIn: 1).Add(Rate(3));
        scene.Play(effect.gameObject);
        scene.RunTo(0.5);
        Assert.Equal(2f, effect.GetFloat("Rate"), 4);
        scene.RunTo(1.5);
        Assert.Equal(3f, effect.GetFloat("Rate"), 4);
    }

    [Fact]
    public void VFXMaterialTrack2MergesNeighboursSoAGapHoldsTheEndOverride()
    {
        // In the gap at 1.5, the first clip's OverrideEnd holds 2 rather than the start value 1.
        // Inside the second clip Rate is 4, and Stop restores 1.
        var first = Rate(2);
        first.OverrideEnd = true;
        Clip<VFXMaterialTrack2, VFXMaterialAsset2>(0, 1).Add(first);
        Clip<VFXMaterialTrack2, VFXMaterialAsset2>(2, 1).Add(Rate(4));
        scene.At(1.5);
        Assert.Equal(2f, effect.GetFloat("Rate"), 4);
        scene.At(2.5);
        Assert.Equal(4f, effect.GetFloat("Rate"), 4);
        scene.Director.Stop();
        Assert.Equal(1f, effect.GetFloat("Rate"));
    }

    [Fact]
    public void VFXMaterialTrack2SetsTheTextureOfTheClipState()
    {
        Clip<VFXMaterialTrack2, VFXMaterialAsset2>(0, 1).Add(new MaterialClipValueInfo { Type = ClipType.SetTexture, PropertyName = "Main", ValueTexture = clipTexture });
        // Without OverrideEnd the clip texture appears only within the clip, so at 1.5 Main shows
        // the first texture again.
        scene.At(0.5);
        Assert.Same(clipTexture, effect.GetTexture("Main"));
        scene.At(1.5);
        Assert.Same(original, effect.GetTexture("Main"));
    }

    [Fact]
    public void VFXMaterialTrack2ShowsTheEarlierClipsTextureBeforeAClip()
    {
        var kept = new Texture2D(1, 1);
        // In the gap at 1.5 the test expects the earlier clip's texture with OverrideEnd, not the
        // texture of the next clip or of the one after it.
        Clip<VFXMaterialTrack2, VFXMaterialAsset2>(0, 1).Add(new MaterialClipValueInfo { Type = ClipType.SetTexture, PropertyName = "Main", ValueTexture = kept, OverrideEnd = true });
        Clip<VFXMaterialTrack2, VFXMaterialAsset2>(2, 1).Add(new MaterialClipValueInfo { Type = ClipType.SetTexture, PropertyName = "Main", ValueTexture = clipTexture });
        Clip<VFXMaterialTrack2, VFXMaterialAsset2>(4, 1).Add(new MaterialClipValueInfo { Type = ClipType.SetTexture, PropertyName = "Main", ValueTexture = new Texture2D(1, 1) });
        scene.At(1.5);
        Assert.Same(kept, effect.GetTexture("Main"));
    }

    /// <summary>
    /// Adds one VFXAnimationTrack clip from 0 to 2, bound to the effect. Its single entry tweens
    /// Rate from 0 to 10 or Tint from black to white, depending on the type.
    /// </summary>
    private VFXAnimationInfo Animation(Solid.Timeline.Type type, double easeIn = 0)
    {
        var (_, clip) = scene.Track<VFXAnimationTrack, VFXAnimationAsset>(effect, 0, 2);
        clip.easeInDuration = easeIn;
        var info = new VFXAnimationInfo { Type = type, PropertyName = type == Solid.Timeline.Type.Float ? "Rate" : "Tint", StartFloat = 0, EndFloat = 10, StartColor = Color.black, EndColor = Color.white };
        ((VFXAnimationAsset)clip.asset).Infos.Add(info);
        return info;
    }

    [Fact]
    public void VFXAnimationTrackTweensAFloatOnTheFrameLoopAndResets()
    {
        // Halfway through, at t=1, the float reads 5, and Stop restores the start value of 1.
        Animation(Solid.Timeline.Type.Float);
        scene.Play(effect.gameObject);
        scene.RunTo(1);
        Assert.Equal(5f, effect.GetFloat("Rate"), 4);
        scene.Director.Stop();
        Assert.Equal(1f, effect.GetFloat("Rate"));
    }

    [Fact]
    public void VFXAnimationTrackTweensAColourWithItsEase()
    {
        // The two-second ease in gives weight 0.5 at t=1, where the tween is at mid grey
        // (0.5,0.5,0.5,1). Mixed with the unset Tint, which is the zero vector, this gives
        // (0.25,0.25,0.25,0.5).
        Animation(Solid.Timeline.Type.Color, easeIn: 2);
        scene.At(1);
        Assert.Equal(new Vector4(0.25f, 0.25f, 0.25f, 0.5f), effect.GetVector4("Tint"));
    }
}
