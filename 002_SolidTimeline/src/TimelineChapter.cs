using System.Linq;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    /// <summary>
    /// A chapter of a timeline: a signal marker (StartTime, Name) or a chapter clip with its
    /// settings, and its place on the UI time bar.
    /// </summary>
    public class TimelineChapter
    {
        public double StartTime;
        public string Name;
        public TimelineClip TimelineClip;
        public ChapterInfo ChapterInfo;
        public ChapterUIInfo ChapterUIInfo;
        public int CurrentLoop;

        public TimelineChapter()
        {
        }

        /// <summary>
        /// Copies the chapter with a new ChapterUIInfo, so the copy's UI times can be laid out
        /// without moving the original's.
        /// </summary>
        public TimelineChapter(TimelineChapter chapter)
        {
            TimelineClip = chapter.TimelineClip;
            ChapterInfo = chapter.ChapterInfo;
            Name = chapter.Name;
            StartTime = chapter.StartTime;
            if (chapter.ChapterUIInfo != null)
            {
                ChapterUIInfo = new ChapterUIInfo
                {
                    StartTime = chapter.ChapterUIInfo.StartTime,
                    Duration = chapter.ChapterUIInfo.Duration,
                    NameKey = chapter.ChapterUIInfo.NameKey
                };
            }
        }

        public void Reset()
        {
            CurrentLoop = 0;
        }

        /// <summary>
        /// Where the chapter plays from on the timeline, after the ChapterInfo's start offset.
        /// </summary>
        public double GetStartTime()
        {
            switch (ChapterInfo.TimeOffset)
            {
                case ChapterInfo.OffsetTypes.Seconds:
                    return TimelineClip.start + ChapterInfo.StartTimeOffsetInSeconds;
                case ChapterInfo.OffsetTypes.Frame:
                    return TimelineClip.start + GetFrameDuration();
                case ChapterInfo.OffsetTypes.Percent:
                    return TimelineClip.start + TimelineClip.duration * ChapterInfo.TimeOffsetInPercent.x;
                case ChapterInfo.OffsetTypes.SignalMarker:
                    return GetSignalMarkerTime(TimelineClip.GetParentTrack().timelineAsset, ChapterInfo.StartTimeOffsetSignalMarkerName, TimelineClip.start);
                default:
                    return TimelineClip.start;
            }
        }

        /// <summary>
        /// Where the chapter plays to on the timeline, after the ChapterInfo's end offset.
        /// </summary>
        public double GetEndTime()
        {
            switch (ChapterInfo.TimeOffset)
            {
                case ChapterInfo.OffsetTypes.Seconds:
                    return TimelineClip.end - ChapterInfo.EndTimeOffsetInSeconds;
                case ChapterInfo.OffsetTypes.Frame:
                    return TimelineClip.end - GetFrameDuration();
                case ChapterInfo.OffsetTypes.Percent:
                    return TimelineClip.start + TimelineClip.duration * ChapterInfo.TimeOffsetInPercent.y;
                case ChapterInfo.OffsetTypes.SignalMarker:
                    return GetSignalMarkerTime(TimelineClip.GetParentTrack().timelineAsset, ChapterInfo.EndTimeOffsetSignalMarkerName, TimelineClip.end);
                default:
                    return TimelineClip.end;
            }
        }

        double GetFrameDuration()
        {
            return 1d / TimelineClip.GetParentTrack().timelineAsset.editorSettings.frameRate;
        }

        /// <summary>
        /// The time of the timeline's signal emitter with that name; none gives the fallback.
        /// </summary>
        internal static double GetSignalMarkerTime(TimelineAsset timeline, string markerName, double fallback)
        {
            var marker = timeline.GetOutputTracks()
                .SelectMany(track => track.GetMarkers())
                .OfType<SignalEmitter>()
                .FirstOrDefault(emitter => emitter.name == markerName);
            return marker != null ? marker.time : fallback;
        }
    }
}
