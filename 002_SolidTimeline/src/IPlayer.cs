/*
 * Declares a player contract: id, duration, current time and settable speed, chapter and track
 * queries, transport and jump commands, loop and save events, and activation; SaveAction carries
 * an id and a time.
 */
using System.Collections.Generic;

namespace Solid.Timeline
{
    public delegate void LoopAction();
    public delegate void SaveAction(string id, double time);
    public interface IPlayer
    {
        string Id { get; }
        double Duration { get; }
        double CurrentTime { get; }
        float Speed { get; set; }
        List<TimelineChapter> GetChapters();
        TrackInfo GetTrackInfo();
        void Play();
        void Pause();
        void Rewind();
        void JumpToTime(double time);
        void JumpToPercentage(double time);
        void Stop();

        event LoopAction OnLoop;
        event SaveAction OnSave;

        void Activate();
        void Deactivate();
    }
}
