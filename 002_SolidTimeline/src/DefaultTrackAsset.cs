/*
 * Layered track bases. The first records the resolver, passes every clip to InitiateClip and
 * creates the mixer. The second links each clip holding an AssetType to its TimelineClip and
 * passes it on to InitiateAsset. The third adds an ObjectType component constraint and defers to
 * the base for gathering properties.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using System.Linq;

namespace Solid.Timeline
{
    // Inherit from the DefaultTrackAsset to create track Assets
    public abstract class DefaultTrackAsset<MixerBehaviour> : TrackAsset
        where MixerBehaviour : DefaultMixerBehaviour, new()
    {
        /// <summary>
        /// Only CreateTrackMixer assigns this, so it is null until the mixer has been built.
        /// </summary>
        protected PlayableDirector Resolver { get; private set; }

        protected abstract void InitiateClip(TimelineClip clip);

        public TimelineClip TimelineClip { get; set; }

        public virtual bool HasTrackBinding { get { return false; } }

        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            // Null when the graph's resolver is not a PlayableDirector.
            Resolver = graph.GetResolver() as PlayableDirector;
            foreach (TimelineClip clip in GetClips())
            {
                InitiateClip(clip);
            }
            return ScriptPlayable<MixerBehaviour>.Create(graph, inputCount);
        }
    }

    public abstract class DefaultTrackAsset<MixerBehaviour, AssetType> : DefaultTrackAsset<MixerBehaviour>
        where MixerBehaviour : DefaultMixerBehaviour, new()
        where AssetType : DefaultPlayableAsset
    {
        protected override void InitiateClip(TimelineClip clip)
        {
            var asset = clip.asset as AssetType;
            // Clips holding other asset types are skipped, and InitiateAsset never sees them.
            if (asset != null)
            {
                asset.Clip = clip;
                InitiateAsset(asset);
            }
        }

        protected abstract void InitiateAsset(AssetType asset);
    }

    public abstract class DefaultTrackAsset<MixerBehaviour, AssetType, ObjectType> : DefaultTrackAsset<MixerBehaviour, AssetType>
        where MixerBehaviour : DefaultMixerBehaviour, new()
        where AssetType : DefaultPlayableAsset
        where ObjectType : Component
    {
        public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
            base.GatherProperties(director, driver);
        }
    }
}
