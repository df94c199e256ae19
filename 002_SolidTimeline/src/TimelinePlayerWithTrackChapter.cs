/*
 * Plays a Timeline through its PlayableDirector in manual update mode, and splits it into chapters
 * taken from the clips of the first ChapterTrack. Chapters are built once and cached in clip-start
 * order. GetChapters derives a second list in UI order, which can be re-sorted by sort index and
 * merged by name, with UI start times that leave out invisible chapters. Update advances the graph
 * by the frame time, notices when the current chapter's end has been passed, and applies that
 * chapter's wrap mode (next chapter, hold, loop or jump). It then converts the playhead to UI
 * time, and the jump methods convert UI time back to timeline time. Awake switches the director to
 * manual mode and seeks to the default start, Start mutes the marked tracks, and Activate and
 * Deactivate toggle that muting and report progress through OnSave.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UniRx;

namespace Solid.Timeline
{
    public class TimelinePlayerWithTrackChapter : SerializedMonoBehaviour, IPlayer
    {

        /// <summary>
        /// Raised from Update in each frame where the playhead has passed the current chapter's end
        /// time, before that chapter's wrap mode moves the playhead.
        /// </summary>
        public delegate void ChapterEndReachedAction(TimelineChapter chapter);
        public event ChapterEndReachedAction OnChapterEndReached;

        /// <summary>
        /// Raised by JumpToTime and JumpToChapter with the UI-time position that was jumped to.
        /// </summary>
        public delegate void JumpToTimeAction(double time);
        public event JumpToTimeAction OnJumpToTime;

        /// <summary>
        /// Holds instances from the timeline-order list, so Update's loop counters and end checks
        /// act on the same objects. It is null between chapter clips and after jumps that clear it,
        /// until Update resolves it again from the time.
        /// </summary>
        public ReactiveProperty<TimelineChapter> CurrentChapter { get; } = new ReactiveProperty<TimelineChapter>();

        /// <summary>
        /// The sum of the durations of visible chapter clips. It is filled when the chapters are
        /// first generated and stays 0 until then.
        /// </summary>
        public double Duration
        {
            get { return durationForUI; }
        }

        /// <summary>
        /// The playhead in UI time, where invisible chapters take no length. It stays frozen while
        /// the playhead is inside an invisible chapter.
        /// </summary>
        public double CurrentTime
        {
            get { return currentTimeForUI; }
        }

        public double CurrentTimelineTime
        {
            get { return playableDirector.time; }
        }

        public enum State
        {
            Stopped,
            Paused,
            Playing
        }

        /// <summary>
        /// Multiplied by chapterSpeed, the current chapter's PlaySpeedFactor, to give the root
        /// playable's speed. For example, speed 2 and a factor of 0.5 play at 1.
        /// </summary>
        [SerializeField, Range(0, 100)]
        float speed = 1;
        float chapterSpeed = 1;

        public float Speed
        {
            get
            {
                return this.speed;
            }

            // Setting the speed applies it to the graph and to the audio muting at once.
            set
            {
                this.speed = value;
                UpdatePlayerSpeed();
            }
        }

        [SerializeField]
        String id;

        /// <summary>
        /// A hard cast: a director whose playable asset is not a TimelineAsset throws here, and
        /// every chapter lookup goes through this property.
        /// </summary>
        public TimelineAsset TimelineAsset
        {
            get
            {
                return (TimelineAsset)PlayableDirector.playableAsset;
            }
        }

        public String Id
        {
            get
            {
                return this.id;
            }
        }

        /// <summary>
        /// Read directly in Awake, so it has to be assigned in the inspector before the component
        /// wakes.
        /// </summary>
        [SerializeField]
        private PlayableDirector playableDirector;

        public PlayableDirector PlayableDirector
        {
            get
            {
                return this.playableDirector;
            }

            set
            {
                this.playableDirector = value;
            }
        }

        /// <summary>
        /// Any output track that holds a SignalEmitter pointing at this asset counts as muteable.
        /// Such tracks are muted while the player is inactive.
        /// </summary>
        [SerializeField]
        SignalAsset muteableSignal;

        /// <summary>
        /// The mixer of this group gets its "TimelineVolume" parameter switched by
        /// UpdateAudioGroup. When this is null, the audio is left alone.
        /// </summary>
        [SerializeField]
        AudioMixerGroup timelineAudioMixerGroup;

        [SerializeField]
        private bool RunInEditorWhenPaused;

        /// <summary>
        /// Kept apart from the director's own state. Play checks for Stopped to decide whether to
        /// seek to the default start first.
        /// </summary>
        private State playState = State.Stopped;

        /// <summary>
        /// Cache in clip-start order. Its objects are the ones CurrentChapter holds and the ones
        /// the navigation methods return.
        /// </summary>
        List<TimelineChapter> chaptersSortedByTimeline;
        /// <summary>
        /// Cache in UI order. It may be the same list instance as chaptersSortedByTimeline when
        /// merging is off and sort-index ordering is off.
        /// </summary>
        List<TimelineChapter> chaptersSortedByUI;

        /// <summary>
        /// Cached TrackInfo binding. JumpToTimelineTime, JumpToChapter, Activate and Deactivate
        /// read this field directly, so they rely on GetTrackInfo having run already, as it does in
        /// Awake through GetDefaultStartTime.
        /// </summary>
        TrackInfo trackInfo;

        /// <summary>
        /// Groups of chapters that share a NameKey, in order of each name's first appearance in the
        /// UI list.
        /// </summary>
        List<List<TimelineChapter>> mergedChapters;


        /// <summary>
        /// Update's target time for the current frame. The director seeks only when it ends up
        /// different from the director's time.
        /// </summary>
        private double tempTime;

        double durationForUI;
        double currentTimeForUI;

        /// <summary>
        /// Set during Update's wrap handling to ask for a pause at the end of that frame. It is
        /// cleared at the start of every playing frame.
        /// </summary>
        bool pausePlay;


        public event LoopAction OnLoop;

        /// <summary>
        /// Raised with Id and a UI time when TrackInfo.SaveAndRestore is set.
        /// </summary>
        public event SaveAction OnSave;



        /// <summary>
        /// Reads only the first ChapterTrack, and turns each of its clips into a chapter. UI start
        /// times are computed before sorting, from the whole unsorted list, so they don't depend on
        /// clip order. For example, clips A 0–4, invisible B 4–6 and C 6–10 get UI starts 0, 4 and
        /// 4, and durationForUI is 8. With no chapter track, the result is an empty list.
        /// </summary>
        List<TimelineChapter> GenerateTimelineChapters()
        {
           
            List<TimelineChapter> chapters = new List<TimelineChapter>();
          
            IEnumerable<ChapterTrack> chapterTracks = TimelineAsset.GetOutputTracks().OfType<ChapterTrack>();
            if (chapterTracks != null && chapterTracks.Any())
            {
                var clips = chapterTracks.First().GetClips();
                foreach (TimelineClip clip in clips)
                {
                    var chapterInfo = (clip.asset as ChapterAsset).ChapterInfo;
                    var timelineChapter = new TimelineChapter();
                    timelineChapter.TimelineClip = clip;
                    timelineChapter.ChapterInfo = chapterInfo;
                    chapters.Add(timelineChapter);
                }

                // Reset only when a chapter track exists. Otherwise durationForUI keeps its
                // earlier value, which is 0 by default.
                durationForUI = 0;
                foreach (var item in chapters)
                {
                    item.ChapterUIInfo = new ChapterUIInfo();
                    item.ChapterUIInfo.StartTime = GetChapterUIStartTime(item, chapters);
                    item.ChapterUIInfo.NameKey = item.ChapterInfo.NameKey;
                    item.ChapterUIInfo.Duration = item.TimelineClip.duration;
                    if (!item.ChapterInfo.Invisible)
                    {
                        durationForUI += item.ChapterUIInfo.Duration;
                    }
                }

                chapters.Sort(CompareTimelineChapter);
            }
            return chapters;
        }
        /// <summary>
        /// Orders chapters by clip start, ascending, with null entries placed first.
        /// </summary>
        static int CompareTimelineChapter(TimelineChapter x, TimelineChapter y)
        {
            if (x == null)
            {
                if (y == null)
                {
                    return 0;
                }
                return -1;
            }
            // If x is not null...
            else
            {
                // ...and y is null, x is greater.
                if (y == null)
                {
                    return 1;
                }

                else
                {
                    if ((x.TimelineClip.start) > (y.TimelineClip.start))
                    {
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
        }
        /// <summary>
        /// Built on the first call and then reused, so later changes to the timeline's clips are
        /// not picked up.
        /// </summary>
        List<TimelineChapter> GetChaptersSortedByTimeline()
        {

            if (chaptersSortedByTimeline == null)
            {
                chaptersSortedByTimeline = GenerateTimelineChapters();
            }

            return chaptersSortedByTimeline;

        }

        /// <summary>
        /// Builds the UI-ordered list once. With sort-index ordering, each chapter goes to the slot
        /// given by its SortIndex. Merging then groups chapters by NameKey into single copies or
        /// containers, and lays out their start times again. Without merging, the UI start times
        /// from GenerateTimelineChapters are kept as they are.
        /// </summary>
        public List<TimelineChapter> GetChapters()
        {
            if (chaptersSortedByUI == null)
            {
                // Calling this also makes sure every chapter has its ChapterUIInfo filled in.
                chaptersSortedByTimeline = GetChaptersSortedByTimeline();
                TrackInfo trackInfo = GetTrackInfo();
                if (trackInfo.SortByChapterSortingIndex)
                {
                    TimelineChapter[] sortedArray = new TimelineChapter[chaptersSortedByTimeline.Count];
                    foreach (var item in chaptersSortedByTimeline)
                    {
                        // The SortIndex values have to cover 0 to Count-1, each exactly once, for
                        // every slot to be filled and every index to fit the array.
                        sortedArray[item.ChapterInfo.SortIndex] = item;
                    }
                    chaptersSortedByUI = sortedArray.ToList();
                }
                else
                {
                    chaptersSortedByUI = chaptersSortedByTimeline;
                }

                if (trackInfo.MergeChaptersWithSameName)
                {
                    // Each chapter is compared with the first member of every existing group. Its
                    // name either joins that group or starts a new group at the end, so groups
                    // keep first-appearance order.
                    mergedChapters = new List<List<TimelineChapter>>();
                    foreach (var item in chaptersSortedByUI)
                    {
                        var nameKey = item.ChapterInfo.NameKey;
                        bool found = false;
                        foreach (var mergedChapter in mergedChapters)
                        {
                            if (mergedChapter[0].ChapterInfo.NameKey == nameKey)
                            {
                                mergedChapter.Add(item);
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            var chapterList = new List<TimelineChapter>();
                            chapterList.Add(item);
                            mergedChapters.Add(chapterList);
                        }
                    }

                    chaptersSortedByUI = new List<TimelineChapter>();
                    foreach (var item in mergedChapters)
                    {
                        if (item.Count == 1)
                        {
                            // A one-member group becomes a new TimelineChapter built from that
                            // member, so UI entries are separate objects. This is why
                            // CalculateUITime matches them by NameKey and JumpToChapter matches
                            // them by clip.
                            var timelineChapter = new TimelineChapter(item[0]);
                            chaptersSortedByUI.Add(timelineChapter);
                        }
                        else
                        {
                            // A group of two or more becomes a container. Each member gets a
                            // relative UI range, placed end to end from the container's start. For
                            // example, members lasting 3 and 5 under a container starting at 10
                            // get 10–13 and 13–18, and the container's duration becomes 8.
                            var timelineChapterContainer = new TimelineChapterContainer(item[0]);
                            timelineChapterContainer.Chapters = new List<TimelineChapter>();
                            timelineChapterContainer.RelativeUIInfos = new List<ChapterUIInfo>();
                            double relativeStart = 0;
                            foreach (var chapter in item)
                            {
                                timelineChapterContainer.Chapters.Add(chapter);
                                var timelineChapterRelativeUIInfo = new ChapterUIInfo();
                                timelineChapterRelativeUIInfo.StartTime = timelineChapterContainer.ChapterUIInfo.StartTime + relativeStart;
                                timelineChapterRelativeUIInfo.Duration = chapter.ChapterUIInfo.Duration;
                                timelineChapterContainer.RelativeUIInfos.Add(timelineChapterRelativeUIInfo);
                                relativeStart += chapter.ChapterUIInfo.Duration;
                            }

                            timelineChapterContainer.ChapterUIInfo.Duration = relativeStart;
                            chaptersSortedByUI.Add(timelineChapterContainer);
                        }
                    }

                    // Start times are laid out again from index 1, because merging changes both
                    // durations and order. The first entry keeps the start time it had before
                    // merging, and a chapter that follows an invisible one takes the same start.
                    // A group's members move with it.
                    for (int i = 1; i < chaptersSortedByUI.Count; i++)
                    {
                        // The old start is kept so the group's relative ranges can be moved by the
                        // same amount. A container moving from 10 to 6 shifts 10–13 and 13–18 to
                        // 6–9 and 9–14.
                        double oldStartTime = chaptersSortedByUI[i].ChapterUIInfo.StartTime;
                        // An invisible predecessor takes no UI length, so this entry starts where
                        // that predecessor starts.
                        if (chaptersSortedByUI[i - 1].ChapterInfo.Invisible)
                        {
                            chaptersSortedByUI[i].ChapterUIInfo.StartTime = chaptersSortedByUI[i - 1].ChapterUIInfo.StartTime;
                        }
                        else
                        {
                            chaptersSortedByUI[i].ChapterUIInfo.StartTime = chaptersSortedByUI[i - 1].ChapterUIInfo.StartTime + chaptersSortedByUI[i - 1].ChapterUIInfo.Duration;
                        }
                        (chaptersSortedByUI[i] as TimelineChapterContainer)?.RelativeUIInfos.ForEach(u => u.StartTime += chaptersSortedByUI[i].ChapterUIInfo.StartTime - oldStartTime);
                    }
                }

            }
            return chaptersSortedByUI;
        }

        [SerializeField]
        bool RunInvisibleChapterMethods;

        /// <summary>
        /// Sums the clip durations of the visible chapters that come before currentChapter, by
        /// SortIndex when sort-index ordering is on, and by clip start otherwise. An invisible
        /// chapter still gets a start of its own, which equals the start of the next visible
        /// chapter. For example, with visible 4 s, invisible 2 s and then the current chapter, the
        /// result is 4.
        /// </summary>
        double GetChapterUIStartTime(TimelineChapter currentChapter, List<TimelineChapter> chapters)
        {
            TrackInfo trackInfo = GetTrackInfo();
            double uiStartTime = 0;
            if (trackInfo.SortByChapterSortingIndex)
            {
                foreach (TimelineChapter chapter in chapters)
                {
                    if (chapter.ChapterInfo.SortIndex < currentChapter.ChapterInfo.SortIndex && !chapter.ChapterInfo.Invisible)
                    {
                        uiStartTime += chapter.TimelineClip.duration;
                    }
                }
            }
            else
            {
                foreach (TimelineChapter chapter in chapters)
                {
                    if (chapter.TimelineClip.start < currentChapter.TimelineClip.start && !chapter.ChapterInfo.Invisible)
                    {
                        uiStartTime += chapter.TimelineClip.duration;
                    }
                }
            }
            return uiStartTime;
        }



        /// <summary>
        /// Returns the binding of the first ChapterTrack, cast to TrackInfo. The result is null
        /// when there is no such track or the binding is another type. Only a non-null result is
        /// cached, so a null lookup repeats on the next call. Callers dereference the result
        /// without a check.
        /// </summary>
        public TrackInfo GetTrackInfo()
        {
            if (trackInfo == null)
            {
                IEnumerable<ChapterTrack> chapterTracks = TimelineAsset.GetOutputTracks().OfType<ChapterTrack>();
                if (chapterTracks != null && chapterTracks.Any())
                {
                    var track = chapterTracks.First();

                    trackInfo = PlayableDirector.GetGenericBinding(track) as TrackInfo;
                }
            }
            return trackInfo;
        }

        List<TrackAsset> muteableTracks;

        /// <summary>
        /// Collects, once, the output tracks that carry at least one SignalEmitter whose asset is
        /// muteableSignal. Awake fills this cache before Start first mutes the tracks.
        /// </summary>
        List<TrackAsset> GetMuteableTracks()
        {

            if (muteableTracks == null)
            {
                muteableTracks = new List<TrackAsset>();
                foreach (var track in TimelineAsset.GetOutputTracks())
                {
                    var markerCount = track.GetMarkers().Where(m => m is SignalEmitter && (m as SignalEmitter).asset == muteableSignal).Count();
                    if (markerCount > 0)
                    {
                        muteableTracks.Add(track);
                    }
                }
            }

            return muteableTracks;
        }

        /// <summary>
        /// A track's muted flag takes effect only after the graph is rebuilt. The rebuild can move
        /// the playhead, so the time is saved before it and put back after it.
        /// </summary>
        public void MuteMuteableTracks()
        {

            foreach (var item in GetMuteableTracks())
            {
                item.muted = true;
            }

            var time = playableDirector.time;
            PlayableDirector.RebuildGraph();
            playableDirector.time = time;
        }

        /// <summary>
        /// The rebuild returns the new root playable to its default speed, which is why speed and
        /// audio are applied again here. MuteMuteableTracks does not do this.
        /// </summary>
        public void UnMuteMuteableTracks()
        {
            foreach (var item in GetMuteableTracks())
            {
                item.muted = false;
            }
            var time = playableDirector.time;
            PlayableDirector.RebuildGraph();
            playableDirector.time = time;
            UpdatePlayerSpeed();
        }



        /// <summary>
        /// Starting from Stopped seeks to the default start and picks the chapter there. Starting
        /// from Paused resumes wherever the director is.
        /// </summary>
        public void Play()
        {
            if (playState == State.Stopped)
            {
                PlayableDirector.time = GetDefaultStartTime();
                PlayableDirector.Evaluate();
                this.CurrentChapter.Value = GetChapter(PlayableDirector.time);
            }

            PlayableDirector.Play();
            // A stop or a rebuild leaves the root playable at the default speed.
            UpdatePlayerSpeed();
            currentTimeForUI = CalculateUITime(PlayableDirector.time);
            playState = State.Playing;
        }

        /// <summary>
        /// Does nothing unless the player is Playing. Update stops advancing once the director
        /// leaves its playing state.
        /// </summary>
        public void Pause()
        {
            if (playState == State.Playing)
            {
                PlayableDirector.Pause();

                playState = State.Paused;
            }

        }

        /// <summary>
        /// Clears the chapter and shows frame 0. It ends in Stopped, so the next Play seeks to the
        /// default start again.
        /// </summary>
        public void Rewind()
        {
            CurrentChapter.Value = null;

            playableDirector.time = 0;
            currentTimeForUI = 0;
            playableDirector.Evaluate();
            playableDirector.Play();
            Stop();
        }


        public void Stop()
        {
            if(PlayableDirector != null)
            {
                PlayableDirector.Stop();
            }
            
            playState = State.Stopped;
        }

        /// <summary>
        /// Calls Reset on every timeline-order chapter. Deactivate uses this so each chapter starts
        /// over on the next activation.
        /// </summary>
        void ResetChapters()
        {
            foreach (var chapter in GetChaptersSortedByTimeline())
            {
                chapter.Reset();
            }
        }

        /// <summary>
        /// Chooses the start time according to TrackInfo.DefaultStartTimeType. For Chapter, an
        /// index outside the timeline-order list leaves the start at 0. For None, a chapter start
        /// is used only with sort-index ordering, where it is the chapter with SortIndex 0.
        /// Otherwise the start is 0.
        /// </summary>
        double GetDefaultStartTime()
        {
            double startTime = 0;
            TrackInfo trackInfo = GetTrackInfo();
            switch (trackInfo.DefaultStartTimeType)
            {
                case TrackInfo.StartTimeTypes.Seconds:
                    startTime = trackInfo.DefaultStartTimeSeconds;
                    break;

                case TrackInfo.StartTimeTypes.SignalMarker:
                    // Passes 0 as the last argument here, where Update's jump passes the current
                    // time.
                    startTime = TimelineChapter.GetSignalMarkerTime(TimelineAsset, trackInfo.DefaultStartTimeSignalMarkerName, 0);
                    break;

                case TrackInfo.StartTimeTypes.Chapter:
                    var chapters = GetChaptersSortedByTimeline();
                    for (int i = 0; i < chapters.Count; i++)
                    {
                        if (i == trackInfo.DefaultStartTimeChapterIndex)
                        {
                            startTime = chapters[i].GetStartTime();
                        }
                    }
                    break;

                case TrackInfo.StartTimeTypes.None:
                    if (trackInfo.SortByChapterSortingIndex)
                    {
                        var firstChapter = GetNextChapter();
                        if (firstChapter != null)
                        {
                            startTime = firstChapter.GetStartTime();
                        }
                    }
                    break;
            }
            return startTime;
        }


        /// <summary>
        /// With sort-index ordering, a null current chapter gives SortIndex 0, and otherwise the
        /// result is the chapter whose SortIndex is one higher. Without it, a null current chapter
        /// gives the first chapter by time, and otherwise the one after the current clip. Matching
        /// is done by TimelineClip, so a UI-list copy works as the argument too. Past the last
        /// chapter, the result is null.
        /// </summary>
        TimelineChapter GetNextChapter(TimelineChapter currentChapter = null)
        {
            TrackInfo trackInfo = GetTrackInfo();
            var chapters = GetChaptersSortedByTimeline();
            for (int i = 0; i < chapters.Count; i++)
            {
                if (trackInfo.SortByChapterSortingIndex)
                {
                    if ((currentChapter == null && chapters[i].ChapterInfo.SortIndex == 0) ||
                        (currentChapter != null && chapters[i].TimelineClip != currentChapter.TimelineClip && chapters[i].ChapterInfo.SortIndex == currentChapter.ChapterInfo.SortIndex + 1))
                    {
                        return chapters[i];
                    }
                }
                else
                {
                    if (currentChapter == null && i == 0)
                    {
                        return chapters[i];
                    }
                    if (currentChapter != null &&
                        chapters[i].TimelineClip == currentChapter.TimelineClip &&
                        i < chapters.Count - 1)
                    {
                        return chapters[i + 1];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Mirrors GetNextChapter, looking for SortIndex minus one or the chapter before the
        /// current clip. A null current chapter still returns the first chapter, and the first
        /// chapter has no previous one, so it returns null.
        /// </summary>
        TimelineChapter GetPreviousChapter(TimelineChapter currentChapter = null)
        {
            TrackInfo trackInfo = GetTrackInfo();
            var chapters = GetChaptersSortedByTimeline();
            for (int i = 0; i < chapters.Count; i++)
            {
                if (trackInfo.SortByChapterSortingIndex)
                {
                    if ((currentChapter == null && chapters[i].ChapterInfo.SortIndex == 0) ||
                        (currentChapter != null && chapters[i].TimelineClip != currentChapter.TimelineClip && chapters[i].ChapterInfo.SortIndex == currentChapter.ChapterInfo.SortIndex - 1))
                    {
                        return chapters[i];
                    }
                }
                else
                {
                    if (currentChapter == null && i == 0)
                    {
                        return chapters[i];
                    }
                    if (currentChapter != null &&
                        chapters[i].TimelineClip == currentChapter.TimelineClip &&
                        i > 0)
                    {
                        return chapters[i - 1];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Clip ranges are half-open, from start up to but not including end. A time exactly at a
        /// clip's end therefore belongs to the next clip. A gap between clips returns null.
        /// </summary>
        TimelineChapter GetChapter(double time)
        {
            var chapters = GetChaptersSortedByTimeline();
            foreach (var chapter in chapters)
            {
                if (chapter.TimelineClip.start <= time && chapter.TimelineClip.end > time)
                {
                    return chapter;
                }
            }
            return null;
        }


        /// <summary>
        /// The player begins inactive, with its marked tracks muted until Activate unmutes them.
        /// </summary>
        void Start()
        {
            tempTime = 0;
            MuteMuteableTracks();

        }



        /// <summary>
        /// In manual mode, only Update advances the director. An empty id is replaced by a new GUID
        /// on each wake, unless a value was serialized. The default start is applied here so the
        /// first frame already shows the right chapter.
        /// </summary>
        private void Awake()
        {
            playableDirector.timeUpdateMode = DirectorUpdateMode.Manual;
            playableDirector.extrapolationMode = DirectorWrapMode.None;

            GetMuteableTracks();

            if (string.IsNullOrWhiteSpace(id))
            {
                id = System.Guid.NewGuid().ToString();
            }


            playableDirector.time = GetDefaultStartTime();
            this.CurrentChapter.Value = GetChapter(playableDirector.time);
        }

        /// <summary>
        /// Sets the speed of root playable 0 to speed times chapterSpeed. If that call throws, the
        /// graph is rebuilt and the speed is set once more; a throw on that second try goes to the
        /// caller.
        /// </summary>
        void UpdatePlayerSpeed()
        {
            UpdateAudioGroup();
            try
            {
                PlayableDirector.playableGraph.GetRootPlayable(0).SetSpeed(speed * chapterSpeed);
            }
            catch (System.Exception)
            {
                playableDirector.RebuildGraph();
                PlayableDirector.playableGraph.GetRootPlayable(0).SetSpeed(speed * chapterSpeed);
            }
        }

        void UpdateAudioGroup()
        {
            if (timelineAudioMixerGroup != null)
            {
                // Any combined speed other than 1 sets the parameter to -80 when
                // MuteAudioWhenSpeedNotNormal is on. Otherwise the parameter is set to 0.
                if (GetTrackInfo().MuteAudioWhenSpeedNotNormal && speed * chapterSpeed != 1)
                {
                    timelineAudioMixerGroup.audioMixer.SetFloat("TimelineVolume", -80);
                }
                else
                {
                    timelineAudioMixerGroup.audioMixer.SetFloat("TimelineVolume", 0);
                }
            }
        }

        private void Update()
        {
            if (playableDirector.state == PlayState.Playing)
            {
                pausePlay = false;
                // In manual mode the time moves only here: by the frame time at the root's speed.
                playableDirector.playableGraph.Evaluate(Time.deltaTime);
                tempTime = playableDirector.time;

                // After NoWrap or a jump has cleared the chapter, the chapter is found again from
                // the time reached this frame.
                if (CurrentChapter.Value == null)
                {
                    CurrentChapter.Value = GetChapter(tempTime);
                }
                if (CurrentChapter.Value != null)
                {
                    // The speed is pushed to the graph only when the chapter's factor differs from
                    // the one already applied.
                    if (chapterSpeed != CurrentChapter.Value.ChapterInfo.PlaySpeedFactor)
                    {
                        chapterSpeed = CurrentChapter.Value.ChapterInfo.PlaySpeedFactor;
                        UpdatePlayerSpeed();
                    }
                    tempTime = playableDirector.time;
                    // The end check uses the chapter's GetEndTime, while NoWrap below continues
                    // from the clip's end.
                    if (tempTime > CurrentChapter.Value.GetEndTime())
                    {
                        if (OnChapterEndReached != null)
                        {
                            OnChapterEndReached(CurrentChapter.Value);
                        }
                        switch (CurrentChapter.Value.ChapterInfo.WrapMode)
                        {
                            case ChapterInfo.WrapModes.NextChapter:
                                // At the last chapter the result is null, so playback pauses at
                                // the end of the frame.
                                CurrentChapter.Value = GetNextChapter(CurrentChapter.Value);
                                if (CurrentChapter.Value != null)
                                {
                                    tempTime = CurrentChapter.Value.GetStartTime();
                                }
                                else
                                {
                                    pausePlay = true;
                                }
                                break;

                            case ChapterInfo.WrapModes.NoWrap:
                                // Playback continues from the clip's end with no chapter. Because
                                // clip ranges are half-open, the next frame resolves the clip that
                                // starts there.
                                tempTime = CurrentChapter.Value.TimelineClip.end;
                                CurrentChapter.Value = null;
                                if (tempTime > playableDirector.duration)
                                {
                                    pausePlay = true;
                                }
                                break;

                            case ChapterInfo.WrapModes.HoldAtEnd:
                                pausePlay = true;
                                tempTime = CurrentChapter.Value.GetEndTime();
                                break;

                            // Infinite loops restart every time. Counted loops restart while the
                            // count stays below LoopCount. For example, with LoopCount 3 the
                            // counter goes 1 and 2 with a restart each time, and then 3, which
                            // resets it to 0 and applies LoopWrapMode, so the chapter plays three
                            // times.
                            case ChapterInfo.WrapModes.LoopChapter:
                                if (CurrentChapter.Value.ChapterInfo.LoopType == ChapterInfo.LoopTypes.Infinite)
                                {
                                    tempTime = CurrentChapter.Value.GetStartTime();
                                }
                                else
                                {
                                    CurrentChapter.Value.CurrentLoop++;
                                    if (CurrentChapter.Value.CurrentLoop < CurrentChapter.Value.ChapterInfo.LoopCount)
                                    {
                                        tempTime = CurrentChapter.Value.GetStartTime();
                                    }
                                    else
                                    {
                                        CurrentChapter.Value.CurrentLoop = 0;
                                        if (CurrentChapter.Value.ChapterInfo.LoopWrapMode == ChapterInfo.LoopWrapModes.HoldAtEnd)
                                        {
                                            pausePlay = true;
                                            tempTime = CurrentChapter.Value.GetEndTime();
                                        }
                                        else if (CurrentChapter.Value.ChapterInfo.LoopWrapMode == ChapterInfo.LoopWrapModes.NextChapter)
                                        {
                                            CurrentChapter.Value = GetNextChapter(CurrentChapter.Value);

                                            if (CurrentChapter.Value != null)
                                            {
                                                tempTime = CurrentChapter.Value.GetStartTime();
                                            }
                                            else
                                            {
                                                pausePlay = true;
                                            }

                                        }
                                        else if (CurrentChapter.Value.ChapterInfo.LoopWrapMode == ChapterInfo.LoopWrapModes.JumpWhenFinished)
                                        {
                                            switch (CurrentChapter.Value.ChapterInfo.JumpType)
                                            {
                                                case ChapterInfo.JumpTypes.JumpToChapterIndex:
                                                    var chaptersInTimelineOrder = GetChaptersSortedByTimeline();
                                                    // The index counts in timeline order, not UI order.
                                                    CurrentChapter.Value = chaptersInTimelineOrder[CurrentChapter.Value.ChapterInfo.JumpWhenFinishedToChapterIndex];
                                                    if (CurrentChapter.Value == null)
                                                    {
                                                        pausePlay = true;
                                                    }
                                                    else
                                                    {
                                                        tempTime = CurrentChapter.Value.GetStartTime();
                                                    }
                                                    break;

                                                case ChapterInfo.JumpTypes.JumpToDefaultStartTime:
                                                    tempTime = GetDefaultStartTime();
                                                    // The chapter is cleared so the next frame resolves
                                                    // it from the new time.
                                                    CurrentChapter.Value = null;
                                                    break;

                                                case ChapterInfo.JumpTypes.JumpToTime:
                                                    tempTime = CurrentChapter.Value.ChapterInfo.JumpWhenFinishedToTime;
                                                    CurrentChapter.Value = null;
                                                    break;

                                                case ChapterInfo.JumpTypes.JumpToSignalMarker:
                                                    // The current time is passed as the last argument
                                                    // here.
                                                    tempTime = TimelineChapter.GetSignalMarkerTime(TimelineAsset, CurrentChapter.Value.ChapterInfo.JumpWhenFinishedToSignalMarkerName, tempTime);
                                                    CurrentChapter.Value = null;
                                                    break;

                                                case ChapterInfo.JumpTypes.JumpToChapterName:
                                                    var chaptersToSearch = GetChaptersSortedByTimeline();
                                                    // The lambda reads the finishing chapter's target
                                                    // name before the assignment replaces
                                                    // CurrentChapter.
                                                    CurrentChapter.Value = chaptersToSearch.Where(c => c.ChapterInfo.NameKey == CurrentChapter.Value.ChapterInfo.JumpWhenFinishedToChapterName).FirstOrDefault();
                                                    if (CurrentChapter.Value == null)
                                                    {
                                                        pausePlay = true;
                                                    }
                                                    else
                                                    {
                                                        tempTime = CurrentChapter.Value.GetStartTime();
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                }
                                break;

                            case ChapterInfo.WrapModes.JumpWhenFinished:

                                switch (CurrentChapter.Value.ChapterInfo.JumpType)
                                {
                                    case ChapterInfo.JumpTypes.JumpToChapterIndex:
                                        var chaptersInTimelineOrder = GetChaptersSortedByTimeline();
                                        CurrentChapter.Value = chaptersInTimelineOrder[CurrentChapter.Value.ChapterInfo.JumpWhenFinishedToChapterIndex];
                                        if (CurrentChapter.Value == null)
                                        {
                                            pausePlay = true;
                                        }
                                        else
                                        {
                                            tempTime = CurrentChapter.Value.GetStartTime();
                                        }
                                        break;

                                    case ChapterInfo.JumpTypes.JumpToDefaultStartTime:
                                        tempTime = GetDefaultStartTime();
                                        CurrentChapter.Value = null;
                                        break;

                                    case ChapterInfo.JumpTypes.JumpToTime:
                                        tempTime = CurrentChapter.Value.ChapterInfo.JumpWhenFinishedToTime;
                                        CurrentChapter.Value = null;
                                        break;

                                    case ChapterInfo.JumpTypes.JumpToSignalMarker:
                                        tempTime = TimelineChapter.GetSignalMarkerTime(TimelineAsset, CurrentChapter.Value.ChapterInfo.JumpWhenFinishedToSignalMarkerName, tempTime);
                                        CurrentChapter.Value = null;
                                        break;

                                    case ChapterInfo.JumpTypes.JumpToChapterName:
                                        var chaptersToSearch = GetChaptersSortedByTimeline();
                                        CurrentChapter.Value = chaptersToSearch.Where(c => c.ChapterInfo.NameKey == CurrentChapter.Value.ChapterInfo.JumpWhenFinishedToChapterName).FirstOrDefault();
                                        if (CurrentChapter.Value == null)
                                        {
                                            pausePlay = true;
                                        }
                                        else
                                        {
                                            tempTime = CurrentChapter.Value.GetStartTime();
                                        }
                                        break;
                                }
                                break;
                        }
                    }
                }

                // Seeks only when a wrap changed the target. Evaluate then shows the new frame
                // right away.
                if (tempTime != playableDirector.time)
                {
                    playableDirector.time = tempTime;
                    PlayableDirector.Evaluate();
                }
                // Inside an invisible chapter, the UI time is left as it was.
                if (CurrentChapter.Value == null || !CurrentChapter.Value.ChapterInfo.Invisible)
                {
                    currentTimeForUI = CalculateUITime(tempTime);
                }


                // Pauses once the time is past the director's duration, or when a wrap asked for
                // it during this frame.
                if (playableDirector.time > playableDirector.duration || pausePlay)
                {
                    Pause();
                }
            }
        }

        /// <summary>
        /// Maps timeline time to UI time. With no current chapter, the chapter is looked up by
        /// time, and a time outside every clip keeps the last UI time. An invisible chapter maps to
        /// its own UI start. Otherwise the offset into the clip is added to the chapter's UI start;
        /// for example, clip start 20, UI start 8 and time 21.5 give 9.5.
        /// </summary>
        double CalculateUITime(double timelineTime)
        {
            if (CurrentChapter.Value == null)
            {
                var chapter = GetChapter(timelineTime);
                if (chapter != null)
                {
                    double relativeTime = timelineTime - chapter.TimelineClip.start;
                    return chapter.ChapterUIInfo.StartTime + relativeTime;
                }
                else
                {
                    return currentTimeForUI;
                }

            }
            else
            {
                if (CurrentChapter.Value.ChapterInfo.Invisible)
                {
                    return CurrentChapter.Value.ChapterUIInfo.StartTime;
                }

                else
                {
                    // chaptersSortedByUI is null until GetChapters has run, and in that case the
                    // plain mapping below is used.
                    if (GetTrackInfo().MergeChaptersWithSameName && chaptersSortedByUI != null)
                    {
                        foreach (var item in chaptersSortedByUI)
                        {
                            if (CurrentChapter.Value.ChapterUIInfo.NameKey == item.ChapterUIInfo.NameKey)
                            {
                                if (item is TimelineChapterContainer)
                                {
                                    var container = item as TimelineChapterContainer;
                                    // Adds up the durations of the members before the current one,
                                    // then adds the offset into the current one. For example, a
                                    // container starting at 10 with members of 3 s and 5 s, and 2
                                    // s into the second member, gives 10 + 3 + 2 = 15.
                                    double uiPlayheadPosition = 0;
                                    for (int i =0; i < container.Chapters.Count; i++)
                                    {
                                        if(container.Chapters[i] == CurrentChapter.Value)
                                        {
                                            uiPlayheadPosition += (timelineTime - CurrentChapter.Value.TimelineClip.start);
                                            break;
                                        }
                                        else
                                        {
                                            uiPlayheadPosition += container.Chapters[i].ChapterUIInfo.Duration;
                                        }
                                    }
                                    return item.ChapterUIInfo.StartTime + uiPlayheadPosition;
                                }
                                else
                                {

                                    return item.ChapterUIInfo.StartTime + (timelineTime - item.TimelineClip.start);
                                }
                            }
                        }
                    }
                    double relativeTime = timelineTime - CurrentChapter.Value.TimelineClip.start;
                    return CurrentChapter.Value.ChapterUIInfo.StartTime + relativeTime;
                }
            }
        }

        /// <summary>
        /// The inverse of CalculateUITime, using the list in UI order. A time at or beyond the end
        /// of the last entry clamps to the end of its clip, or of its group's last member clip. A
        /// time in no range returns 0.
        /// </summary>
        double CalculateTimelineTime(double uiTime)
        {
            double timelineTime = 0;
            var chapters = GetChapters();
            for (int i = 0; i < chapters.Count; i++)
            {
                if (chapters[i].ChapterUIInfo.StartTime <= uiTime && chapters[i].ChapterUIInfo.EndTime > uiTime)
                {
                    if (chapters[i] is TimelineChapterContainer)
                    {
                        var container = chapters[i] as TimelineChapterContainer;
                        // Finds the member whose relative range holds uiTime and maps into that
                        // member's clip. For example, a range 13–18 for a clip starting at 40 maps
                        // UI time 15 to 42.
                        for (int j =0; j < container.RelativeUIInfos.Count; j++)
                        {
                            if (container.RelativeUIInfos[j].StartTime <= uiTime && container.RelativeUIInfos[j].EndTime > uiTime)
                            {
                                var relative = uiTime - container.RelativeUIInfos[j].StartTime;
                                timelineTime = container.Chapters[j].TimelineClip.start + relative;
                            }
                        }

                    }
                    else
                    {
                        var relative = uiTime - chapters[i].ChapterUIInfo.StartTime;
                        timelineTime = chapters[i].TimelineClip.start + relative;
                    }
                }
                if (i + 1 == chapters.Count && chapters[i].ChapterUIInfo.EndTime <= uiTime)
                {
                    // A group ends with its last member's clip.
                    timelineTime = chapters[i] is TimelineChapterContainer group ? group.Chapters[group.Chapters.Count - 1].TimelineClip.end : chapters[i].TimelineClip.end;
                }
            }
            return timelineTime;
        }

        /// <summary>
        /// Takes a fraction of the UI duration. For example, 0.5 with a Duration of 8 jumps to UI
        /// time 4.
        /// </summary>
        public void JumpToPercentage(double percentage)
        {
            JumpToTime(percentage * Duration);
        }


        /// <summary>
        /// When the target lies in a different chapter from the current one, both chapters are
        /// reset, the target becomes current, and progress is saved. With no current chapter, the
        /// chapter is left for Update to resolve. Either way, the director seeks to the target and
        /// plays.
        /// </summary>
        public void JumpToTimelineTime(double timelineTime)
        {
            var selectedChapter = GetChapter(timelineTime);
            if(selectedChapter != null)
            {
                if (CurrentChapter.Value != null && selectedChapter.TimelineClip != CurrentChapter.Value.TimelineClip)
                {
                    if (CurrentChapter.Value != null)
                    {
                        CurrentChapter.Value.Reset();
                    }
                    CurrentChapter.Value = selectedChapter;
                    CurrentChapter.Value.Reset();

                    if (trackInfo.SaveAndRestore && OnSave != null)
                    {
                        OnSave(Id, CalculateUITime(timelineTime));
                    }
                }
            }
                
           
            PlayableDirector.time = timelineTime;
            PlayableDirector.Evaluate();

            PlayableDirector.Play();
            playState = State.Playing;
            currentTimeForUI = CalculateUITime(timelineTime);
        }

        public void JumpToTime(double uiTime)
        {
            // Negative UI times are ignored. A UI time between chapters maps to timeline time 0.
            if(uiTime >= 0)
            {
                double timelineTime = CalculateTimelineTime(uiTime);
                // Set before the jump so that JumpToTimelineTime has a fallback value. That method
                // then recomputes the UI time from the timeline time.
                currentTimeForUI = uiTime;
                JumpToTimelineTime(timelineTime);

                if (OnJumpToTime != null)
                {
                    OnJumpToTime(uiTime);
                }
            }
       
        }


        /// <summary>
        /// Swaps the argument for the timeline-order instance with the same clip, so a UI-list copy
        /// maps to the object Update works with. The chapter is reset, the director seeks to its
        /// start, and playback starts.
        /// </summary>
        public void JumpToChapter(TimelineChapter chapter)
        {
            if (chapter != null)
            {
                foreach (var item in GetChaptersSortedByTimeline())
                {
                    if (chapter.TimelineClip == item.TimelineClip)
                    {
                        chapter = item;
                        break;
                    }
                }

                CurrentChapter.Value = chapter;
                CurrentChapter.Value.Reset();
                var startTime = CurrentChapter.Value.GetStartTime();

                // The reported UI time is moved 0.0001 past the chapter's mapped start.
                currentTimeForUI = CalculateUITime(startTime) + 0.0001;
                Debug.Log("chapter found " + CurrentChapter.Value.ChapterUIInfo.NameKey + " " + startTime);
                if (trackInfo.SaveAndRestore && OnSave != null)
                {
                    OnSave(Id, currentTimeForUI);
                }


                PlayableDirector.time = startTime;
                PlayableDirector.Evaluate();

                PlayableDirector.Play();
                playState = State.Playing;

                if (OnJumpToTime != null)
                {
                    OnJumpToTime(currentTimeForUI);
                }
            }
        }

        /// <summary>
        /// The index counts in timeline order. An index at or beyond Count is ignored.
        /// </summary>
        public void JumpToChapter(int index)
        {
            var chapters = GetChaptersSortedByTimeline();
            if (index < chapters.Count)
            {
                JumpToChapter(chapters[index]);
            }
        }


        /// <summary>
        /// Jumps to the first chapter in timeline order whose NameKey matches. A name that matches
        /// nothing is ignored.
        /// </summary>
        public void JumpToChapter(string nameKey)
        {
            var chapters = GetChaptersSortedByTimeline();
            var searchedChapter = chapters.Where(c => c.ChapterInfo.NameKey == nameKey).FirstOrDefault();
            if (searchedChapter != null)
            {
                JumpToChapter(searchedChapter);
            }
        }


        /// <summary>
        /// With no current chapter, GetNextChapter returns the first chapter. At the last chapter,
        /// nothing happens.
        /// </summary>
        public void JumpToNextChapter()
        {
            var chapter = GetNextChapter(CurrentChapter.Value);
            if (chapter != null)
            {
                JumpToChapter(chapter);
            }
        }

        public void JumpToPreviousChapter()
        {
            var chapter = GetPreviousChapter(CurrentChapter.Value);
            if (chapter != null)
            {
                JumpToChapter(chapter);
            }
        }

        /// <summary>
        /// Makes Deactivate run only once for each activation.
        /// </summary>
        bool isActive;
        /// <summary>
        /// Unmutes the marked tracks, seeks to the default start if TrackInfo asks for it, and
        /// shows that frame. It does not start playback.
        /// </summary>
        public void Activate()
        {
            UnMuteMuteableTracks();
            if (trackInfo.DefaultStartOnActivate)
            {
                playableDirector.time = GetDefaultStartTime();
                this.CurrentChapter.Value = GetChapter(playableDirector.time);
            }
            playableDirector.Evaluate();

            isActive = true;
        }

        /// <summary>
        /// Mutes the marked tracks and resets the chapters. It then pauses or rewinds according to
        /// HoldOnDeactivate, and saves the UI time of where the director ended up, which is 0 after
        /// a rewind.
        /// </summary>
        public void Deactivate()
        {
            if (isActive)
            {
                isActive = false;
                MuteMuteableTracks();
                playableDirector.Evaluate();
                ResetChapters();
                if (trackInfo.HoldOnDeactivate)
                {
                    Pause();
                }
                else
                {
                    Rewind();
                }
                if (trackInfo.SaveAndRestore && OnSave != null)
                {
                    OnSave(Id, CalculateUITime(playableDirector.time));

                }
            }
        }



        /// <summary>
        /// Replaces the id with a new GUID.
        /// </summary>
        void Random()
        {
            id = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Uses the GameObject's name as the id.
        /// </summary>
        void GO()
        {
            id = this.gameObject.name;
        }

        void OnDestroy()
        {
        }
    }
}
