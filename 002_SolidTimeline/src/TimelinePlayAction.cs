/*
 * Enumerates nine player commands, from Nothing through chapter and time jumps.
 */
namespace Solid.Timeline
{
    public enum TimelinePlayAction
    {
        Nothing,
        Play,
        Pause,
        Stop,
        JumpToChapterAndPlay,
        JumpToChapterAndPause,
        JumpToTime,
        NextChapter,
        PreviousChapter
    }

}
