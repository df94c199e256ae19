using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    [TrackColor(0.855f, 0.8623f, 0.87f)]
    [TrackClipType(typeof(RenderSettingsMaterialAsset))]
    [TrackBindingType(null)]
    public class RenderSettingsMaterialTrack : TrackAsset
    {
        /// <summary>
        /// The clip timing is copied onto each asset before the mixer is returned, so
        /// CreatePlayable can read it for every clip.
        /// </summary>
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            foreach (TimelineClip clip in GetClips())
            {
                RenderSettingsMaterialAsset curveClip = clip.asset as RenderSettingsMaterialAsset;
                if (curveClip != null)
                {
                    // Pass through duration to clip at runtime
                    curveClip.Start = clip.start;
                    curveClip.End = clip.end;
                    curveClip.EaseOutDuration = clip.easeOutDuration;
                    curveClip.EaseInDuration = clip.easeInDuration;
                    curveClip.Duration = clip.duration;
                }
            }

            // inputCount matches the number of clips, and input i corresponds to the i-th clip
            // playable.
            return ScriptPlayable<RenderSettingsMaterialMixerBehaviour>.Create(graph, inputCount);
        }
    }
}
