// Stand-in for Unity's physics and camera: BoxCollider world boxes, trigger/collision enter messages
// after each fixed step, Rigidbody velocity, Physics.Raycast (hits triggers too), and a perspective
// Camera for Camera.main / WorldToScreenPoint.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        /// <summary>
        /// Colliders other than BoxCollider report no box here, so overlap checks and
        /// Physics.Raycast skip them, whereas Unity's colliders of every shape take part.
        /// </summary>
        internal virtual bool WorldBox(out Vector3 min, out Vector3 max)
        {
            min = max = transform.position;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// The world box is the axis-aligned bounds of the eight transformed corners, so a rotated
        /// box touches and is hit over a larger area than Unity's oriented box.
        /// </summary>
        internal override bool WorldBox(out Vector3 min, out Vector3 max)
        {
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = -min;
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                Vector3 p = transform.TransformPoint(center + Vector3.Scale(corner, size));
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
            return true;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        /// <summary>
        /// useGravity is never read by this stub and defaults to false, whereas Unity's defaults to
        /// true and adds gravity to the body when set.
        /// </summary>
        public bool useGravity;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector3 point { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Reset() => touching.Clear();

        static List<(Collider collider, Vector3 min, Vector3 max)> ActiveBoxes()
        {
            var boxes = new List<(Collider, Vector3, Vector3)>();
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Collider c in go.GetComponents<Collider>())
                    if (c.enabled && c.WorldBox(out Vector3 min, out Vector3 max)) boxes.Add((c, min, max));
            }
            return boxes;
        }

        static bool Overlap(Vector3 aMin, Vector3 aMax, Vector3 bMin, Vector3 bMax) =>
            aMin.x <= bMax.x && aMax.x >= bMin.x && aMin.y <= bMax.y && aMax.y >= bMin.y && aMin.z <= bMax.z && aMax.z >= bMin.z;

        // Moves bodies by their velocity, then sends OnTriggerEnter/OnCollisionEnter for overlaps that began.
        internal static void Simulate(float dt)
        {
            foreach (GameObject go in Engine.SceneObjects())
            {
                Rigidbody rb = go.GetComponent<Rigidbody>();
                if (rb != null && !rb.isKinematic && go.activeInHierarchy && rb.velocity != Vector3.zero)
                    go.transform.position += rb.velocity * dt;
            }
            var boxes = ActiveBoxes();
            var now = new HashSet<(Collider, Collider)>();
            var began = new List<(Collider, Collider)>();
            for (int i = 0; i < boxes.Count; i++)
            {
                Rigidbody rbA = boxes[i].collider.attachedRigidbody;
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    Rigidbody rbB = boxes[j].collider.attachedRigidbody;
                    if (rbA == null && rbB == null) continue;
                    if (rbA != null && rbA == rbB) continue;
                    if (!Overlap(boxes[i].min, boxes[i].max, boxes[j].min, boxes[j].max)) continue;
                    var pair = (boxes[i].collider, boxes[j].collider);
                    now.Add(pair);
                    if (!touching.Contains(pair)) began.Add(pair);
                }
            }
            touching = now;
            // Only enter messages are sent: Unity also sends stay and exit messages, pushes
            // overlapping solid bodies apart, and needs a non-kinematic body for OnCollisionEnter,
            // none of which this stub does.
            foreach (var (a, b) in began)
            {
                if (a.isDestroyed || b.isDestroyed || !a.gameObject.activeInHierarchy || !b.gameObject.activeInHierarchy) continue;
                if (a.isTrigger || b.isTrigger)
                {
                    Deliver(a, "OnTriggerEnter", b);
                    Deliver(b, "OnTriggerEnter", a);
                }
                else
                {
                    Deliver(a, "OnCollisionEnter", new Collision { collider = b });
                    Deliver(b, "OnCollisionEnter", new Collision { collider = a });
                }
            }
        }

        // To the collider's GameObject and, when elsewhere, its Rigidbody's; enabled or not.
        static void Deliver(Collider to, string message, object arg)
        {
            Engine.SendToObject(to.gameObject, message, arg);
            Rigidbody rb = to.attachedRigidbody;
            if (rb != null && rb.gameObject != to.gameObject) Engine.SendToObject(rb.gameObject, message, arg);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float best = float.MaxValue;
            foreach (var (c, min, max) in ActiveBoxes())
            {
                if (Overlap(origin, origin, min, max)) continue;
                if (RayBox(origin, dir, min, max, out float t) && t < best)
                {
                    best = t;
                    hitInfo = new RaycastHit { collider = c, distance = t, point = origin + dir * t };
                }
            }
            return best < float.MaxValue;
        }

        static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float t)
        {
            float tMin = 0f, tMax = float.MaxValue;
            t = 0f;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-8f)
                {
                    if (os[i] < mins[i] || os[i] > maxs[i]) return false;
                    continue;
                }
                float t1 = (mins[i] - os[i]) / ds[i], t2 = (maxs[i] - os[i]) / ds[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            t = tMin;
            return true;
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public RenderTexture targetTexture;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.SceneObjects())
                {
                    if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float aspect = (float)Screen.width / Screen.height;
            float tanHalf = (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            float depth = Math.Abs(p.z) < 1e-5f ? 1e-5f : p.z;
            float x = (p.x / (depth * tanHalf * aspect) * 0.5f + 0.5f) * Screen.width;
            float y = (p.y / (depth * tanHalf) * 0.5f + 0.5f) * Screen.height;
            return new Vector3(x, y, p.z);
        }
    }
}
