using System.Collections.Generic;

namespace Solid.Timeline
{
    /// <summary>
    /// Chapters sharing a name key shown as one chapter, laid out end to end.
    /// </summary>
    public class TimelineChapterContainer : TimelineChapter
    {
        public List<TimelineChapter> Chapters;
        public List<ChapterUIInfo> RelativeUIInfos;

        public TimelineChapterContainer(TimelineChapter chapter) : base(chapter)
        {
        }
    }
}
