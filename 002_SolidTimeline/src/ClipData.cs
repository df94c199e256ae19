/*
 * Holds three values of one type for before, inside and after a clip, and records which of them
 * have been assigned.
 */
namespace Solid.Timeline
{
	public class ClipData<T>
	{
		private T before, after, inClip;

		public bool IsBeforeSet = false;
		public bool IsAfterSet = false;
		public bool IsInClipSet = false;

		public T Before { get => before; set { before = value; IsBeforeSet = true; } }
		public T InClip { get => inClip; set { inClip = value; IsInClipSet = true; } }
		public T After { get => after; set { after = value; IsAfterSet = true; } }

		/// <summary>
		/// True only after all three setters have run, or after the public flags were set directly.
		/// </summary>
		public bool IsAllSet()
		{
			if (IsBeforeSet && IsInClipSet && IsAfterSet)
				return true;
			else
				return false;
		}

	}
}
