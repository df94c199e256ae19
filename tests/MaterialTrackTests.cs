using System.Collections.Generic;
using System.Linq;
using Solid.Timeline;
using UnityEngine;
using UnityEngine.Timeline;
using Xunit;
using ClipType = Solid.Timeline.MaterialClipValueInfo.ClipType;

public class MaterialTrackTests
{
    private readonly TimelineScene scene = new TimelineScene();
    private readonly GameObject holder = new GameObject("Renderers");

    /// <summary>
    /// Gives each material a float, a colour and a texture property. The gather tests expect
    /// exactly "_Glow" as the float and "_Tint" as the colour.
    /// </summary>
    private static Material Mat(string name, float glow)
    {
        var material = new Material { name = name };
        material.SetFloat("_Glow", glow);
        material.SetColor("_Tint", Color.black);
        material.SetTexture("_Main", null);
        return material;
    }

    private static T Info<T>(ClipType type, float value, int index = 0) where T : MaterialClipValueInfo, new()
    {
        // A material swap has no property, so it gets an empty name.
        var info = new T { Type = type, PropertyName = type == ClipType.SetMaterial ? "" : "_Glow", ValueFloat = value };
        if (info is RendererMaterialClipValueInfo rendererInfo)
            rendererInfo.Index = index;
        return info;
    }

    private Renderer NewRenderer(params Material[] materials)
    {
        var renderer = new GameObject("Renderer").AddComponent<Renderer>();
        renderer.sharedMaterials = materials;
        return renderer;
    }

    // ProjectMaterialTrack

    private ProjectMaterialTrack projectTrack;

    /// <summary>
    /// Creates and binds the track only on the first call. Later calls add clips to that same track
    /// and ignore their material argument.
    /// </summary>
    private List<MaterialClipValueInfo> ProjectClip(Material material, double start, double duration, double easeIn = 0)
    {
        if (projectTrack == null)
        {
            projectTrack = scene.Timeline.CreateTrack<ProjectMaterialTrack>();
            scene.Director.SetGenericBinding(projectTrack, material);
        }
        var clip = TimelineScene.Clip<ProjectMaterialAsset>(projectTrack, start, duration);
        clip.easeInDuration = easeIn;
        return ((ProjectMaterialAsset)clip.asset).Infos;
    }

    [Fact]
    public void ProjectMaterialTrackAnimatesTheBoundMaterialOnTheFrameLoop()
    {
        var material = Mat("M", 0);
        var info = Info<MaterialClipValueInfo>(ClipType.SetFloat, 0);
        info.Animate = true;
        info.FloatStart = 2;
        info.FloatEnd = 4;
        ProjectClip(material, 0, 2).Add(info);
        scene.Play(holder);
        scene.RunTo(1);
        // The value is animated from 2 to 4 over the 2 s clip, so at 1 s it is 3.
        Assert.Equal(3f, material.GetFloat("_Glow"), 4);
    }

    [Fact]
    public void ProjectMaterialClipsBlendOverTheStartValueAndResetWritesItBack()
    {
        var material = Mat("M", 1);
        ProjectClip(material, 0, 2, easeIn: 1).Add(Info<MaterialClipValueInfo>(ClipType.SetFloat, 3));
        ProjectClip(material, 3, 2).Add(Info<MaterialClipValueInfo>(ClipType.SetFloat, 5));
        scene.At(0.5);
        // The start value is 1 and the ease-in is 1 s. At 0.5 s the weight is 0.5, so 1 + (3 - 1)
        // * 0.5 = 2.
        Assert.Equal(2f, material.GetFloat("_Glow"), 4);
        scene.At(4);
        Assert.Equal(5f, material.GetFloat("_Glow"), 4);
        scene.Director.Stop();
        // Stopping must write the start value back, not keep the last clip value.
        Assert.Equal(1f, material.GetFloat("_Glow"));
    }

    [Fact]
    public void ProjectMaterialGatherPropertiesFillsTheChoicesInEditMode()
    {
        var material = Mat("M", 1);
        var infos = ProjectClip(material, 0, 2);
        infos.Add(Info<MaterialClipValueInfo>(ClipType.SetFloat, 3));
        infos.Add(Info<MaterialClipValueInfo>(ClipType.SetColor, 3));
        infos[1].PropertyName = "_Missing";
        // Choices are only gathered outside play mode.
        Application.isPlaying = false;
        scene.Director.Evaluate();
        Assert.Equal(new[] { "_Glow" }, infos[0].PossiblePropertyNames);
        // The colour entry is offered only the colour property and keeps its unknown name, which
        // is marked invalid.
        Assert.Equal(new[] { "_Tint" }, infos[1].PossiblePropertyNames);
        Assert.Equal((true, false), (infos[0].PropertyNameIsValid, infos[1].PropertyNameIsValid));
        Assert.DoesNotContain(ClipType.SetMaterial, infos[0].PossibleClipTypes);
    }

    [Fact]
    public void ProjectMaterialSkipsMissingOrEmptyNames()
    {
        var material = Mat("M", 1);
        var infos = ProjectClip(material, 0, 2);
        infos.Add(Info<MaterialClipValueInfo>(ClipType.SetFloat, 3));
        infos[0].PropertyName = "_Missing";
        infos.Add(Info<MaterialClipValueInfo>(ClipType.SetFloat, 3));
        infos[1].PropertyName = "";
        // A clip with null infos is added as well; it must be passed over without failing.
        ProjectClip(material, 3, 1);
        ((ProjectMaterialAsset)projectTrack.GetClips().Last().asset).Infos = null;
        scene.At(1);
        // Entries with an unknown or empty name must not create the property or change anything.
        Assert.False(material.HasProperty("_Missing"));
        Assert.Equal(1f, material.GetFloat("_Glow"));
    }

    [Fact]
    public void ProjectMaterialTexturesGoBackToTheStartOutsideTheirClip()
    {
        var material = Mat("M", 1);
        var original = new Texture2D(1, 1);
        material.SetTexture("_Main", original);
        ProjectClip(material, 0, 1).Add(Info<MaterialClipValueInfo>(ClipType.SetFloat, 2));
        var later = ProjectClip(material, 2, 1);
        var glow = Info<MaterialClipValueInfo>(ClipType.SetFloat, 4);
        glow.OverrideEnd = true;
        later.Add(glow);
        later.Add(new MaterialClipValueInfo { Type = ClipType.SetTexture, PropertyName = "_Main", ValueTexture = new Texture2D(1, 1) });
        scene.At(1.5);
        // Between clips the texture is the start texture.
        Assert.Same(original, material.GetTexture("_Main"));
        scene.At(3.5);
        // After the clip OverrideEnd holds the float at 4, yet the texture still goes back to the
        // start one.
        Assert.Equal(4f, material.GetFloat("_Glow"), 4);
        Assert.Same(original, material.GetTexture("_Main"));
    }

    // SingleRendererMaterialTrack

    private SingleRendererMaterialTrack singleTrack;

    /// <summary>
    /// Creates and binds the track only on the first call, like ProjectClip.
    /// </summary>
    private List<RendererMaterialClipValueInfo> SingleClip(Renderer renderer, double start, double duration)
    {
        if (singleTrack == null)
        {
            singleTrack = scene.Timeline.CreateTrack<SingleRendererMaterialTrack>();
            scene.Director.SetGenericBinding(singleTrack, renderer);
        }
        return ((RendererMaterialAsset)TimelineScene.Clip<RendererMaterialAsset>(singleTrack, start, duration).asset).Infos;
    }

    [Fact]
    public void SingleRendererMaterialTrackSetsASlotOnCopiesOfTheMaterials()
    {
        var a = Mat("A", 0);
        var b = Mat("B", 0);
        var renderer = NewRenderer(a, b);
        var info = Info<RendererMaterialClipValueInfo>(ClipType.SetFloat, 0, 1);
        info.Animate = true;
        info.FloatEnd = 1;
        SingleClip(renderer, 0, 2).Add(info);
        scene.Play(renderer.gameObject);
        scene.RunTo(1);
        // Slot 1 goes from 0 to 1 over 2 s, so at 1 s it is 0.5. Slot 0 and the original material
        // b must stay untouched, because the track writes into copies.
        Assert.Equal(0.5f, renderer.sharedMaterials[1].GetFloat("_Glow"), 4);
        Assert.Equal(0f, renderer.sharedMaterials[0].GetFloat("_Glow"));
        Assert.Equal(0f, b.GetFloat("_Glow"));
        scene.Director.Stop();
        // Stopping puts the original material objects back in the renderer.
        Assert.Equal(new[] { a, b }, renderer.sharedMaterials);
    }

    [Fact]
    public void SingleRendererMaterialSwapsTheMaterialInItsClip()
    {
        var renderer = NewRenderer(Mat("A", 0), Mat("B", 0));
        var swap = Info<RendererMaterialClipValueInfo>(ClipType.SetMaterial, 0, 1);
        swap.ValueMaterial = Mat("C", 7);
        SingleClip(renderer, 1, 1).Add(swap);
        scene.At(1.5);
        Assert.Equal("C", renderer.sharedMaterials[1].name);
        scene.At(3);
        // After the clip the slot shows the original material again.
        Assert.Equal("B", renderer.sharedMaterials[1].name);
    }

    [Fact]
    public void SingleRendererEntriesOfLaterSlotsStayOnTheirSlotWhenClipsMerge()
    {
        var renderer = NewRenderer(Mat("A", 0), Mat("B", 0));
        var first = Info<RendererMaterialClipValueInfo>(ClipType.SetFloat, 2, 1);
        first.OverrideEnd = true;
        SingleClip(renderer, 0, 1).Add(first);
        var tint = Info<RendererMaterialClipValueInfo>(ClipType.SetColor, 0, 1);
        tint.PropertyName = "_Tint";
        SingleClip(renderer, 2, 1).Add(tint);
        scene.At(2.5);
        // The glow from the first clip is held by OverrideEnd. The later clip's colour entry for
        // slot 1 must not shift it onto slot 0.
        Assert.Equal(2f, renderer.sharedMaterials[1].GetFloat("_Glow"), 4);
        Assert.Equal(0f, renderer.sharedMaterials[0].GetFloat("_Glow"));
    }

    [Fact]
    public void SingleRendererGatherPropertiesChecksSlotAndName()
    {
        var renderer = NewRenderer(Mat("A", 0));
        var infos = SingleClip(renderer, 0, 2);
        infos.Add(Info<RendererMaterialClipValueInfo>(ClipType.SetFloat, 1, 0));
        infos.Add(Info<RendererMaterialClipValueInfo>(ClipType.SetFloat, 1, 3));
        Application.isPlaying = false;
        scene.Director.RebuildGraph();
        Assert.Equal((true, true), (infos[0].IsIndexValid, infos[0].PropertyNameIsValid));
        Assert.Equal(new[] { "_Glow" }, infos[0].PossiblePropertyNames);
        Assert.Contains(ClipType.SetMaterial, infos[0].PossibleClipTypes);
        // The renderer has one material, so slot 3 is out of range.
        Assert.False(infos[1].IsIndexValid);
        scene.At(1);
        // The out-of-range entry is skipped, while slot 0 still gets its value.
        Assert.Equal(1f, renderer.sharedMaterials[0].GetFloat("_Glow"));
    }

    // MultiRendererMaterialTrack

    private List<RendererMaterialClipValueInfo> MultiClip(params Renderer[] renderers)
    {
        // Each call adds a new track info to the shared holder. Every clip is 0 to 2 s with a 1 s
        // ease-in.
        var trackInfo = holder.AddComponent<MaterialTrackInfo>();
        trackInfo.Renderers = renderers.ToList();
        var (_, clip) = scene.Track<MultiRendererMaterialTrack, RendererMaterialAsset>(trackInfo, 0, 2);
        clip.easeInDuration = 1;
        return ((RendererMaterialAsset)clip.asset).Infos;
    }

    [Fact]
    public void MultiRendererMaterialTrackSetsEachRendererFromItsOwnStartValue()
    {
        var first = NewRenderer(Mat("A", 0), Mat("B", 0), Mat("C", 0));
        var second = NewRenderer(Mat("D", 10), Mat("E", 10), Mat("F", 10));
        MultiClip(first, second).Add(Info<RendererMaterialClipValueInfo>(ClipType.SetFloat, 2, 2));
        scene.Play(holder);
        scene.RunTo(0.5);
        // At weight 0.5 each renderer blends from its own start value: 0 towards 2 gives 1, and 10
        // towards 2 gives 6.
        Assert.Equal(1f, first.sharedMaterials[2].GetFloat("_Glow"), 4);
        Assert.Equal(6f, second.sharedMaterials[2].GetFloat("_Glow"), 4);
        scene.At(3);
        Assert.Equal(10f, second.sharedMaterials[2].GetFloat("_Glow"), 4);
        scene.Director.Stop();
        Assert.Equal(new[] { "D", "E", "F" }, second.sharedMaterials.Select(m => m.name));
        // Stopping restores both the material objects and their values.
        Assert.Equal(10f, second.sharedMaterials[2].GetFloat("_Glow"));
    }

    [Fact]
    public void MultiRendererSkipsRenderersThatLackTheSlot()
    {
        var post = NewRenderer(Mat("P", 0.2f));
        var sign = NewRenderer(Mat("S0", 0), Mat("S1", 0));
        MultiClip(post, sign).Add(Info<RendererMaterialClipValueInfo>(ClipType.SetFloat, 0.9f, 1));
        scene.Play(holder);
        scene.RunTo(1.5);
        // At 1.5 s the ease-in is over, so the slot holds the full value. The one-material
        // renderer is skipped and keeps 0.2.
        Assert.Equal(0.9f, sign.sharedMaterials[1].GetFloat("_Glow"), 4);
        Assert.Equal(0.2f, post.sharedMaterials[0].GetFloat("_Glow"));
    }

    [Fact]
    public void MultiRendererEntriesOfLaterSlotsStayOnTheirSlotWhenClipsMerge()
    {
        var renderer = NewRenderer(Mat("A", 0), Mat("B", 0));
        var infos = MultiClip(renderer);
        var first = Info<RendererMaterialClipValueInfo>(ClipType.SetFloat, 2, 1);
        first.OverrideEnd = true;
        infos.Add(first);
        var tint = Info<RendererMaterialClipValueInfo>(ClipType.SetColor, 0, 1);
        tint.PropertyName = "_Tint";
        var track = scene.Timeline.GetOutputTracks().Single();
        ((RendererMaterialAsset)TimelineScene.Clip<RendererMaterialAsset>(track, 3, 1).asset).Infos.Add(tint);
        scene.At(3.5);
        // The glow from the first clip is held by OverrideEnd. The later colour clip must not move
        // it off slot 1.
        Assert.Equal(2f, renderer.sharedMaterials[1].GetFloat("_Glow"), 4);
        Assert.Equal(0f, renderer.sharedMaterials[0].GetFloat("_Glow"));
    }

    [Fact]
    public void MultiRendererColourAfterAClipComesFromTheLaterClipPastItsOtherEntries()
    {
        var renderer = NewRenderer(Mat("A", 0));
        var helper = new MulitRendererMaterialMixerPropertyHelper();
        helper.Initialize();
        var trackInfo = holder.AddComponent<MaterialTrackInfo>();
        trackInfo.Renderers = new List<Renderer> { renderer };
        // The helper is driven directly, with a black start colour for renderer 0, slot 0.
        helper.ResetValues(trackInfo);
        helper.StartValueManagerColor.AddValue(0, 0, "_Tint", Color.black);
        var tint = new RendererMaterialClipValueInfo { Type = ClipType.SetColor, PropertyName = "_Tint", ValueColorNormal = Color.red };
        var laterTint = new RendererMaterialClipValueInfo { Type = ClipType.SetColor, PropertyName = "_Tint", ValueColorNormal = Color.white, OverrideStart = true };
        helper.InfoMaterials.Add(new List<List<List<RendererMaterialClipValueInfo>>> { new() { new() { tint } } });
        helper.InfoMaterials.Add(new List<List<List<RendererMaterialClipValueInfo>>> { new() { new() { Info<RendererMaterialClipValueInfo>(ClipType.SetFloat, 5), laterTint } } });
        // The colour after the first clip is taken from the later clip's OverrideStart entry, even
        // though a float entry comes first in its list.
        Near.Equal(Color.white, helper.GetClipColorValue(0, 0, 0, "_Tint").After);
    }

    [Fact]
    public void MultiRendererMaterialSwapsAndGathersPerRenderer()
    {
        var first = NewRenderer(Mat("A", 0), Mat("Y", 0));
        var second = NewRenderer(Mat("B", 0), Mat("C", 0));
        var infos = MultiClip(first, second);
        var swap = Info<RendererMaterialClipValueInfo>(ClipType.SetMaterial, 0, 1);
        swap.ValueMaterial = Mat("Z", 0);
        infos.Add(swap);
        scene.At(1.5);
        // Only the second renderer's slot 1 is swapped. Its slot 0 keeps B.
        Assert.Equal(new[] { "B", "Z" }, second.sharedMaterials.Select(m => m.name));
        Application.isPlaying = false;
        scene.Director.RebuildGraph();
        // Both renderers have two materials, so slot 1 is valid.
        Assert.True(swap.IsIndexValid);
    }
}
