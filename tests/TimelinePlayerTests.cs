using Solid.Timeline;
using UnityEngine;
using UnityEngine.Playables;
using Xunit;

public class TimelinePlayerTests
{
    private readonly TimelineScene scene = new TimelineScene();
    private readonly GameObject cube = new GameObject("Cube");
    private readonly TimelinePlayer player;

    public TimelinePlayerTests()
    {
        var (_, clip) = scene.Track<TransformTrack, TransformAsset>(cube.transform, 0, 2);
        var info = ((TransformAsset)clip.asset).Info;
        info.PositionMode = SetMode.Absolute;
        info.TargetPosition = new Vector3(4, 0, 0);
        player = scene.Host.AddComponent<TimelinePlayer>();
        SceneLoader.Set(player, "playableDirector", scene.Director);
        player.Loop = false;
        scene.Loop = new FrameLoop(cube, scene.Host);
        scene.Loop.Begin();
    }

    [Fact]
    public void PlayMovesTheCubeAlongTheClipAndPausesPastTheEnd()
    {
        player.Play();
        scene.Loop.Run(1f, 0.25f);
        Assert.Equal(new Vector3(2, 0, 0), cube.transform.position);
        scene.Loop.Run(1f, 0.25f);
        Assert.Equal(new Vector3(4, 0, 0), cube.transform.position);
        scene.Loop.Step(0.25f);
        Assert.Equal(PlayState.Paused, scene.Director.state);
    }
}
