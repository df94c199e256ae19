/*
 * Tests action clips that set PlayMaker FSM variables on an actor, and an FSM action that sends
 * one of two events depending on the platform. The constructor gives the actor an FSM with
 * variables b, f, i and g and sets play mode on. Test parallelism is off for the assembly, which
 * keeps tests that set static state like Application.isPlaying and Application.platform from
 * running at the same time.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Slate.ActionClips.Playmaker;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SlateTests
{
    private readonly GameObject actor = new GameObject("Actor");
    private readonly Fsm fsm;

    public SlateTests()
    {
        fsm = actor.AddComponent<PlayMakerFSM>().Fsm;
        fsm.Variables.Add(new FsmBool("b"));
        fsm.Variables.Add(new FsmFloat("f"));
        fsm.Variables.Add(new FsmInt("i"));
        fsm.Variables.Add(new FsmGameObject("g"));
        Application.isPlaying = true;
    }

    [Fact]
    public void BooleanClipSetsVariableInPlayMode()
    {
        var clip = new SetPlayMakerBoolean { variableName = "b", newValue = true };
        clip.Enter(actor);
        Assert.True(fsm.Variables.GetFsmBool("b").Value);
        // The info text names the variable and the new value, with a line break after the heading.
        Assert.Equal("Set FSM Variable\n'b' to 'True'", clip.info);
    }

    [Fact]
    public void FloatClipSetsVariableInPlayMode()
    {
        new SetPlayMakerFloat { variableName = "f", newValue = 1.5f }.Enter(actor);
        Assert.Equal(1.5f, fsm.Variables.GetFsmFloat("f").Value);
    }

    [Fact]
    public void IntegerClipSetsVariableInPlayMode()
    {
        new SetPlayMakerInteger { variableName = "i", newValue = 3 }.Enter(actor);
        Assert.Equal(3, fsm.Variables.GetFsmInt("i").Value);
    }

    [Fact]
    public void GameObjectClipSetsVariableAndNamesNullWhenUnassigned()
    {
        var door = new GameObject("Door");
        var clip = new SetPlayMakerGameObject { variableName = "g", newValue = door };
        clip.Enter(actor);
        Assert.Same(door, fsm.Variables.GetFsmGameObject("g").Value);
        Assert.Equal("Set FSM Variable\n'g' to 'Door'", clip.info);
        // A clip with no GameObject assigned shows 'null' as the value in its info text.
        Assert.Equal("Set FSM Variable\n'g' to 'null'", new SetPlayMakerGameObject { variableName = "g" }.info);
    }

    [Fact]
    public void ClipInEditModeLeavesVariable()
    {
        // In edit mode Enter writes nothing, so the int keeps its default 0.
        Application.isPlaying = false;
        new SetPlayMakerInteger { variableName = "i", newValue = 3 }.Enter(actor);
        Assert.Equal(0, fsm.Variables.GetFsmInt("i").Value);
    }

    [Fact]
    public void WebGLCheckSendsTrueOnWebGLElseFalseAndFinishes()
    {
        var check = new WebGLCheck { True = new FsmEvent("True"), False = new FsmEvent("False") };
        fsm.EnterAction(check);
        // On the test platform, which is not WebGL, exactly the False event is sent and the action
        // finishes.
        Assert.Same(check.False, Assert.Single(fsm.SentEvents));
        Assert.True(check.Finished);

        var own = Application.platform;
        // The platform is swapped for the second check and restored in finally, so later tests see
        // the real platform even if an assert fails.
        Application.platform = RuntimePlatform.WebGLPlayer;
        try
        {
            check = new WebGLCheck { True = new FsmEvent("True"), False = new FsmEvent("False") };
            fsm.EnterAction(check);
            // The last sent event is read because the first check's False event is still in the
            // list.
            Assert.Same(check.True, fsm.SentEvents[^1]);
            Assert.True(check.Finished);
        }
        finally
        {
            Application.platform = own;
        }
    }
}
