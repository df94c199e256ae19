/*
 * Mixer for ChapterTrack. Its ProcessFrame is empty, so it writes nothing to the bound TrackInfo.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Solid.Timeline
{
	public class ChapterMixerBehaviour : PlayableBehaviour
	{

		public override void OnPlayableCreate (Playable playable)
		{
			base.OnPlayableCreate (playable);
		}

		public override void ProcessFrame (Playable playable, FrameData info, object playerData)
        { }
    }
}
