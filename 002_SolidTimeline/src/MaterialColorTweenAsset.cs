/*
 * Clip asset for MaterialColorTweenTrack. The track stores the clip's start, end, ease and
 * duration here, and CreatePlayable copies them and the tween list into a
 * RendererColorTweenBehaviour.
 */
using UnityEngine;
using UnityEngine.Playables;
using System.Collections.Generic;
using UnityEngine.Timeline;

namespace Solid.Timeline
{
	[System.Serializable]
	public class MaterialColorTweenAsset : PlayableAsset, ITimelineClipAsset
	{
		public ClipCaps clipCaps
		{
			get { return ClipCaps.Blending; }
		}

		internal RendererColorTweenBehaviour template = new RendererColorTweenBehaviour ();

		/// <summary>
		/// These stay 0 until MaterialColorTweenTrack.CreateTrackMixer writes them.
		/// </summary>
		internal double Start;
		internal double End;
		internal double EaseOutDuration;
		internal double EaseInDuration;
		internal double Duration;

		public List<RendererColorTweenInfo> Infos;

		public override Playable CreatePlayable (PlayableGraph graph, GameObject owner)
		{
			var playable = ScriptPlayable<RendererColorTweenBehaviour>.Create (graph, template, 0);
			var behaviour = playable.GetBehaviour ();
			// The list is passed by reference, so the behaviour sees later edits to it.
			behaviour.Infos = this.Infos;
			behaviour.Start = Start;
			behaviour.End = End;
			behaviour.EaseOutDuration = EaseOutDuration;
			behaviour.EaseInDuration = EaseInDuration;
			behaviour.Duration = Duration;
			return playable;
		}
	}
}
