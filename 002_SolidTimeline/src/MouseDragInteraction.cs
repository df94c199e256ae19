/*
 * Drives the inherited linear mapping by dragging hitobject along the line from start to end. A
 * press over its collider starts a drag, and each held frame adds the motion along that line as a
 * fraction of its length. Release ends the drag, and so can leaving 0..1, depending on two flags.
 */
using UnityEngine;

namespace Solid.Timeline
{
public class MouseDragInteraction : Interaction
{
	 public enum MouseButton
	{
		Left = 0,
		Right = 1
	}
	public MouseButton InteractionButton = MouseButton.Left;
	[SerializeField]
	private Transform start;
	[SerializeField]
	private Transform end;

	[SerializeField]
	private Transform hitobject;

	public bool InteractionEndTriggeredByMouseUPAnd1 = true;
	public bool InteractionEndTriggeredByMouseUPAnd0 = true;

	private Vector3 direction;
	private Plane cameraPlane;
	private Plane dragPlane;

	private Vector3 dragStartPoint;
	private Vector3 dragCurrentPoint;
	private Vector3 dragLastPoint;

	private bool isDragging = false;
	private float length;

	private RaycastHit hit;
	private float enter;

	private Collider hitObjectCollider;

	void Start ()
	{
		direction = (end.position - start.position);
		length = direction.magnitude;
		direction.Normalize();

		cameraPlane = new Plane( start.position, end.position, Camera.main.transform.position );
		// This plane contains the start–end line and the camera plane's normal, so it stands
		// perpendicular to the plane through the line and the camera.
		dragPlane = new Plane( start.position, end.position, (start.position - cameraPlane.normal) );

		hitObjectCollider = hitobject.GetComponent<Collider>();
	}
	
	void Update ()
	{
		cameraPlane.Set3Points( start.position, end.position, Camera.main.transform.position );
		dragPlane.Set3Points( start.position, end.position, (start.position - cameraPlane.normal) );

		if( !isDragging && Input.GetMouseButtonDown( (int)InteractionButton ) )
		{
			Ray ray = Camera.main.ScreenPointToRay( Input.mousePosition );
			// Only a hit within 100 units on hitobject's own collider starts a drag.
			if( Physics.Raycast( ray, out hit, 100f ) && hit.colliderInstanceID == hitObjectCollider.GetInstanceID() )
			{
				enter = 0.0f;

				if( dragPlane.Raycast( ray, out enter ) ) 
				{
					dragStartPoint = ray.GetPoint( enter );

					dragLastPoint = dragStartPoint;

					isDragging = true;

					// Stores the clamped value, so a drag begins from what readers see. For
					// example, a stored 1.4 becomes 1.
					linearMapping = LinearMapping;

					InvokeInteractionStarted();
				}
			}
		}
		else if( isDragging && Input.GetMouseButton( (int)InteractionButton ) )
		{
			Ray ray = Camera.main.ScreenPointToRay( Input.mousePosition );

			float enter = 0.0f;

			if( dragPlane.Raycast( ray, out enter ) ) 
			{
				dragCurrentPoint = ray.GetPoint( enter );
			}

			// For example, with length 2, moving 0.5 along the line adds 0.25. If the ray misses
			// the plane, the last point is kept and the delta is 0.
			float delta = Vector3.Dot( dragCurrentPoint - dragLastPoint, direction ) / length;
			this.linearMapping += delta;

			dragLastPoint = dragCurrentPoint;

			// With a flag false, crossing that end stops the drag. The stored value stays out of
			// range, but LinearMapping clamps it.
			if( (!InteractionEndTriggeredByMouseUPAnd1 && linearMapping > 1) ||
				(!InteractionEndTriggeredByMouseUPAnd0 && linearMapping < 0 ))
			{
				isDragging = false;
				InvokeInteractionEnded();
			}			
		}
		else if( isDragging && Input.GetMouseButtonUp( (int)InteractionButton ) )
		{
			isDragging = false;
			InvokeInteractionEnded();			
		}
	}
}
}
