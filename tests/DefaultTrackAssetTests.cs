/*
 * Checks the generic track and asset bases. When a graph is built, the track passes each clip
 * asset to InitiateAsset, and the asset's FillBehaviour receives a behaviour whose Clip is the
 * timeline clip it belongs to.
 */
using Solid.Timeline;
using UnityEngine;
using UnityEngine.Timeline;
using Xunit;

public class DefaultTrackAssetTests
{
    public class CountBehaviour : DefaultBehaviour { }

    public class CountAsset : DefaultPlayableAsset<CountBehaviour>
    {
        public bool Initiated;
        public TimelineClip FilledClip;
        /// <summary>
        /// Storing the behaviour's clip lets the test compare it by reference with the clip it
        /// created.
        /// </summary>
        protected override void FillBehaviour(CountBehaviour behaviour) => FilledClip = behaviour.Clip;
    }

    public class CountMixer : DefaultMixerBehaviour<CountBehaviour, Transform> { }

    public class CountTrack : DefaultTrackAsset<CountMixer, CountAsset>
    {
        protected override void InitiateAsset(CountAsset asset) => asset.Initiated = true;
    }

    [Fact]
    public void TheTrackInitiatesEachClipAssetAndItsBehaviourGetsTheClip()
    {
        var scene = new TimelineScene();
        var (_, clip) = scene.Track<CountTrack, CountAsset>(new GameObject("Cube").transform);
        scene.At(1);
        var asset = (CountAsset)clip.asset;
        Assert.True(asset.Initiated);
        Assert.Same(clip, asset.FilledClip);
    }
}
