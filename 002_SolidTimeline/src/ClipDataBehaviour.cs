/*
 * Playable behaviour that holds a clip's timing and derives ease fractions from a time measured
 * inside the clip.
 */
using UnityEngine.Playables;

using System;

namespace Solid.Timeline
{
	[Serializable]
	public class ClipDataBehaviour : PlayableBehaviour
	{
		// Timeline Values
		public double Start;
		public double End;
		public double EaseOutDuration;
		public double EaseInDuration;
		public double Duration;

		/// <summary>
		/// Falls from about 1 to 0 across the final EaseOutDuration. For example, Duration 10,
		/// EaseOutDuration 2 and time 9 give 0.5.
		/// </summary>
		public double GetEaseOutPercentage(double timeInClip)
		{
			if (timeInClip > Duration - EaseOutDuration)
				return (Duration - timeInClip) / EaseOutDuration;
			return 0d;
		}

		/// <summary>
		/// Falls from 1 at time 0 to 0 at EaseInDuration. For example, EaseInDuration 2 and time
		/// 0.5 give 0.75.
		/// </summary>
		public double GetEaseInPercentage(double timeInClip)
		{
			if (timeInClip < EaseInDuration)
				return (EaseInDuration - timeInClip) / EaseInDuration;
			return 0d;
		}
	}
}
