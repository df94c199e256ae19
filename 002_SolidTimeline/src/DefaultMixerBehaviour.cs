using UnityEngine;
using UnityEngine.Playables;

namespace Solid.Timeline
{
    /// <summary>
    /// Non-generic base so tracks can constrain their mixer without naming generic arguments.
    /// </summary>
    public abstract class DefaultMixerBehaviour : PlayableBehaviour
    { }
}
