/*
 * Serializable playable behaviour that pairs a clip's timeline timing with a list of material
 * colour tweens.
 */
using UnityEngine.Playables;

using System.Collections.Generic;

namespace Solid.Timeline
{
	[System.Serializable]
	public class MaterialColorTweenBehaviour : PlayableBehaviour
	{
		// Timeline Values
		public double Start;
		public double End;

		public double EaseOutDuration;
		public double EaseInDuration;
		public double Duration;

		public List<MaterialColorTweenInfo> Infos;
	}
}
