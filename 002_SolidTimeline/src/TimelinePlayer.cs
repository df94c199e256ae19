/*
 * Plays a PlayableDirector by hand each frame. Elapsed time is scaled by a speed, and at the
 * timeline's end playback loops, pauses, or runs a white fade that jumps back to a loop start
 * point. Awake switches the director to manual updates and snapshots the writable properties of
 * each bound scene object, so Stop can write them back when ReflectionBasedResetOnStop is set.
 * Chapter lists come from signal emitters on the first signal track, each lasting until the next
 * marker or the timeline end. The playState field records whether playback was requested, so a
 * loop fade resumes playing only if playState is still Playing.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
    public class TimelinePlayer : SerializedMonoBehaviour, IPlayer
    {
        /// <summary>
        /// Holds the values captured in Awake for one bound scene object; ResetValues writes each
        /// of them back to Target.
        /// </summary>
        [Serializable]
        public class ValueObjectInfo
        {
            public List<ValueInfo> ValueInfos { get; set; }
            public UnityEngine.Object Target { get; set; }
            public string TrackType { get; set; }
            public ValueObjectInfo()
            {
                ValueInfos = new List<ValueInfo>();
            }

            public void ResetValues()
            {
                foreach (var info in ValueInfos)
                {
                    info.DoReset(Target);
                }
            }
        }


        [Serializable]
        public class ValueInfo
        {
            /// <summary>
            /// Either Property or Setter, or both, may be set; DoReset applies every one that is
            /// non-null, using the same ValueObject.
            /// </summary>
            public PropertyInfo Property { get; set; }
            public object ValueObject { get; set; }
            public Action<object, object> Setter { get; set; }
            public string PropertyName
            {
                get
                {
                    return Property?.Name;
                }
            }
            public string Value
            {
                get
                {
                    return ValueObject?.ToString();
                }
            }
            public void DoReset(object target)
            {
                if (Property != null)
                {
                    Property.SetValue(target, ValueObject);
                }

                if (Setter != null)
                {
                    Setter(target, ValueObject);
                }
            }
        }

        public double Duration { get { return playableDirector.duration; } }
        public double CurrentTime { get { return playableDirector.time; } }

        /// <summary>
        /// Multiplies Time.deltaTime in Update, so a speed of 2 with a 0.016 s frame advances the
        /// director by 0.032 s.
        /// </summary>
        [SerializeField]
        [Range(0, 100)]
        private float speed = 1;

        public float Speed { get { return speed; } set { speed = value; } }

        [SerializeField]
        private PlayableDirector playableDirector;

        public bool Loop = true;

        public TimelineResetFilter TimelineResetFilter;

        public bool WhiteFade;

        [SerializeField]
        private IWhiteFader whiteFadeHidebable;

        [SerializeField]
        private WhiteFadeSettings whiteFadeSettings = null;

        [SerializeField]
        private SignalAsset chapterSignal;

        [SerializeField]
        private SignalAsset subchapterSignal;

        [SerializeField]
        private SignalAsset loopSignal;

        bool isLoopFading = false;

        public TimelineAsset TimelineAsset { get { return (TimelineAsset)playableDirector.playableAsset; } }

        /// <summary>
        /// -1 means the loop start has not been computed yet; GetLoopStartTime caches the first
        /// result it finds.
        /// </summary>
        double loopStartTime = -1;

        public string Id => throw new NotSupportedException();

        public event LoopAction OnLoop;

        public event SaveAction OnSave;

        public bool ReflectionBasedResetOnStop;

        public List<ValueObjectInfo> Values;

        /// <summary>
        /// The requested play state, separate from the director's own state, which LoopFade changes
        /// by pausing.
        /// </summary>
        PlayState playState = PlayState.Paused;

        /// <summary>
        /// Only the first signal track is searched, and only emitters whose asset matches are kept.
        /// Each chapter lasts until the next one starts, and the last lasts until Duration; markers
        /// at 0, 10 and 25 on a 40 s timeline give durations of 10, 15 and 15.
        /// </summary>
        protected List<TimelineChapter> GetMarkers(SignalAsset signalAsset)
        {
            var signalTracks = TimelineAsset.GetOutputTracks().OfType<SignalTrack>();
            if (signalTracks != null && signalTracks.Any())
            {
                var chapterMarkers = signalTracks.First().GetMarkers().Where(m => (m as SignalEmitter).asset == signalAsset).Select(m => new TimelineChapter
                {
                    StartTime = m.time,
                    Name = (m as SignalEmitter).name
                }).OrderBy(x => x.StartTime).ToList();

                for (int i = 0; i < chapterMarkers.Count; i++)
                {
                    chapterMarkers[i].ChapterUIInfo = new ChapterUIInfo();
                    chapterMarkers[i].ChapterUIInfo.StartTime = chapterMarkers[i].StartTime;
                    chapterMarkers[i].ChapterUIInfo.NameKey = chapterMarkers[i].Name;
                    if (i == chapterMarkers.Count - 1)
                    {
                        chapterMarkers[i].ChapterUIInfo.Duration = this.Duration - chapterMarkers[i].StartTime;
                    }
                    else
                    {
                        chapterMarkers[i].ChapterUIInfo.Duration = chapterMarkers[i + 1].StartTime - chapterMarkers[i].StartTime;
                    }
                }

                return chapterMarkers;
            }

            return new List<TimelineChapter>();
        }

        public List<TimelineChapter> GetChapters()
        {
            return GetMarkers(chapterSignal);
        }

        public TrackInfo GetTrackInfo()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Uses the earliest loop marker's time, or 0 if there is no loop signal or no marker.
        /// Because the value is cached, later changes to loopSignal are ignored.
        /// </summary>
        public double GetLoopStartTime()
        {
            if (loopStartTime == -1)
            {
                if (loopSignal != null)
                {
                    var loopChapters = GetMarkers(loopSignal);

                    if (loopChapters.Count > 0)
                    {
                        loopStartTime = loopChapters[0].StartTime;
                    }
                    else
                    {
                        loopStartTime = 0;
                    }
                }
                else
                {
                    loopStartTime = 0;
                }
            }

            return loopStartTime;
        }

        public void Play()
        {
            playableDirector.Play();
            playState = PlayState.Playing;
        }

        /// <summary>
        /// Shows the fader and starts playback at once, then waits FadeOutTime plus FadeStayTime
        /// before fading back in over FadeInTime.
        /// </summary>
        private IEnumerator StartWhiteFadedPlay()
        {
            whiteFadeHidebable.Show(whiteFadeSettings.FadeOutTime);
            playableDirector.Play();

            yield return new WaitForSeconds(whiteFadeSettings.FadeOutTime);
            yield return new WaitForSeconds(whiteFadeSettings.FadeStayTime);
            whiteFadeHidebable.Hide(whiteFadeSettings.FadeInTime);
        }

        /// <summary>
        /// Covers the view, and once it is fully covered pauses, moves to the loop start and raises
        /// OnLoop. After FadeStayTime it uncovers the view and clears isLoopFading, so Update can
        /// start the next fade.
        /// </summary>
        private IEnumerator LoopFade()
        {
            whiteFadeHidebable.Show(whiteFadeSettings.FadeOutTime);

            yield return new WaitForSeconds(whiteFadeSettings.FadeOutTime);
            // Update advances time only while the director is playing, so pausing here freezes the
            // timeline during the hold.
            playableDirector.Pause();

            playableDirector.time = GetLoopStartTime();
            if (OnLoop != null)
            {
                OnLoop();
            }
            yield return new WaitForSeconds(whiteFadeSettings.FadeStayTime);
            whiteFadeHidebable.Hide(whiteFadeSettings.FadeInTime);

            isLoopFading = false;
            // A Pause call during the fade leaves playState Paused, so the director is not
            // restarted.
            if(playState == PlayState.Playing)
            {
                playableDirector.Play();
            }
        }

        public void Pause()
        {
            playableDirector.Pause();
            playState = PlayState.Paused;
        }

        public void Rewind()
        {
            // Evaluating at time 0 applies the first frame to the bound objects before the
            // director ends up stopped.
            playableDirector.time = 0;
            playableDirector.Evaluate();
            playableDirector.Play();
            playableDirector.Stop();
            playState = PlayState.Paused;
        }

        public void Stop()
        {
            playableDirector.Stop();
            if (ReflectionBasedResetOnStop)
            {
                // Values is built in Awake, so this relies on Awake having run; the reset happens
                // after the director has stopped.
                foreach (var value in Values)
                {
                    value.ResetValues();
                }
            }       

            playState = PlayState.Paused;
        }

        void Awake()
        {
            // In manual mode the director moves only when Update sets its time and calls Evaluate.
            playableDirector.timeUpdateMode = DirectorUpdateMode.Manual;
            Values = new List<ValueObjectInfo>();

            foreach (var binding in playableDirector.playableAsset.outputs)
            {
                UnityEngine.Object sceneObj, track;
                // Outputs without a source track are skipped, as are tracks with no bound scene
                // object.
                if (binding.sourceObject == null)
                {
                    continue;
                }

                track = binding.sourceObject;
                sceneObj = playableDirector.GetGenericBinding(binding.sourceObject);

                if (sceneObj == null || track == null)
                {
                    continue;
                }

                // An exact Animator binding is swapped for its Transform, so the snapshot holds
                // the Transform's properties; subclasses of Animator are not swapped.
                if (sceneObj.GetType() == typeof(Animator))
                {
                    sceneObj = (sceneObj as Animator).GetComponent<Transform>();
                }

                var valueObjectInfo = new ValueObjectInfo();
                valueObjectInfo.Target = sceneObj;
                valueObjectInfo.TrackType = track.GetType().Name;

                IEnumerable<PropertyInfo> properties = sceneObj.GetType().GetProperties();

                if (TimelineResetFilter != null)
                {
                    // The first filter whose object type name or track type name matches is used,
                    // and it narrows the properties to its listed names. With no match, every
                    // public property is considered.
                    var filter = TimelineResetFilter.ResetFilters.FirstOrDefault((f) => f.ObjectTypeName == sceneObj.GetType().Name || f.TrackTypeName == track.GetType().Name);
                    if (filter != null)
                    {
                        properties = properties.Where(p => filter.Properties.Contains(p.Name));
                    }
                }

                // An object left with no properties gets no entry at all, so the constraint and
                // renderer steps below are skipped for it too.
                if (properties.Count() > 0)
                {
                    foreach (var p in properties)
                    {
                        // The instancing getters would give the object its own copies of the
                        // shared material or mesh; the shared properties are captured instead.
                        if (p.CanWrite && p.CanRead && p.Name != "material" && p.Name != "materials" && p.Name != "mesh")
                        {
                            var valueInfo = new ValueInfo();
                            valueInfo.Property = p;
                            valueInfo.ValueObject = p.GetValue(sceneObj);
                            valueObjectInfo.ValueInfos.Add(valueInfo);
                        }
                    }

                    // Constraint sources are captured as a list, and the setter restores them
                    // through SetSources.
                    if (sceneObj is IConstraint)
                    {
                        var constraint = sceneObj as IConstraint;
                        var valueInfo = new ValueInfo();
                        var sources = new List<ConstraintSource>();
                        constraint.GetSources(sources);
                        valueInfo.ValueObject = sources;
                        valueInfo.Setter = (targetObj, sourcesObj) =>
                        {
                            (targetObj as IConstraint).SetSources((List<ConstraintSource>)sourcesObj);
                        };
                        valueObjectInfo.ValueInfos.Add(valueInfo);
                    }

                    // For renderer tween tracks no value is stored; on reset the setter clears the
                    // property block, removing whatever the tweens applied.
                    if (track is RendererFloatTweenTrack || track is RendererColorTweenTrack)
                    {
                        var renderer = sceneObj as Renderer;
                        var valueInfo = new ValueInfo();
                        valueInfo.Setter = (targetObj, sourceObj) =>
                        {
                            renderer.SetPropertyBlock(null);
                        };
                        valueObjectInfo.ValueInfos.Add(valueInfo);
                    }

                    Values.Add(valueObjectInfo);
                }
            }
        }

        /// <summary>
        /// Nothing advances unless the director itself is playing.
        /// </summary>
        private void Update()
        {
            if(playableDirector.state == PlayState.Playing)
            {
                playableDirector.time = playableDirector.time + Time.deltaTime * Speed;

                if (WhiteFade && Loop)
                {
                    // The fade starts FadeOutTime before the end, so the jump in LoopFade lands
                    // near the end: with a 30 s timeline, a 1 s fade and speed 1, the fade starts
                    // after 29 s and the jump happens at about 30 s.
                    if (playableDirector.time > playableDirector.duration - whiteFadeSettings.FadeOutTime && !isLoopFading)
                    {
                        StartCoroutine(LoopFade());
                        isLoopFading = true;
                    }
                }
                else if (playableDirector.time > playableDirector.duration)
                {
                    if (Loop)
                    {
                        // Wraps to the loop start rather than carrying the overshoot past the end.
                        playableDirector.time = GetLoopStartTime();
                    }
                    else
                    {
                        playableDirector.Pause();
                        playState = PlayState.Paused;
                    }
                }
                // Needed in manual mode to apply the new time to the bound objects.
                playableDirector.Evaluate();
            }
            
        }

        /// <summary>
        /// Takes a fraction of the duration, so 0.5 on a 40 s timeline jumps to 20 s.
        /// </summary>
        public void JumpToPercentage(double percentage)
        {
            JumpToTime(percentage * Duration);
        }

        public void JumpToTime(double time)
        {
            // Negative times are ignored; any other time also starts playback.
            if (time >= 0)
            {
                playableDirector.time = time;
                playableDirector.Evaluate();
                playableDirector.Play();
                playState = PlayState.Playing;
            }
        }

        public void Activate()
        {
            
        }

        public void Deactivate()
        {
            
        }
    }
}
