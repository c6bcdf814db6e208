// Stand-in for the Unity engine, which can't be had here: the camera's projection, rays and box
// colliders.
using System;

namespace UnityEngine {
    public struct Ray {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction) {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit {
        public Transform transform;
        public float distance;
    }

    // A box of size around center, in the object's own space: it turns and scales with the object.
    public class BoxCollider : Behaviour {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        // The distance along the ray at which it enters the box, or -1 when it doesn't.
        internal float Enter(Ray ray) {
            Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - center - o;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, half = { size.x / 2, size.y / 2, size.z / 2 };
            for (int i = 0; i < 3; i++) {
                if (ds[i] == 0) {
                    if (Math.Abs(os[i]) > half[i])
                        return -1;
                    continue;
                }
                float t1 = (-half[i] - os[i]) / ds[i], t2 = (half[i] - os[i]) / ds[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near <= far && near >= 0 ? near : -1;
        }
    }

    public static class Physics {
        public static bool Raycast(Ray ray, out RaycastHit hit) => Raycast(ray, out hit, float.PositiveInfinity);

        // The nearest collider that the ray enters within maxDistance.
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) {
            hit = new RaycastHit { distance = float.PositiveInfinity };
            foreach (var o in Engine.objects) {
                var box = o.GetComponent<BoxCollider>();
                if (box == null || !box.enabled || !o.activeInHierarchy)
                    continue;
                float t = box.Enter(ray);
                if (t >= 0 && t <= maxDistance && t < hit.distance)
                    hit = new RaycastHit { transform = o.transform, distance = t };
            }
            return hit.transform != null;
        }
    }

    // A perspective camera looking down its z axis; screen points count pixels from bottom left.
    public class Camera : Behaviour {
        public float fieldOfView = 60;
        public int pixelWidth = 1280, pixelHeight = 720;

        public static Camera main => Engine.FindActive<Camera>(c => c.gameObject.tag == "MainCamera");

        float HalfHeight => MathF.Tan(fieldOfView * MathF.PI / 360);
        float Aspect => pixelWidth / (float)pixelHeight;

        public Ray ScreenPointToRay(Vector3 p) {
            var local = new Vector3((2 * p.x / pixelWidth - 1) * HalfHeight * Aspect, (2 * p.y / pixelHeight - 1) * HalfHeight, 1);
            return new Ray(transform.position, transform.rotation * local);
        }

        public Vector3 WorldToScreenPoint(Vector3 p) {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3((local.x / (local.z * HalfHeight * Aspect) + 1) * pixelWidth / 2,
                               (local.y / (local.z * HalfHeight) + 1) * pixelHeight / 2, local.z);
        }
    }
}
