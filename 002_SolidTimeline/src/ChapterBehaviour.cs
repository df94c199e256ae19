/*
 * Playable behaviour that carries one chapter's ChapterInfo and TimelineClip, filled in by
 * ChapterAsset.CreatePlayable.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

using System;

namespace Solid.Timeline
{
	[Serializable]
	public class ChapterBehaviour : PlayableBehaviour
	{
		public TimelineClip Clip;
		public ChapterInfo Info;
	}
}
