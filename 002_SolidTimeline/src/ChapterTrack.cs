/*
 * Chapter track that binds a TrackInfo and holds only ChapterAsset clips. Building the mixer gives
 * each asset its TimelineClip. Gathering properties numbers the clips and stores the track's
 * length in every ChapterInfo.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using System.Linq;
using TrackColorAttribute = UnityEngine.Timeline.TrackColorAttribute;

namespace Solid.Timeline
{
	[TrackColor (0.855f, 0.8623f, 0.870f)]
	[TrackClipType (typeof(ChapterAsset))]
	[TrackBindingType(typeof(TrackInfo))]
	public class ChapterTrack : TrackAsset, IColoredTrackAsset
	{
		[SerializeField]
		private Color ClipColor = new Color (0.1176471f, 0.1176471f, 0.1176471f);

		private TrackInfo trackInfo;
		public TrackInfo TrackInfo { get => trackInfo; set => trackInfo = value; }

		public override Playable CreateTrackMixer (PlayableGraph graph, GameObject go, int inputCount)
		{
			// This must run before each clip's CreatePlayable, so that ChapterBehaviour receives a
			// non-null Clip.
			foreach (TimelineClip clip in GetClips())
			{
				ChapterAsset asset = clip.asset as ChapterAsset;
				if (asset != null)
				{
					asset.Clip = clip;
				}
			}
			return ScriptPlayable<ChapterMixerBehaviour>.Create (graph, inputCount);
		}
	
		public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
		{
			var clips = GetClips().ToArray();
			for (int i = 0; i < clips.Length; i++)
			{
                ChapterAsset asset = clips[i].asset as ChapterAsset;
                // For example, three clips get Index 0, 1 and 2, and a 12.5 s track gives each
                // chapter Duration 12.5. Every clip is taken to hold a ChapterAsset with a
                // ChapterInfo.
                asset.Index = i;
				asset.ChapterInfo.Duration = (float)duration;
			}

			base.GatherProperties(director, driver);
		}

		public Color GetClipColor()
		{
			return ClipColor;
		}
	}
}
