/*
 * Chains a list of TimelinePlayer parts into one IPlayer whose time runs through the parts end to
 * end. Chain time is the current part's time plus currentTimelineStartTime, the summed durations
 * of earlier parts, which SwitchToTimeline updates with the index. JumpToTime maps a chain time to
 * a part, and Update advances at each part's end, wrapping after the last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

namespace Solid.Timeline
{
    public class VirtualTimelinePlayer : MonoBehaviour, IPlayer
    {
        public double Duration
        {
            get
            {
                // Summed once and cached: parts of 10 and 5 seconds give 15; a zero sum is
                // recomputed on each read.
                if(duration == 0)
                {
                    TimelinePlayers.ForEach(x => duration += x.Duration);
                }
                return duration;
            }
        }

        public double CurrentTime 
        {
            get
            {
                // At index 1 after a 10 second part, with local time 3, this returns 13.
                return currentTimelineStartTime + TimelinePlayers[currentTimelineIndex].CurrentTime;
            }
        }
        public List<TimelinePlayer> TimelinePlayers
        {
            get => timelinePlayers;
            set => timelinePlayers = value;
        }

        public float Speed 
        {
            get
            {
                return speed;
            }

            set
            {
                speed = value;
                // Pushed to every part, so parts switched to later keep this speed.
                timelinePlayers.ForEach(x => x.Speed = value);
            }
        }

        [SerializeField] private List<TimelinePlayer> timelinePlayers;
        /// <summary>
        /// Only SwitchToTimeline sets this and currentTimelineStartTime, keeping the offset equal
        /// to the earlier parts' durations.
        /// </summary>
        private int currentTimelineIndex = 0;
        private double currentTimelineStartTime = 0;
        private double duration = 0;
        private bool isPlaying = false;
        private float speed = 1;

        public event LoopAction OnLoop;
        public event SaveAction OnSave;
        public string Id => throw new NotSupportedException();

        public void Play() 
        {
            TimelinePlayers[currentTimelineIndex].Play();
            isPlaying = true;
        }
        public void Pause()
        {
            TimelinePlayers[currentTimelineIndex].Pause();
            isPlaying = false;
        }

        public void Rewind()
        {
            // Leaves the chain paused at time 0 of the first part.
            SwitchToTimeline(0, false, 0);
        }

        public void Stop()
        {
            TimelinePlayers[currentTimelineIndex].Stop();
        }

        public void SwitchToTimeline(int index, bool isPlaying = true, double timeIndex = 0)
        {
            // Resets the part being left, so coming back to it later starts from its beginning,
            // and pauses it after the jump, which plays it.
            TimelinePlayers[currentTimelineIndex].JumpToTime(0);
            Pause();
            // An index at or past the end, as from the last part's SwitchToNextTimeline, wraps to
            // the first part at offset 0.
            if(index < TimelinePlayers.Count)
            {
                currentTimelineStartTime = 0;
                // For parts of 10, 5 and 8 seconds, index 2 starts at 15.
                for(int i = 0; i < index; i++)
                {
                    currentTimelineStartTime += TimelinePlayers[i].Duration;
                }
                currentTimelineIndex = index;
            }
            else
            {
                currentTimelineStartTime = 0;
                currentTimelineIndex = 0;
            }
            TimelinePlayers[currentTimelineIndex].JumpToTime(timeIndex);
            // Holds the new part paused after its jump until the flag decides.
            Pause();
            if (isPlaying == true)
            {
                Play();
            }
            
        }

        public void SwitchToNextTimeline(bool isPlaying = true)
        {
            SwitchToTimeline(currentTimelineIndex + 1, isPlaying, 0);
        }

        public void JumpToPercentage(double percentage)
        {
            // Expects a fraction: 0.5 of 15 seconds jumps to 7.5.
            JumpToTime((percentage * Duration));
        }

        public void JumpToTime(double time)
        {
            double currentTime = 0;
            // Each part covers its start up to, not including, start plus duration: for parts of
            // 10 and 5, time 12 goes to part 1 at 2; times outside every part do nothing.
            for (int i = 0; i < TimelinePlayers.Count; i++)
            {
                if (time >= currentTime && time < (currentTime + TimelinePlayers[i].Duration))
                {
                    if (currentTimelineIndex != i)
                    {
                        SwitchToTimeline(i, true, time - currentTime);
                        return;
                    }
                    else
                    {
                        // The part's jump plays it, so the chain plays on with it.
                        timelinePlayers[i].JumpToTime(time - currentTime);
                        isPlaying = true;
                        return;
                    }
                }
                currentTime += TimelinePlayers[i].Duration;
            }
        }

        public List<TimelineChapter> GetChapters()
        {
            List<TimelineChapter> markers = new List<TimelineChapter>();
            double preTimelineTime = 0;
            TimelinePlayers.ForEach(x =>
           {
               // Shifts each chapter by earlier parts' durations: 2 in a part after a 10 second
               // one becomes 12.
               var chapters = x.GetChapters().Select(y => new TimelineChapter() { StartTime = y.StartTime + preTimelineTime, Name = y.Name });
               markers.AddRange(chapters);
               preTimelineTime += x.Duration;
           });
            return markers;
        }

        private void Update()
        {
            if (isPlaying == true)
            {
                // Once the current part reaches its end, the next one starts playing, looping the
                // chain after its last part.
                if (TimelinePlayers[currentTimelineIndex].CurrentTime >= TimelinePlayers[currentTimelineIndex].Duration)
                {
                    SwitchToNextTimeline();
                }
            }
        }

        /// <summary>
        /// Like Id, this and the two methods below throw NotSupportedException, so generic IPlayer
        /// callers must not use them here.
        /// </summary>
        public TrackInfo GetTrackInfo()
        {
            throw new NotSupportedException();
        }

        public void Activate()
        {
            throw new NotSupportedException();
        }

        public void Deactivate()
        {
            throw new NotSupportedException();
        }
    }
}
