/*
 * Tweens colour properties on the bound Material. Each frame, for each input clip, it turns
 * elapsed time into a fraction that picks a colour between the tween's start and end. It blends
 * that colour by the input's weight against the property's first-seen colour, folds later inputs
 * onto earlier ones, and then writes every result to the material.
 */
using UnityEngine;
using UnityEngine.Playables;

using System.Collections.Generic;
using System;

namespace Solid.Timeline
{
	public class MaterialColorTweenMixerBehaviour : PlayableBehaviour
	{
		/// <summary>
		/// Keyed by property name. Each colour is stored once and never refreshed, so blends always
		/// start from the first colour seen.
		/// </summary>
		private Dictionary<string, Color> startValues;

		public override void OnPlayableCreate (Playable playable)
		{
			base.OnPlayableCreate (playable);

			startValues = new Dictionary<string, Color>();
		}
		private double lastTime;

		public override void ProcessFrame (Playable playable, FrameData info, object playerData)
		{
			var material = playerData as Material;
			if (material == null)
				return;

			int inputCount = playable.GetInputCount ();
			var currentTime = playable.GetGraph().GetRootPlayable(0).GetTime();

			lastTime = currentTime;
			
			var values = new Dictionary<string, Color>();

			// go through all input timelines of the default Track
			for (int i = 0; i < inputCount; i++)
			{

				var inputPlayable = (ScriptPlayable<RendererColorTweenBehaviour>)playable.GetInput (i);
				var input = inputPlayable.GetBehaviour ();
				
				if (input.Infos == null)
					continue;

				// input timeline data
				var duration = input.Duration;
				var time = currentTime - input.Start;

				// Time is capped at the clip length but not at zero. Before the clip it is
				// negative, and Color.Lerp's clamp then yields StartValue.
				if (time > (input.End - input.Start))
					time = input.End - input.Start;

				foreach (var tweenInfo in input.Infos)
				{
					if (String.IsNullOrEmpty(tweenInfo.PropertyName) || !material.HasProperty(tweenInfo.PropertyName))
						continue;
					
					if (!startValues.ContainsKey(tweenInfo.PropertyName))
						startValues.Add(tweenInfo.PropertyName, material.GetColor(tweenInfo.PropertyName));

					var weight = playable.GetInputWeight (i);
					var percentage = 1.0f;
					// For example, Start 2, Duration 4 and current time 3 give 0.25. A zero
					// duration keeps 1, which is EndValue.
					if(duration > 0)
						percentage *= (float)(time / duration);

					var value = Color.Lerp(tweenInfo.StartValue, tweenInfo.EndValue, percentage);

					var startValue = startValues[tweenInfo.PropertyName];

					var endValue = value;

					// Within the ease-in window of input 0, OverrideStart ignores the original
					// colour. Outside that window, OverrideEnd forces full weight in the ease-out
					// window.
					if (input.Start + input.EaseInDuration >= currentTime)
					{
						if (tweenInfo.OverrideStart && i == 0)
						{
							startValue = endValue;
						}
					}
					else if (tweenInfo.OverrideEnd && input.End - input.EaseOutDuration <= currentTime)
					{
						weight = 1;
					}

					var finalValue = Color.Lerp (startValue, endValue, weight);

					if (!values.ContainsKey(tweenInfo.PropertyName))
					{
						values.Add (tweenInfo.PropertyName, finalValue);
					}
					else
					{
						// A later input on the same property blends from the earlier result toward
						// its own colour.
						values[tweenInfo.PropertyName] = Color.Lerp(values[tweenInfo.PropertyName], endValue, weight);
					}
				}
			}

			foreach (var val in values)
			{
				material.SetColor(val.Key, val.Value);
			}
		}
	}
}
