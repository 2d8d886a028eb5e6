// Stand-in for UnityEngine's physics, cameras and renderer visibility: plain bodies, sphere/box colliders, ray queries, perspective projection, frustum tests.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        [NonSerialized] internal Vector3 v, w, accel, deltaV;

        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 velocity { get { return v; } set { v = value; } }
        public Vector3 angularVelocity { get { return w; } set { w = value; } }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            // Forces are only summed here and take effect at the next Physics.Step, as in Unity,
            // but Step integrates them with the frame's Time.deltaTime instead of Unity's fixed
            // timestep.
            if (mode == ForceMode.Force) accel += force / mass;
            else if (mode == ForceMode.Acceleration) accel += force;
            else if (mode == ForceMode.Impulse) deltaV += force / mass;
            else deltaV += force;
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        public abstract Bounds bounds { get; }

        /// <summary>Closest point of the surface to p, the outward normal there (toward p) and the signed distance (negative inside).</summary>
        internal abstract Vector3 Closest(Vector3 p, out Vector3 normal, out float distance);
        /// <summary>Entry of the ray (unit direction) into the shape; a ray starting inside does not hit.</summary>
        internal abstract bool Cast(Vector3 origin, Vector3 dir, out float t, out Vector3 normal);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
        internal float WorldRadius
        {
            get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); }
        }
        public override Bounds bounds { get { float r = WorldRadius; return new Bounds(WorldCenter, new Vector3(r, r, r) * 2f); } }

        internal override Vector3 Closest(Vector3 p, out Vector3 normal, out float distance)
        {
            Vector3 c = WorldCenter, d = p - c;
            float len = d.magnitude, r = WorldRadius;
            normal = len > 1e-6f ? d / len : Vector3.up;
            distance = len - r;
            return c + normal * r;
        }

        internal override bool Cast(Vector3 origin, Vector3 dir, out float t, out Vector3 normal)
        {
            Vector3 c = WorldCenter, oc = origin - c;
            float r = WorldRadius, b = Vector3.Dot(oc, dir), cc = Vector3.Dot(oc, oc) - r * r, disc = b * b - cc;
            t = 0f; normal = Vector3.zero;
            if (cc <= 0f || disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            if (t < 0f) return false;
            normal = (origin + dir * t - c) / r;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        Vector3 Half { get { Vector3 s = Vector3.Scale(size, transform.lossyScale) * 0.5f; return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)); } }

        public override Bounds bounds
        {
            get
            {
                Quaternion q = transform.rotation;
                Vector3 h = Half, x = q * new Vector3(h.x, 0f, 0f), y = q * new Vector3(0f, h.y, 0f), z = q * new Vector3(0f, 0f, h.z);
                Vector3 e = new Vector3(Math.Abs(x.x) + Math.Abs(y.x) + Math.Abs(z.x), Math.Abs(x.y) + Math.Abs(y.y) + Math.Abs(z.y), Math.Abs(x.z) + Math.Abs(y.z) + Math.Abs(z.z));
                return new Bounds(transform.TransformPoint(center), e * 2f);
            }
        }

        internal override Vector3 Closest(Vector3 p, out Vector3 normal, out float distance)
        {
            Quaternion q = transform.rotation;
            Vector3 c = transform.TransformPoint(center), h = Half, l = Quaternion.Inverse(q) * (p - c);
            Vector3 k = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
            if (Math.Abs(l.x) > h.x || Math.Abs(l.y) > h.y || Math.Abs(l.z) > h.z)
            {
                Vector3 point = c + q * k, d = p - point;
                distance = d.magnitude;
                if (distance > 1e-6f) { normal = d / distance; return point; }
            }
            int axis = 0;
            float best = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float depth = h[i] - Math.Abs(l[i]);
                if (depth < best) { best = depth; axis = i; }
            }
            Vector3 n = Vector3.zero;
            n[axis] = l[axis] < 0f ? -1f : 1f;
            Vector3 face = l;
            face[axis] = h[axis] * n[axis];
            normal = q * n;
            distance = -best;
            return c + q * face;
        }

        internal override bool Cast(Vector3 origin, Vector3 dir, out float t, out Vector3 normal)
        {
            Quaternion q = transform.rotation, iq = Quaternion.Inverse(q);
            Vector3 c = transform.TransformPoint(center), h = Half, o = iq * (origin - c), d = iq * dir;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = -1;
            t = 0f; normal = Vector3.zero;
            if (Math.Abs(o.x) <= h.x && Math.Abs(o.y) <= h.y && Math.Abs(o.z) <= h.z) return false;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (Math.Abs(o[i]) > h[i]) return false;
                    continue;
                }
                float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tMin) { tMin = t1; axis = i; }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) return false;
            }
            if (axis < 0 || tMin < 0f) return false;
            Vector3 n = Vector3.zero;
            n[axis] = d[axis] > 0f ? -1f : 1f;
            t = tMin;
            normal = q * n;
            return true;
        }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider thisCollider { get; internal set; }
        public Collider otherCollider { get; internal set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject { get { return collider is null ? null : collider.gameObject; } }
        public ContactPoint[] contacts { get; internal set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        const float Skin = 0.01f;

        /// <summary>A solid touch between a body's sphere and another collider: point on the other's surface, normal toward the body.</summary>
        class Touch { public Collider body, other; public Vector3 point, normal; }

        static Dictionary<(int, int), Touch> contacts = new Dictionary<(int, int), Touch>();
        static Dictionary<(int, int), (Collider, Collider)> triggers = new Dictionary<(int, int), (Collider, Collider)>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        /// <summary>
        /// The default mask -1 includes every layer, Ignore Raycast too, while Unity's default,
        /// Physics.DefaultRaycastLayers, leaves that layer out.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            List<RaycastHit> hits = Hits(ray, maxDistance, layerMask);
            hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
            return hits.Count > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            return Hits(ray, maxDistance, layerMask).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            List<Collider> result = new List<Collider>();
            foreach (Collider c in Live())
            {
                if (!InMask(c, layerMask)) continue;
                c.Closest(position, out Vector3 n, out float d);
                if (d <= radius) result.Add(c);
            }
            return result.ToArray();
        }

        static List<RaycastHit> Hits(Ray ray, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (ray.direction.sqrMagnitude < 0.5f) return hits;
            foreach (Collider c in Live())
            {
                if (!InMask(c, layerMask) || !c.Cast(ray.origin, ray.direction, out float t, out Vector3 n) || t > maxDistance) continue;
                hits.Add(new RaycastHit { point = ray.GetPoint(t), normal = n, distance = t, collider = c });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static bool InMask(Collider c, int mask) { return ((1 << c.gameObject.layer) & mask) != 0; }

        static List<Collider> Live()
        {
            List<Collider> live = Engine.Active<Collider>();
            live.RemoveAll(c => !c.enabled);
            return live;
        }

        static bool Present(Collider c) { return c != null && c.enabled && c.gameObject.activeInHierarchy; }

        static (int, int) Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        static Vector3 Free(Vector3 v, RigidbodyConstraints c, int shift)
        {
            int f = (int)c >> shift;
            return new Vector3((f & 2) != 0 ? 0f : v.x, (f & 4) != 0 ? 0f : v.y, (f & 8) != 0 ? 0f : v.z);
        }

        static bool Overlap(Collider a, Collider b)
        {
            if (a is SphereCollider sa) { b.Closest(sa.WorldCenter, out Vector3 n, out float d); return d - sa.WorldRadius <= Skin; }
            if (b is SphereCollider sb) { a.Closest(sb.WorldCenter, out Vector3 n, out float d); return d - sb.WorldRadius <= Skin; }
            return a.bounds.Intersects(b.bounds);
        }

        /// <summary>One frame: bodies move (sub-stepped, pushed out of solids), then contacts and trigger entries are messaged.</summary>
        internal static void Step()
        {
            float dt = Time.deltaTime;
            if (dt <= 0f) return;
            List<Collider> live = Live();
            Dictionary<Collider, Rigidbody> owner = new Dictionary<Collider, Rigidbody>(ReferenceEqualityComparer.Instance);
            foreach (Collider c in live) owner[c] = c.attachedRigidbody;
            List<(Collider, Collider)> passed = new List<(Collider, Collider)>();
            foreach (Rigidbody rb in Engine.Active<Rigidbody>())
                if (!rb.isKinematic) Move(rb, dt, live, owner, passed);

            Dictionary<(int, int), Touch> now = new Dictionary<(int, int), Touch>();
            foreach (Collider c in live)
            {
                Rigidbody rb = owner[c];
                if (c.isTrigger || !(c is SphereCollider s) || rb == null || rb.isKinematic) continue;
                Vector3 center = s.WorldCenter;
                float r = s.WorldRadius;
                foreach (Collider o in live)
                {
                    if (o.isTrigger || owner[o] == rb || o.gameObject == c.gameObject || now.ContainsKey(Key(c, o))) continue;
                    Vector3 p = o.Closest(center, out Vector3 n, out float d);
                    if (d - r <= Skin) now[Key(c, o)] = new Touch { body = c, other = o, point = p, normal = n };
                }
            }
            Dictionary<(int, int), (Collider, Collider)> inside = new Dictionary<(int, int), (Collider, Collider)>();
            foreach (Collider c in live)
            {
                if (owner[c] == null) continue;
                foreach (Collider o in live)
                    if ((c.isTrigger || o.isTrigger) && owner[o] != owner[c] && o.gameObject != c.gameObject && Overlap(c, o)) inside[Key(c, o)] = (c, o);
            }

            List<(Collider, Collider)> entered = new List<(Collider, Collider)>();
            foreach ((Collider, Collider) pair in passed)
                if (!triggers.ContainsKey(Key(pair.Item1, pair.Item2)) && !entered.Exists(e => Key(e.Item1, e.Item2) == Key(pair.Item1, pair.Item2))) entered.Add(pair);
            foreach (KeyValuePair<(int, int), (Collider, Collider)> pair in inside)
                if (!triggers.ContainsKey(pair.Key) && !entered.Exists(e => Key(e.Item1, e.Item2) == pair.Key)) entered.Add(pair.Value);
            triggers = inside;
            Dictionary<(int, int), Touch> before = contacts;
            contacts = now;

            foreach (KeyValuePair<(int, int), Touch> pair in before)
            {
                if (now.ContainsKey(pair.Key)) continue;
                SendCollision("OnCollisionExit", pair.Value.body, pair.Value.other, null);
                SendCollision("OnCollisionExit", pair.Value.other, pair.Value.body, null);
            }
            foreach (KeyValuePair<(int, int), Touch> pair in now)
            {
                if (before.ContainsKey(pair.Key)) continue;
                SendCollision("OnCollisionEnter", pair.Value.body, pair.Value.other, pair.Value);
                SendCollision("OnCollisionEnter", pair.Value.other, pair.Value.body, pair.Value);
            }
            // Only OnTriggerEnter is sent for triggers, and collisions get only Enter and Exit;
            // Unity also sends OnTriggerStay, OnTriggerExit and OnCollisionStay.
            foreach ((Collider a, Collider b) in entered)
            {
                if (Present(b)) Engine.Send(b.gameObject, "OnTriggerEnter", a);
                if (Present(a)) Engine.Send(a.gameObject, "OnTriggerEnter", b);
            }
        }

        static void SendCollision(string message, Collider self, Collider other, Touch touch)
        {
            if (!Present(self)) return;
            ContactPoint[] points = new ContactPoint[0];
            if (touch != null)
                points = new[] { new ContactPoint { point = touch.point, normal = touch.body == self ? touch.normal : -touch.normal, thisCollider = self, otherCollider = other } };
            Engine.Send(self.gameObject, message, new Collision { collider = other, contacts = points });
        }

        static void Move(Rigidbody rb, float dt, List<Collider> live, Dictionary<Collider, Rigidbody> owner, List<(Collider, Collider)> passed)
        {
            RigidbodyConstraints frozen = rb.constraints;
            Vector3 v = rb.v + rb.accel * dt + rb.deltaV;
            rb.accel = rb.deltaV = Vector3.zero;
            if (rb.useGravity) v += gravity * dt;
            rb.v = Free(v * (1f / (1f + rb.drag * dt)), frozen, 0);
            rb.w = Free(rb.w * (1f / (1f + rb.angularDrag * dt)), frozen, 3);
            Transform t = rb.transform;
            if (rb.w.sqrMagnitude > 0f)
                t.rotation = Quaternion.AngleAxis(rb.w.magnitude * Mathf.Rad2Deg * dt, rb.w.normalized) * t.rotation;
            if ((frozen & RigidbodyConstraints.FreezePosition) == RigidbodyConstraints.FreezePosition) return;

            List<Collider> own = live.FindAll(c => owner[c] == rb);
            float step = 0.1f;
            foreach (Collider c in own)
                if (c is SphereCollider s && !c.isTrigger) step = Math.Min(step, 0.5f * s.WorldRadius);
            step = Math.Max(step, 0.005f);
            int n = Math.Min(200, Math.Max(1, (int)Math.Ceiling(rb.v.magnitude * dt / step)));
            float h = dt / n;
            for (int i = 0; i < n; i++)
            {
                t.position += rb.v * h;
                foreach (Collider c in own)
                {
                    if (c is SphereCollider s && !c.isTrigger)
                    {
                        float r = s.WorldRadius;
                        foreach (Collider o in live)
                        {
                            if (o.isTrigger || owner[o] == rb || o.gameObject == c.gameObject) continue;
                            o.Closest(s.WorldCenter, out Vector3 normal, out float d);
                            if (d >= r) continue;
                            t.position += normal * (r - d);
                            float into = Vector3.Dot(rb.v, normal);
                            if (into < 0f) rb.v -= normal * into;
                        }
                    }
                    foreach (Collider o in live)
                        if ((c.isTrigger || o.isTrigger) && owner[o] != rb && o.gameObject != c.gameObject && Overlap(c, o)) passed.Add((c, o));
                }
            }
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        /// <summary>
        /// Aspect here is always the screen ratio and cannot be set, while Unity's Camera.aspect
        /// has a setter that overrides it.
        /// </summary>
        public float aspect { get { return Screen.width / (float)Screen.height; } }

        public static Camera main
        {
            get
            {
                foreach (Camera c in Engine.Active<Camera>()) if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        float TanHalf { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float th = TanHalf;
            float x = l.x / (l.z * th * aspect), y = l.y / (l.z * th);
            return new Vector3((x + 1f) * 0.5f * Screen.width, (y + 1f) * 0.5f * Screen.height, l.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float th = TanHalf;
            Vector3 l = new Vector3((position.x / Screen.width * 2f - 1f) * th * aspect, (position.y / Screen.height * 2f - 1f) * th, 1f);
            Vector3 dir = transform.rotation * l;
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }
    }

    public static class GeometryUtility
    {
        /// <summary>Left, right, bottom, top, near, far; normals point inward.</summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Quaternion q = camera.transform.rotation;
            Vector3 p = camera.transform.position, f = q * Vector3.forward;
            float th = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad), tw = th * camera.aspect;
            return new[]
            {
                new Plane(q * new Vector3(1f, 0f, tw), p),
                new Plane(q * new Vector3(-1f, 0f, tw), p),
                new Plane(q * new Vector3(0f, 1f, th), p),
                new Plane(q * new Vector3(0f, -1f, th), p),
                new Plane(f, p + f * camera.nearClipPlane),
                new Plane(-f, p + f * camera.farClipPlane),
            };
        }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane plane in planes)
            {
                Vector3 n = plane.normal, e = bounds.extents;
                float reach = Math.Abs(n.x) * e.x + Math.Abs(n.y) * e.y + Math.Abs(n.z) * e.z;
                if (plane.GetDistanceToPoint(bounds.center) + reach < 0f) return false;
            }
            return true;
        }
    }

    public class Renderer : Component
    {
        static HashSet<Renderer> shown = new HashSet<Renderer>(ReferenceEqualityComparer.Instance);

        [NonSerialized] bool visible;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        /// <summary>
        /// Reading material returns the shared material itself here, so a change through it reaches
        /// every renderer that shares it; Unity's Renderer.material getter makes a copy for that
        /// renderer the first time it is read.
        /// </summary>
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
        public Bounds localBounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);

        public Bounds bounds
        {
            get
            {
                Vector3 c = localBounds.center, e = localBounds.extents;
                Bounds b = new Bounds(transform.TransformPoint(c - e), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) != 0 ? -e.x : e.x, (i & 2) != 0 ? -e.y : e.y, (i & 4) != 0 ? -e.z : e.z)));
                return b;
            }
        }

        /// <summary>Each active renderer tested against the main camera; a change sends OnBecameVisible / OnBecameInvisible.</summary>
        internal static void StepVisibility()
        {
            // Visibility here is judged only against the main camera's frustum, while Unity counts
            // a renderer as visible when any camera renders it, the editor's scene view included.
            Camera cam = Camera.main;
            Plane[] planes = cam != null ? GeometryUtility.CalculateFrustumPlanes(cam) : null;
            HashSet<Renderer> now = new HashSet<Renderer>(ReferenceEqualityComparer.Instance);
            foreach (Renderer r in Engine.Active<Renderer>())
            {
                bool vis = r.enabled && planes != null && GeometryUtility.TestPlanesAABB(planes, r.bounds);
                if (vis) now.Add(r);
                if (vis == r.visible) continue;
                r.visible = vis;
                Engine.Send(r.gameObject, vis ? "OnBecameVisible" : "OnBecameInvisible");
            }
            foreach (Renderer r in shown) if (!now.Contains(r)) r.visible = false;
            shown = now;
        }
    }

    public class MeshRenderer : Renderer { }
}
