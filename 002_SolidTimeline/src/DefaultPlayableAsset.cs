using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;


namespace Solid.Timeline
{
    /// <summary>
    /// Non-generic base so tracks can constrain their clip assets without naming generic
    /// arguments; the track hands each asset its clip.
    /// </summary>
    public abstract class DefaultPlayableAsset : PlayableAsset
    {
        internal TimelineClip Clip;
    }

    /// <summary>
    /// Base clip asset that creates its behaviour from a template and lets subclasses fill it.
    /// </summary>
    public abstract class DefaultPlayableAsset<BehaviourType> : DefaultPlayableAsset
        where BehaviourType : DefaultBehaviour, new()
    {
        public BehaviourType template;

        protected abstract void FillBehaviour(BehaviourType behaviour);

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            // The template is copied, so per-playable fields are set after creation.
            var playable = ScriptPlayable<BehaviourType>.Create(graph, template, 0);
            var behaviour = playable.GetBehaviour();
            behaviour.Clip = Clip;
            // Runs after Clip is set, so subclasses can read it.
            FillBehaviour(behaviour);
            return playable;
        }
    }
}
