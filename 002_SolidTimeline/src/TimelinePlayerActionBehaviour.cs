/*
 * Per-clip data for the player action mixer: the owning clip and the action to run, with the jump
 * time or the chapter index or name that jump actions use.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    [Serializable]
    public class TimelinePlayerActionBehaviour : ClipDataBehaviour
    {
        public TimelineClip Clip;
        public TimelinePlayerActionInfo Info;

    }

    [Serializable]
    public class TimelinePlayerActionInfo
    {
        public TimelinePlayAction Action;
        public ChapterIdentifier Identifier;
        public float JumpTime;
        public int ChapterIndex;
        public string ChapterName;
    }
}
