/*
 * Declares a two-value enum whose members are Index and Name.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    public enum ChapterIdentifier
    {
        Index,
        Name
    }
}
