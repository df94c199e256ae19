// Stand-in for the engine (UnityEngine): the mouse, the main camera, rays, planes and raycasts against sphere colliders, computed from what the host sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly bool[] held = new bool[3], down = new bool[3], up = new bool[3];

        /// <summary>Screen position in pixels; the host moves the mouse.</summary>
        public static Vector3 mousePosition { get; set; }

        /// <summary>The host presses or releases a button; down and up hold for this frame only.</summary>
        public static void SetMouseButton(int button, bool pressed)
        {
            down[button] = pressed && !held[button];
            up[button] = !pressed && held[button];
            held[button] = pressed;
        }

        public static bool GetMouseButton(int button) => held[button];
        public static bool GetMouseButtonDown(int button) => down[button];
        public static bool GetMouseButtonUp(int button) => up[button];

        internal static void EndFrame()
        {
            System.Array.Clear(down);
            System.Array.Clear(up);
        }
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct Plane
    {
        public Plane(Vector3 a, Vector3 b, Vector3 c) : this() => Set3Points(a, b, c);

        public Vector3 normal { get; set; }
        public float distance { get; set; }

        public void Set3Points(Vector3 a, Vector3 b, Vector3 c)
        {
            normal = Vector3.Cross(b - a, c - a).normalized;
            distance = -Vector3.Dot(normal, a);
        }

        /// <summary>False when the ray is parallel to the plane or points away from it.</summary>
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, normal);
            float from = -Vector3.Dot(ray.origin, normal) - distance;
            if (Mathf.Abs(along) < 1e-6f)
            {
                enter = 0f;
                return false;
            }
            enter = from / along;
            return enter > 0f;
        }
    }

    public class Camera : Behaviour
    {
        private static readonly List<Camera> cameras = new List<Camera>();

        public Camera() { cameras.Add(this); }

        /// <summary>The newest enabled camera that is tagged MainCamera.</summary>
        public static Camera main => cameras.FindLast(c => c && c.enabled && c.gameObject.tag == "MainCamera");

        public float fieldOfView { get; set; } = 60f;
        public int pixelWidth { get; set; } = 1920;
        public int pixelHeight { get; set; } = 1080;

        /// <summary>A perspective ray from the camera through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float tan = Mathf.Sin(fieldOfView * Mathf.Deg2Rad / 2f) / Mathf.Cos(fieldOfView * Mathf.Deg2Rad / 2f);
            float x = (position.x / pixelWidth * 2f - 1f) * tan * pixelWidth / pixelHeight;
            float y = (position.y / pixelHeight * 2f - 1f) * tan;
            // The ray starts at the camera's position here; Unity starts it on the near clip
            // plane.
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
        }
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();

        public Collider() { all.Add(this); }

        internal virtual bool Hit(Ray ray, out float distance)
        {
            distance = 0f;
            return false;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override bool Hit(Ray ray, out float distance)
        {
            var scale = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            var toCenter = transform.TransformPoint(center) - ray.origin;
            float along = Vector3.Dot(toCenter, ray.direction);
            float miss = toCenter.sqrMagnitude - along * along;
            distance = along - Mathf.Sqrt(Mathf.Max(0f, r * r - miss));
            // A ray whose origin is inside the sphere counts as a hit here, with a negative
            // distance; Unity's raycasts skip colliders that contain the origin.
            return miss <= r * r && along + r >= 0f;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public int colliderInstanceID => collider ? collider.GetInstanceID() : 0;
    }

    public static class Physics
    {
        /// <summary>The nearest collider the ray hits within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            float best = maxDistance;
            foreach (var collider in Collider.all)
            {
                if (collider.gameObject != null && collider.Hit(ray, out float distance) && distance <= best)
                {
                    best = distance;
                    hitInfo = new RaycastHit { collider = collider };
                }
            }
            return hitInfo.collider != null;
        }
    }

    public class Animator : Behaviour { }
}
