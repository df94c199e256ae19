using UnityEngine;

namespace Solid.Timeline
{
/// <summary>
/// Places this object between start and end according to the interaction's clamped value every
/// frame.
/// </summary>
public class InteractionObjectPositioner : MonoBehaviour
{
	[SerializeField]
	private Interaction interaction;
	[SerializeField]
	private Transform start;
	[SerializeField]
	private Transform end;

	// Use this for initialization
	void Start ()
	{}
	
	// Update is called once per frame
	void Update ()
	{
		// LinearMapping is clamped, so the object never overshoots either end point.
		transform.position = Vector3.Lerp( start.position, end.position, this.interaction.LinearMapping );
	}
}
}
