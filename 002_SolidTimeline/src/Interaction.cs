/*
 * Base component for interactions that drive one value, with events that subclasses raise when an
 * interaction starts and ends.
 */
using UnityEngine;

namespace Solid.Timeline
{
public abstract class Interaction : MonoBehaviour
{

	protected float linearMapping; // the 1D value that controls the animation
	/// <summary>
	/// Reads are clamped while the stored value may leave 0..1. For example, a stored 1.3 reads as
	/// 1.
	/// </summary>
	public float LinearMapping { get { return Mathf.Clamp01( linearMapping ); } set { linearMapping = value; } }

	public delegate void InteractionStarted();
	public event InteractionStarted OnInteractionStarted;
	public delegate void InteractionEnded();
	public event InteractionEnded OnInteractionEnded;
	
	protected void InvokeInteractionStarted()
	{
		if( OnInteractionStarted != null ) OnInteractionStarted();
	}
	
	protected void InvokeInteractionEnded()
	{
		if( OnInteractionEnded != null ) OnInteractionEnded();
	}
}
}
