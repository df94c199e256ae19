/*
 * Clip asset for a chapter. When the graph is built, it creates a ChapterBehaviour playable and
 * passes it this clip's ChapterInfo and the TimelineClip that ChapterTrack stored in Clip.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
	[System.Serializable]
	public class ChapterAsset : PlayableAsset, ITimelineClipAsset
	{
		public ClipCaps clipCaps
		{
			get { return ClipCaps.Blending; }
		}

		internal TimelineClip Clip;

		public Color ClipColor;

		private int index;
		/// <summary>
		/// ChapterTrack.GatherProperties sets this to the clip's position in the track's clip list.
		/// </summary>
		public int Index { get => index; set => index = value; }

		private ChapterBehaviour template = new ChapterBehaviour ();

		public ChapterInfo ChapterInfo;

		public override Playable CreatePlayable (PlayableGraph graph, GameObject owner)
		{
			var playable = ScriptPlayable<ChapterBehaviour>.Create (graph, template, 0);
			var behaviour = playable.GetBehaviour ();
			behaviour.Info = ChapterInfo;
			behaviour.Clip = Clip;
			return playable;
		}
	}
}
