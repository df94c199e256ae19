/*
 * Tests a mouse drag that maps a handle's position between a start at x = -2 and an end at x = 2
 * to a LinearMapping from 0 to 1, while a positioner moves the handle to match. The constructor
 * places a camera at z = -10 and wires private fields by name through SceneLoader.Set. It counts
 * started and ended events and plays one frame with the button up, so later presses count as new.
 */
using Solid.Timeline;
using UnityEngine;
using Xunit;

public class InteractionTests
{
    private readonly Camera camera;
    private readonly GameObject handle = new GameObject("Handle");
    private readonly MouseDragInteraction drag;
    private readonly FrameLoop loop;
    private int started, ended;

    public InteractionTests()
    {
        var cameraObject = new GameObject("Camera") { tag = "MainCamera" };
        cameraObject.transform.position = new Vector3(0, 0, -10);
        camera = cameraObject.AddComponent<Camera>();
        var start = new GameObject("Start").transform;
        start.position = new Vector3(-2, 0, 0);
        var end = new GameObject("End").transform;
        end.position = new Vector3(2, 0, 0);
        handle.transform.position = start.position;
        handle.AddComponent<SphereCollider>();
        var controls = new GameObject("Controls");
        drag = controls.AddComponent<MouseDragInteraction>();
        SceneLoader.Set(drag, "start", start);
        SceneLoader.Set(drag, "end", end);
        SceneLoader.Set(drag, "hitobject", handle.transform);
        var positioner = handle.AddComponent<InteractionObjectPositioner>();
        SceneLoader.Set(positioner, "interaction", drag);
        SceneLoader.Set(positioner, "start", start);
        SceneLoader.Set(positioner, "end", end);
        drag.OnInteractionStarted += () => started++;
        drag.OnInteractionEnded += () => ended++;
        Input.SetMouseButton(0, false);
        loop = new FrameLoop(cameraObject, controls, handle);
        loop.Begin();
        loop.Step(0.1f);
    }

    /// <summary>Moves the mouse over a point of the z = 0 plane, pressed or not, and plays a frame.</summary>
    private void Mouse(float x, bool pressed)
    {
        // tan(30°) is half of the 60° field of view a new Unity camera has. At distance 10 the
        // visible half-height of the z = 0 plane is 10·tan, and the half-width is that times the
        // aspect.
        float tan = Mathf.Sin(30 * Mathf.Deg2Rad) / Mathf.Cos(30 * Mathf.Deg2Rad);
        float aspect = (float)camera.pixelWidth / camera.pixelHeight;
        // x is divided by the half-width to get -1..1, then mapped to pixels. For example, x = 0
        // gives pixelWidth / 2, the centre, and the vertical position is always mid-screen.
        Input.mousePosition = new Vector3((x / (10 * tan * aspect) + 1) / 2 * camera.pixelWidth, camera.pixelHeight / 2f, 0);
        Input.SetMouseButton(0, pressed);
        loop.Step(0.1f);
    }

    [Fact]
    public void DraggingTheHandleMovesItAlongTheLineAsFarAsTheMouseMoved()
    {
        Mouse(-2, true);
        Mouse(-1, true);
        Mouse(0, true);
        // The mouse moved 2 of the 4 units from start to end, so the mapping is 0.5 and the handle
        // sits at the origin.
        Assert.Equal(0.5f, drag.LinearMapping, 4);
        Near.Equal(Vector3.zero, handle.transform.position);
        Mouse(0, false);
        // The release ends the drag that the first press started, once each.
        Assert.Equal((1, 1), (started, ended));
        Mouse(1, false);
        // Moving with the button up after the drag leaves the mapping where it was.
        Assert.Equal(0.5f, drag.LinearMapping, 4);
    }

    [Fact]
    public void PassingOneEndsTheDragOnlyWhenMouseUpIsNotAwaited()
    {
        Mouse(-2, true);
        // x = 3 lies beyond the end, so the mapping stops at 1. The drag does not end while it
        // waits for mouse up at 1.
        Mouse(3, true);
        Assert.Equal((1f, 0), (drag.LinearMapping, ended));
        Near.Equal(new Vector3(2, 0, 0), handle.transform.position);
        Mouse(-2, false);

        drag.LinearMapping = 0;
        // With the wait for mouse up turned off, reaching 1 ends the drag by itself, which brings
        // the end count to 2.
        drag.InteractionEndTriggeredByMouseUPAnd1 = false;
        loop.Step(0.1f);
        Mouse(-2, true);
        Mouse(3, true);
        Assert.Equal(2, ended);
        // The drag has already ended, so moving back to 0 leaves the mapping at 1.
        Mouse(0, true);
        Assert.Equal(1f, drag.LinearMapping);
    }

    [Fact]
    public void GoingBelowZeroEndsTheDragWhenMouseUpIsNotAwaited()
    {
        // The same rule holds at the other end: going below 0 with the flag off ends the drag at
        // once.
        drag.InteractionEndTriggeredByMouseUPAnd0 = false;
        Mouse(-2, true);
        Mouse(-3, true);
        Assert.Equal((0f, 1), (drag.LinearMapping, ended));
    }

    [Fact]
    public void APressThatMissesTheHandleStartsNothing()
    {
        // The press at x = 1 is away from the handle's sphere at -2, so no drag starts, even when
        // the mouse moves on.
        Mouse(1, true);
        Mouse(2, true);
        Assert.Equal((0, 0f), (started, drag.LinearMapping));
    }
}
