// Stand-in for the engine's Playables (UnityEngine.Playables): playables, behaviours, the graph
// and the director that builds it from a timeline and evaluates it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused,
        Playing,
    }

    public enum DirectorUpdateMode
    {
        GameTime,
        Manual,
    }

    /// <summary>
    /// Only None exists here, while Unity's enum also has Hold and Loop.
    /// </summary>
    public enum DirectorWrapMode
    {
        None,
    }

    /// <summary>
    /// FrameData carries nothing here, unlike Unity's, which reports deltaTime, weight, effective
    /// speed and more.
    /// </summary>
    public struct FrameData
    {
    }

    public interface IPlayableBehaviour { }

    [Serializable]
    public class PlayableBehaviour : IPlayableBehaviour, ICloneable
    {
        public virtual void OnPlayableCreate(Playable playable) { }
        public virtual void OnPlayableDestroy(Playable playable) { }
        /// <summary>
        /// This stub never calls OnGraphStart or OnGraphStop, while Unity calls them when the graph
        /// starts and stops playing.
        /// </summary>
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void OnGraphStop(Playable playable) { }
        public virtual void PrepareData(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
        public virtual object Clone() => MemberwiseClone();
    }

    internal class PlayableNode
    {
        internal PlayableGraph graph;
        internal object behaviour;
        internal readonly List<PlayableNode> inputs = new List<PlayableNode>();
        internal readonly List<float> weights = new List<float>();
        internal double time, speed = 1d;
        internal bool isRoot;

        internal double Time
        {
            get => isRoot ? graph.director.time : time;
            set { if (isRoot) graph.director.time = value; else time = value; }
        }

        internal void SetInputCount(int count)
        {
            while (inputs.Count < count) { inputs.Add(null); weights.Add(0f); }
        }
    }

    public interface IPlayable
    {
        /// <summary>
        /// Here GetHandle returns a Playable, while Unity's returns a PlayableHandle.
        /// </summary>
        Playable GetHandle();
    }

    public struct Playable : IPlayable
    {
        internal PlayableNode node;
        internal Playable(PlayableNode node) { this.node = node; }

        public static Playable Null => default;

        public static Playable Create(PlayableGraph graph, int inputCount = 0) => new Playable(graph.CreateNode(null, inputCount));

        public Playable GetHandle() => this;
    }

    public struct ScriptPlayable<T> : IPlayable where T : class, IPlayableBehaviour, new()
    {
        internal PlayableNode node;

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) => Create(graph, null, inputCount);

        /// <summary>A new behaviour, a copy of the template's fields where one is given.</summary>
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            var behaviour = template != null ? (T)((ICloneable)template).Clone() : new T();
            var playable = new ScriptPlayable<T> { node = graph.CreateNode(behaviour, inputCount) };
            (behaviour as PlayableBehaviour)?.OnPlayableCreate(playable);
            return playable;
        }

        public T GetBehaviour() => node?.behaviour as T;

        public Playable GetHandle() => new Playable(node);

        public static implicit operator Playable(ScriptPlayable<T> playable) => new Playable(playable.node);

        public static explicit operator ScriptPlayable<T>(Playable playable)
        {
            if (playable.node != null && !(playable.node.behaviour is T))
                throw new InvalidCastException($"Can't cast a playable to ScriptPlayable<{typeof(T).Name}>");
            return new ScriptPlayable<T> { node = playable.node };
        }
    }

    public static class PlayableExtensions
    {
        private static PlayableNode Node<U>(U playable) where U : struct, IPlayable =>
            playable.GetHandle().node ?? throw new InvalidOperationException("The playable is null");

        public static PlayableGraph GetGraph<U>(this U playable) where U : struct, IPlayable => Node(playable).graph;
        public static int GetInputCount<U>(this U playable) where U : struct, IPlayable => Node(playable).inputs.Count;
        public static Playable GetInput<U>(this U playable, int inputPort) where U : struct, IPlayable => new Playable(Node(playable).inputs[inputPort]);
        public static float GetInputWeight<U>(this U playable, int inputIndex) where U : struct, IPlayable => Node(playable).weights[inputIndex];
        public static double GetTime<U>(this U playable) where U : struct, IPlayable => Node(playable).Time;
        public static void SetSpeed<U>(this U playable, double value) where U : struct, IPlayable => Node(playable).speed = value;
    }

    public interface IPlayableAsset
    {
        Playable CreatePlayable(PlayableGraph graph, GameObject owner);
        double duration { get; }
    }

    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
        public virtual double duration => 0d;
        public virtual IEnumerable<PlayableBinding> outputs => Enumerable.Empty<PlayableBinding>();
    }

    public struct PlayableBinding
    {
        public Object sourceObject { get; internal set; }
    }

    /// <summary>
    /// The graph a director builds from its timeline: one mixer per output track that is not
    /// muted, each clip's playable as its inputs in clip order.
    /// </summary>
    public class PlayableGraph
    {
        internal PlayableDirector director;
        private readonly List<PlayableNode> nodes = new List<PlayableNode>();
        private readonly List<(TrackAsset track, PlayableNode mixer)> outputs = new List<(TrackAsset, PlayableNode)>();
        private PlayableNode root;
        private bool valid;

        /// <summary>
        /// PlayableGraph is a class here, so every copy shares one graph, unlike Unity's
        /// PlayableGraph struct. Unity creates graphs with PlayableGraph.Create, and this stub only
        /// from its director.
        /// </summary>
        internal PlayableGraph() { }

        public bool IsValid() => valid;

        public IExposedPropertyTable GetResolver() => director;

        /// <summary>The root's time is the director's time; its speed scales Evaluate(deltaTime).</summary>
        public Playable GetRootPlayable(int index)
        {
            if (!valid || index != 0)
                throw new ArgumentException("The playable graph is not valid or has no root playable at that index.");
            return new Playable(root);
        }

        internal PlayableNode CreateNode(object behaviour, int inputCount)
        {
            var node = new PlayableNode { graph = this, behaviour = behaviour };
            node.SetInputCount(inputCount);
            nodes.Add(node);
            return node;
        }

        internal static PlayableGraph Build(PlayableDirector director, TimelineAsset timeline)
        {
            var graph = new PlayableGraph { director = director, valid = true };
            graph.root = new PlayableNode { graph = graph, isRoot = true };
            if (!Application.isPlaying)
            {
                foreach (var track in timeline.GetOutputTracks())
                    track.GatherProperties(director, new PropertyCollector());
            }
            foreach (var track in timeline.GetOutputTracks().Where(t => !t.muted))
            {
                var clips = track.GetClips().ToList();
                var mixer = track.CreateTrackMixer(graph, director.gameObject, clips.Count).node ?? graph.CreateNode(null, clips.Count);
                mixer.SetInputCount(clips.Count);
                for (int i = 0; i < clips.Count; i++)
                {
                    var asset = clips[i].asset as PlayableAsset;
                    mixer.inputs[i] = asset != null ? asset.CreatePlayable(graph, director.gameObject).node : null;
                }
                graph.root.inputs.Add(mixer);
                graph.outputs.Add((track, mixer));
            }
            return graph;
        }

        /// <summary>Moves the root time by deltaTime times the root's speed, then evaluates.</summary>
        public void Evaluate(float deltaTime = 0f)
        {
            director.time += deltaTime * root.speed;
            EvaluateFrame();
        }

        internal void EvaluateFrame()
        {
            double time = director.time;
            var frame = new FrameData();
            // Only each track mixer's behaviour gets ProcessFrame here, with the track's binding
            // as player data. Unity also calls PrepareFrame first and calls ProcessFrame on the
            // clip playables' behaviours it visits.
            foreach (var (track, mixer) in outputs)
            {
                var clips = track.GetClips().ToList();
                for (int i = 0; i < clips.Count && i < mixer.inputs.Count; i++)
                {
                    mixer.weights[i] = clips[i].WeightAt(time);
                    // A clip's local time here is the timeline time minus its start, while Unity's
                    // also adds the clip's clipIn and scales it by timeScale, which this stub's
                    // clips lack.
                    if (mixer.inputs[i] != null)
                        mixer.inputs[i].time = time - clips[i].start;
                }
                mixer.time = time;
                (mixer.behaviour as PlayableBehaviour)?.ProcessFrame(new Playable(mixer), frame, director.GetGenericBinding(track));
            }
        }

        /// <summary>Calls OnPlayableDestroy on every behaviour; the graph is no longer valid.</summary>
        internal void Destroy()
        {
            if (!valid)
                return;
            valid = false;
            foreach (var node in nodes)
                (node.behaviour as PlayableBehaviour)?.OnPlayableDestroy(new Playable(node));
        }

        private class PropertyCollector : IPropertyCollector { }
    }

    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        private readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
        private readonly Dictionary<PropertyName, Object> references = new Dictionary<PropertyName, Object>();
        private PlayableGraph graph = new PlayableGraph();

        public PlayableAsset playableAsset { get; set; }
        public double time { get; set; }
        public double duration => playableAsset != null ? playableAsset.duration : 0d;
        public PlayState state { get; private set; } = PlayState.Paused;
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;

        /// <summary>The current graph; not valid before it is built or after it is destroyed.</summary>
        public PlayableGraph playableGraph => graph;

        private void EnsureGraph()
        {
            if (!graph.IsValid() && playableAsset is TimelineAsset timeline)
                graph = PlayableGraph.Build(this, timeline);
        }

        public void Play()
        {
            EnsureGraph();
            state = PlayState.Playing;
        }

        public void Pause() => state = PlayState.Paused;

        public void Stop()
        {
            state = PlayState.Paused;
            graph.Destroy();
        }

        public void Evaluate()
        {
            EnsureGraph();
            if (graph.IsValid())
                graph.EvaluateFrame();
        }

        public void RebuildGraph()
        {
            graph.Destroy();
            EnsureGraph();
        }

        /// <summary>Game-time directors move and evaluate on each frame of the loop.</summary>
        internal void GameTimeUpdate(float deltaTime)
        {
            if (state != PlayState.Playing || timeUpdateMode == DirectorUpdateMode.Manual || !graph.IsValid())
                return;
            graph.Evaluate(deltaTime);
            if (time > duration)
                Stop();
        }

        public Object GetGenericBinding(Object key) => key != null && bindings.TryGetValue(key, out var value) ? value : null;
        public void SetGenericBinding(Object key, Object value) => bindings[key] = value;

        public void SetReferenceValue(PropertyName id, Object value) => references[id] = value;
        public Object GetReferenceValue(PropertyName id, out bool idValid) => (idValid = references.TryGetValue(id, out var value)) ? value : null;
    }
}
