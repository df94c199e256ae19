/*
 * Track that binds a Material and holds MaterialColorTweenAsset clips. Building the mixer first
 * copies each clip's start, end, ease-in, ease-out and duration into its asset, because the
 * asset's CreatePlayable passes them to the behaviour that the mixer reads. It then creates a
 * MaterialColorTweenMixerBehaviour.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using TrackColorAttribute = UnityEngine.Timeline.TrackColorAttribute;

namespace Solid.Timeline
{
	[TrackColor(0.855f, 0.8623f, 0.870f)]
	[TrackClipType(typeof(MaterialColorTweenAsset))]
	[TrackBindingType(typeof(Material))]
	public class MaterialColorTweenTrack : TrackAsset
	{
		public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
		{
			foreach (TimelineClip clip in GetClips())
			{
				MaterialColorTweenAsset asset = clip.asset as MaterialColorTweenAsset;
				if (asset != null)
				{
					asset.Start = clip.start;
					asset.End = clip.end;
					asset.EaseOutDuration = clip.easeOutDuration;
					asset.EaseInDuration = clip.easeInDuration;
					asset.Duration = clip.duration;
				}
			}
			return ScriptPlayable<MaterialColorTweenMixerBehaviour>.Create (graph, inputCount);
		}

		public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
		{
			base.GatherProperties(director, driver);
		}
	}
}
