namespace Solid.Timeline
{
    /// <summary>
    /// Where a chapter sits on the UI time bar, in seconds.
    /// </summary>
    public class ChapterUIInfo
    {
        public double StartTime;
        public double Duration;
        public string NameKey;

        public double EndTime { get { return StartTime + Duration; } }
    }
}
