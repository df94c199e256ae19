/*
 * Tests the render-settings tracks. The ambient track blends sky, equator and ground colours and
 * intensity. The material track blends one skybox property. The skybox track plays
 * ProjectMaterialAsset values on a copy of the skybox. The constructor sets a known baseline that
 * every blend starts from and that resets must return to, with a sky material at exposure 1, black
 * tint, black ambient colours and intensity 1.
 */
using System.Linq;
using Solid.Timeline;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using Xunit;
using ClipType = Solid.Timeline.MaterialClipValueInfo.ClipType;

public class RenderSettingsTrackTests
{
    private readonly TimelineScene scene = new TimelineScene();
    private readonly Material sky = new Material { name = "Sky" };

    public RenderSettingsTrackTests()
    {
        sky.SetFloat("_Exposure", 1);
        sky.SetColor("_Tint", Color.black);
        RenderSettings.skybox = sky;
        RenderSettings.ambientSkyColor = Color.black;
        RenderSettings.ambientEquatorColor = Color.black;
        RenderSettings.ambientGroundColor = Color.black;
        RenderSettings.ambientIntensity = 1;
    }

    private RenderSettingsAmbientTrack ambientTrack;

    private RenderSettingsAmbientInfo Ambient(double start, double duration, double easeIn = 0)
    {
        // The ambient clips of one test share a single track, created on first use.
        ambientTrack ??= scene.Timeline.CreateTrack<RenderSettingsAmbientTrack>();
        var clip = TimelineScene.Clip<RenderSettingsAmbientAsset>(ambientTrack, start, duration);
        clip.easeInDuration = easeIn;
        var info = ((RenderSettingsAmbientAsset)clip.asset).Info;
        info.SkyColor = Color.white;
        info.EquatorColor = Color.red;
        info.GroundColor = Color.green;
        info.Intensity = 3;
        return info;
    }

    [Fact]
    public void AmbientTrackBlendsTheAmbientOnTheFrameLoop()
    {
        Ambient(0, 2, easeIn: 1);
        scene.Play();
        scene.RunTo(0.5);
        // Halfway through a 1 s ease-in, black blends halfway to white, red and green.
        Near.Equal(new Color(0.5f, 0.5f, 0.5f, 1), RenderSettings.ambientSkyColor);
        Near.Equal(new Color(0.5f, 0, 0, 1), RenderSettings.ambientEquatorColor);
        Near.Equal(new Color(0, 0.5f, 0, 1), RenderSettings.ambientGroundColor);
        // Intensity blends 1→3, giving 2 at half weight.
        Assert.Equal(2f, RenderSettings.ambientIntensity, 4);
    }

    [Fact]
    public void AmbientOverridesHoldTheClipValuesAndClipsWithoutInfoAreIgnored()
    {
        var info = Ambient(1, 1);
        // The clip covers 1 to 2. OverrideStart holds its values before the clip and OverrideEnd
        // holds them after it.
        info.OverrideStart = true;
        info.OverrideEnd = true;
        ((RenderSettingsAmbientAsset)TimelineScene.Clip<RenderSettingsAmbientAsset>(ambientTrack, 3, 1).asset).Info = null;
        scene.At(0.5);
        Assert.Equal(3f, RenderSettings.ambientIntensity);
        scene.At(2.5);
        Assert.Equal(3f, RenderSettings.ambientIntensity);
        scene.At(3.5);
        // At 3.5 the Info-less clip is active, yet the intensity of 3 from the first clip stays.
        Assert.Equal(3f, RenderSettings.ambientIntensity);
        info.OverrideEnd = false;
        scene.At(2.5);
        // Without OverrideEnd, the time after the clip returns to the baseline intensity of 1.
        Assert.Equal(1f, RenderSettings.ambientIntensity);
    }

    [Fact]
    public void MaterialTrackBlendsASkyboxProperty()
    {
        var (_, clip) = scene.Track<RenderSettingsMaterialTrack, RenderSettingsMaterialAsset>(null, 0, 2);
        clip.easeInDuration = 1;
        var info = ((RenderSettingsMaterialAsset)clip.asset).Info;
        info.PropertyType = RenderSettingsMaterialInfo.Type.Float;
        info.PropertyName = "_Exposure";
        info.Float = 3;
        scene.Play();
        scene.RunTo(0.5);
        // Exposure blends 1→3 at half the ease-in weight, giving 2.
        Assert.Equal(2f, sky.GetFloat("_Exposure"), 4);
        info.PropertyType = RenderSettingsMaterialInfo.Type.Color;
        info.PropertyName = "_Tint";
        info.Color = Color.white;
        info.OverrideEnd = true;
        scene.Director.RebuildGraph();
        scene.At(3);
        // OverrideEnd keeps the white tint after the clip has ended at 2.
        Near.Equal(Color.white, sky.GetColor("_Tint"));
        var later = TimelineScene.Clip<RenderSettingsMaterialAsset>(clip.GetParentTrack(), 4, 2);
        later.easeInDuration = 1;
        var exposure = ((RenderSettingsMaterialAsset)later.asset).Info;
        exposure.PropertyType = RenderSettingsMaterialInfo.Type.Float;
        exposure.PropertyName = "_Exposure";
        exposure.Float = 3;
        // Exposure is set back to 1 before the second clip is evaluated, and the graph is rebuilt
        // to take in the new clip.
        sky.SetFloat("_Exposure", 1);
        scene.Director.RebuildGraph();
        scene.At(4.5);
        Assert.Equal(1.5f, sky.GetFloat("_Exposure"), 4);
    }

    private MaterialClipValueInfo SkyboxClip()
    {
        var (_, clip) = scene.Track<SkyboxMaterialTrack, ProjectMaterialAsset>(null, 0, 2);
        // A single clip from 0 to 2 that sets the skybox's _Exposure to 5.
        var info = new MaterialClipValueInfo { Type = ClipType.SetFloat, PropertyName = "_Exposure", ValueFloat = 5 };
        ((ProjectMaterialAsset)clip.asset).Infos.Add(info);
        return info;
    }

    [Fact]
    public void SkyboxTrackPlaysOnACopyAndPutsTheOriginalBack()
    {
        SkyboxClip();
        scene.Play();
        scene.RunTo(1);
        // The track has swapped in a different material as the skybox.
        Assert.NotSame(sky, RenderSettings.skybox);
        Assert.Equal(5f, RenderSettings.skybox.GetFloat("_Exposure"));
        // The value 5 lands only on the copy, and the original sky keeps exposure 1.
        Assert.Equal(1f, sky.GetFloat("_Exposure"));
        scene.Director.Stop();
        // Stopping puts the original material back as the skybox.
        Assert.Same(sky, RenderSettings.skybox);
    }

    [Fact]
    public void SkyboxTexturesGoBackToTheStartOutsideTheirClip()
    {
        var original = new Texture2D(1, 1);
        sky.SetTexture("_Main", original);
        SkyboxClip();
        // A second clip from 3 to 4 on the same single output track sets exposure 4 with
        // OverrideEnd, and also sets a new texture on _Main.
        var later = TimelineScene.Clip<ProjectMaterialAsset>(scene.Timeline.GetOutputTracks().Single(), 3, 1);
        var exposure = new MaterialClipValueInfo { Type = ClipType.SetFloat, PropertyName = "_Exposure", ValueFloat = 4, OverrideEnd = true };
        ((ProjectMaterialAsset)later.asset).Infos.AddRange(new[] { exposure, new MaterialClipValueInfo { Type = ClipType.SetTexture, PropertyName = "_Main", ValueTexture = new Texture2D(1, 1) } });
        scene.At(2.5);
        // At 2.5, between the clips, the copy shows the starting texture.
        Assert.Same(original, RenderSettings.skybox.GetTexture("_Main"));
        scene.At(4.5);
        Assert.Equal(4f, RenderSettings.skybox.GetFloat("_Exposure"));
        // After the second clip, OverrideEnd holds exposure at 4, but the texture goes back to the
        // starting one.
        Assert.Same(original, RenderSettings.skybox.GetTexture("_Main"));
    }

    [Fact]
    public void SkyboxStaysAfterASceneWasLoaded()
    {
        SkyboxClip();
        scene.At(1);
        var copy = RenderSettings.skybox;
        // Once a scene load has happened, Stop does not restore the original, so the copy from
        // play stays as the skybox.
        SceneManager.LoadScene("Next");
        scene.Director.Stop();
        Assert.Same(copy, RenderSettings.skybox);
    }

    [Fact]
    public void SkyboxSkipsNamesTheSkyboxLacksAndGathersItsChoicesInEditMode()
    {
        var info = SkyboxClip();
        // The property name is changed to one the skybox lacks, and a second clip with null Infos
        // is added. Neither may cause a failure during evaluation.
        info.PropertyName = "_Missing";
        ((ProjectMaterialAsset)TimelineScene.Clip<ProjectMaterialAsset>(scene.Timeline.GetOutputTracks().Single(), 3, 1).asset).Infos = null;
        scene.At(1);
        Assert.False(RenderSettings.skybox.HasProperty("_Missing"));
        // In edit mode, rebuilding the graph marks the name as invalid and collects the names the
        // skybox offers. Only the float _Exposure is listed, not the colour _Tint.
        Application.isPlaying = false;
        scene.Director.RebuildGraph();
        Assert.False(info.PropertyNameIsValid);
        Assert.Equal(new[] { "_Exposure" }, info.PossiblePropertyNames);
    }
}
