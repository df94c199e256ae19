/*
 * Serializable per-chapter settings that each ChapterAsset holds and passes to its
 * ChapterBehaviour. They cover name and description keys, a sort index and a play speed factor
 * (default 1). They also cover a start/end time offset picked by OffsetTypes, what happens when
 * the chapter finishes (wrap mode, looping with an optional count, and jump targets by time,
 * marker, index or name), thumbnails, colours, a width override and visibility. The code sets no
 * field here except Duration.
 */
using UnityEngine;
using System;

namespace Solid.Timeline
{
	[Serializable]
	public class ChapterInfo
	{

		private float duration;
		/// <summary>
		/// ChapterTrack.GatherProperties overwrites this each time it runs, giving it the duration
		/// of the whole track.
		/// </summary>
		public float Duration { get => duration; set => duration = value; }

		public float PlaySpeedFactor = 1f;

		public int SortIndex;
		public string NameKey;
		public string DescriptionKey;

		public enum OffsetTypes
		{
			None,
			Frame,
			Seconds,
			Percent,
			SignalMarker
		}

		public OffsetTypes TimeOffset = OffsetTypes.None;
		public Vector2 TimeOffsetInPercent = new Vector2(0f, 1f);
		public double StartTimeOffsetInSeconds = 0;
		public double EndTimeOffsetInSeconds = 0;

		public string StartTimeOffsetSignalMarkerName;
		public string EndTimeOffsetSignalMarkerName;

		public enum WrapModes
		{
			NextChapter,
			NoWrap,
			LoopChapter,
			HoldAtEnd,
			JumpWhenFinished
		}
		public WrapModes WrapMode = WrapModes.NextChapter;

		public enum LoopTypes
		{
			Infinite,
			Count
		}
		public LoopTypes LoopType = LoopTypes.Infinite;
		public int LoopCount;

		public enum LoopWrapModes
		{
			NextChapter,
			HoldAtEnd,
			JumpWhenFinished
		}
		public LoopWrapModes LoopWrapMode = LoopWrapModes.NextChapter;

		public enum JumpTypes
		{
			JumpToTime,
			JumpToSignalMarker,
			JumpToChapterIndex,
			JumpToDefaultStartTime,
			JumpToChapterName
		}
		public JumpTypes JumpType;
		public double JumpWhenFinishedToTime = 0d;
		public string JumpWhenFinishedToSignalMarkerName;
		public int JumpWhenFinishedToChapterIndex;
		public string JumpWhenFinishedToChapterName;

		public Texture2D ThumbnailTexture;
		public Sprite ThumbnailSprite;
		public string ThumbnailIcon;

		public bool UseColors;
		public Color PrimaryColor;
		public Color SecondaryColor;
		public Color TertiaryColor;

		public bool OverrideChapterWidth;
		public float ChapterWidth;

		public bool Invisible;

		public string OpenShowroom;
	}
}
