/*
 * Declares a contract for types that report a color for their clips.
 */
using UnityEngine;

namespace Solid.Timeline
{
    public interface IColoredTrackAsset
    {
        Color GetClipColor();
    }
}
