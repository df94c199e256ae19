// Stand-in for the engine's Timeline (UnityEngine.Timeline): timelines, tracks, clips and signal
// markers as the host builds them, written from the project's call sites.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Flags]
    public enum ClipCaps
    {
        None = 0,
        Looping = 1,
        Extrapolation = 2,
        ClipIn = 4,
        SpeedMultiplier = 8,
        Blending = 16,
        All = Looping | Extrapolation | ClipIn | SpeedMultiplier | Blending,
    }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    public interface IPropertyCollector { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public TrackClipTypeAttribute(Type clipClass) { inspectedType = clipClass; }
        public readonly Type inspectedType;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public TrackBindingTypeAttribute(Type type) { this.type = type; }
        public readonly Type type;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        public TrackColorAttribute(float r, float g, float b) { color = new Color(r, g, b); }
        public readonly Color color;
    }

    public interface IMarker
    {
        double time { get; set; }
        TrackAsset parent { get; }
    }

    public abstract class Marker : ScriptableObject, IMarker
    {
        public double time { get; set; }
        public TrackAsset parent { get; internal set; }
    }

    public class SignalAsset : ScriptableObject { }

    public class SignalEmitter : Marker
    {
        public SignalAsset asset { get; set; }
    }

    public class TimelineClip
    {
        internal TrackAsset parentTrack;

        public Object asset { get; set; }
        public double start { get; set; }
        public double duration { get; set; }
        public double end => start + duration;
        public double easeInDuration { get; set; }
        public double easeOutDuration { get; set; }

        private TimelineClip Neighbour(int offset)
        {
            var clips = parentTrack.GetClips().ToList();
            int index = clips.IndexOf(this) + offset;
            return index >= 0 && index < clips.Count ? clips[index] : null;
        }

        /// <summary>The overlap with the clip before on the same track.</summary>
        public double blendInDuration
        {
            get
            {
                var before = Neighbour(-1);
                return before != null && before.end > start ? Math.Min(before.end, end) - start : 0d;
            }
        }

        /// <summary>The overlap with the clip after on the same track.</summary>
        public double blendOutDuration
        {
            get
            {
                var after = Neighbour(1);
                return after != null && after.start < end ? end - Math.Max(after.start, start) : 0d;
            }
        }

        public bool hasBlendIn => blendInDuration > 0d;
        public bool hasBlendOut => blendOutDuration > 0d;
        public double mixInDuration => hasBlendIn ? blendInDuration : easeInDuration;
        public double mixOutDuration => hasBlendOut ? blendOutDuration : easeOutDuration;
        public double mixInTime => start + mixInDuration;

        public TrackAsset GetParentTrack() => parentTrack;

        /// <summary>0 outside the clip, 1 inside, ramping linearly over the mix-in and mix-out.</summary>
        internal float WeightAt(double time)
        {
            if (time < start || time > end)
                return 0f;
            // The ramps are linear here, while Unity shapes them with the clip's mixInCurve and
            // mixOutCurve.
            double weight = 1d;
            if (mixInDuration > 0d && time < start + mixInDuration)
                weight = Math.Min(weight, (time - start) / mixInDuration);
            if (mixOutDuration > 0d && time > end - mixOutDuration)
                weight = Math.Min(weight, (end - time) / mixOutDuration);
            return (float)weight;
        }
    }

    public abstract class TrackAsset : PlayableAsset
    {
        private readonly List<TimelineClip> clips = new List<TimelineClip>();
        private readonly List<IMarker> markers = new List<IMarker>();

        public bool muted { get; set; }
        public TimelineAsset timelineAsset { get; internal set; }

        public IEnumerable<TimelineClip> GetClips() => clips.OrderBy(c => c.start).ToList();
        public IEnumerable<IMarker> GetMarkers() => markers.ToList();

        public override double duration => clips.Count > 0 ? clips.Max(c => c.end) : 0d;

        /// <summary>A new clip whose asset is a new T, from 0 for 5 seconds.</summary>
        public TimelineClip CreateClip<T>() where T : ScriptableObject, IPlayableAsset, new()
        {
            var clip = new TimelineClip { asset = ScriptableObject.CreateInstance<T>(), parentTrack = this, duration = 5d };
            clips.Add(clip);
            return clip;
        }

        public T CreateMarker<T>(double time) where T : Marker, new()
        {
            var marker = ScriptableObject.CreateInstance<T>();
            marker.time = time;
            marker.parent = this;
            markers.Add(marker);
            return marker;
        }

        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) => Playable.Create(graph, inputCount);

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => Playable.Null;

        public virtual void GatherProperties(PlayableDirector director, IPropertyCollector driver) { }
    }

    public class SignalTrack : TrackAsset { }

    public class TimelineAsset : PlayableAsset
    {
        public class EditorSettings
        {
            public double frameRate { get; set; } = 60d;
        }

        private readonly List<TrackAsset> tracks = new List<TrackAsset>();

        public EditorSettings editorSettings { get; } = new EditorSettings();

        public IEnumerable<TrackAsset> GetOutputTracks() => tracks.ToList();

        public override IEnumerable<PlayableBinding> outputs =>
            tracks.Select(t => new PlayableBinding { sourceObject = t }).ToList();

        /// <summary>The end of the last clip.</summary>
        public override double duration => tracks.Count > 0 ? tracks.Max(t => t.duration) : 0d;

        public T CreateTrack<T>(string name = null) where T : TrackAsset, new()
        {
            var track = ScriptableObject.CreateInstance<T>();
            track.name = name ?? typeof(T).Name;
            track.timelineAsset = this;
            tracks.Add(track);
            return track;
        }

        /// <summary>
        /// This returns a null playable, while Unity's builds the timeline's own playable. This
        /// stub's director wires tracks and clips itself in PlayableGraph.Build.
        /// </summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => Playable.Null;
    }
}
