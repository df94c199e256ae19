/*
 * One tween: a material colour property, its start and end colours, and two override flags.
 */
using UnityEngine;

namespace Solid.Timeline
{
	[System.Serializable]
	public class MaterialColorTweenInfo
	{
		public Color StartValue;
		public Color EndValue;
		public string PropertyName;
		public bool OverrideStart;
		public bool OverrideEnd;
	}
}
