// Stand-in for Unity's physics (Rigidbody, Collider, BoxCollider, Collision, Physics), and no
// more than the game leans on: non-kinematic bodies with gravity fall in small steps against
// box colliders (axis-aligned bounds); the first contact with another collider stops the body and
// calls OnCollisionEnter on both; a trigger collider overlapping another calls OnTriggerEnter on
// both. No rotation, friction or bounce.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Each physics step moves every non-kinematic body on an active object. Move adds gravity and
    /// keeps only the static or kinematic non-trigger colliders that the body's bounds sweep
    /// through. It splits the motion into pieces of about 0.005, at most 400, or one when nothing
    /// is in the way. On the first overlap it puts the body back, zeroes its velocity and sends
    /// OnCollisionEnter once for each newly touched collider. Triggers then compares this step's
    /// overlapping pairs with the last step's. Raycast tests the same axis-aligned bounds one axis
    /// at a time.
    /// </summary>
    [Flags]
    public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotation = 112, FreezeAll = 126 }

    public class Rigidbody : Component
    {
        bool kinematic;
        public bool useGravity = true;
        public float mass = 1;
        public Vector3 linearVelocity, angularVelocity;
        public bool freezeRotation;
        /// <summary>
        /// Move never reads constraints or freezeRotation in this stub, so a body with
        /// FreezePositionY still falls, unlike Unity, which holds the frozen axes.
        /// </summary>
        public RigidbodyConstraints constraints;

        public bool isKinematic
        {
            get => kinematic;
            set { kinematic = value; if (value) Physics.ForgetContacts(this); }
        }
        public Vector3 velocity { get => linearVelocity; set => linearVelocity = value; }

        /// <summary>
        /// Does nothing in this stub. Unity wakes a sleeping body, but bodies here never sleep,
        /// since every step moves all non-kinematic bodies.
        /// </summary>
        public void WakeUp() { }

        /// <summary>A push away from the point (lowered by upwardsModifier), fading to nothing at the radius.</summary>
        public void AddExplosionForce(float force, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
        {
            Vector3 from = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 d = transform.position - from;
            float dist = (transform.position - explosionPosition).magnitude;
            if (explosionRadius > 0 && dist > explosionRadius) return;
            float scale = explosionRadius > 0 ? 1 - dist / explosionRadius : 1;
            // A force acts over one physics step.
            if (!kinematic) linearVelocity += d.normalized * force * scale * Physics.fixedStep / mass;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody
        {
            get { for (Transform t = transform; t != null; t = t.parent) { Rigidbody r = t.GetComponent<Rigidbody>(); if (r != null) return r; } return null; }
        }
        internal virtual void WorldBounds(out Vector3 min, out Vector3 max) { min = max = transform.position; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        public Vector3 center = Vector3.zero;

        internal override void WorldBounds(out Vector3 min, out Vector3 max)
        {
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = -min;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                Vector3 w = transform.TransformPoint(corner);
                min = Vector3.Min(min, w);
                max = Vector3.Max(max, w);
            }
        }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Vector3 relativeVelocity { get; internal set; }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        internal const float fixedStep = 0.02f;
        const float subStep = 0.005f;
        static readonly Dictionary<Rigidbody, HashSet<Collider>> contacts = new Dictionary<Rigidbody, HashSet<Collider>>();
        static readonly HashSet<(Collider, Collider)> triggerPairs = new HashSet<(Collider, Collider)>();

        /// <summary>Transforms are read directly, so there is nothing to push.</summary>
        public static void SyncTransforms() { }

        internal static void ForgetContacts(Rigidbody rb) => contacts.Remove(rb);
        internal static void Reset() { contacts.Clear(); triggerPairs.Clear(); }

        internal static List<Collider> Colliders() =>
            Engine.LiveObjects().Where(g => !g.IsPrefab && g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled).ToList();

        internal static bool Overlap(Collider a, Collider b)
        {
            a.WorldBounds(out Vector3 amin, out Vector3 amax);
            b.WorldBounds(out Vector3 bmin, out Vector3 bmax);
            return amin.x < bmax.x && amax.x > bmin.x && amin.y < bmax.y && amax.y > bmin.y && amin.z < bmax.z && amax.z > bmin.z;
        }

        /// <summary>Whether b lies in the box a's bounds sweep while moving by d.</summary>
        static bool Swept(Collider a, Vector3 d, Collider b)
        {
            a.WorldBounds(out Vector3 amin, out Vector3 amax);
            b.WorldBounds(out Vector3 bmin, out Vector3 bmax);
            Vector3 lo = Vector3.Min(amin, amin + d), hi = Vector3.Max(amax, amax + d);
            return lo.x < bmax.x && hi.x > bmin.x && lo.y < bmax.y && hi.y > bmin.y && lo.z < bmax.z && hi.z > bmin.z;
        }

        internal static void Step(float dt)
        {
            if (dt <= 0) return;
            List<Collider> all = Colliders();
            foreach (Rigidbody rb in Engine.LiveObjects().Where(g => !g.IsPrefab && g.activeInHierarchy)
                         .Select(g => g.GetComponent<Rigidbody>()).Where(r => r != null && !r.isKinematic).ToList())
                Move(rb, dt, all);
            Triggers(all);
        }

        static void Move(Rigidbody rb, float dt, List<Collider> all)
        {
            if (rb.useGravity) rb.linearVelocity += gravity * dt;
            Vector3 total = rb.linearVelocity * dt;
            HashSet<GameObject> own = new HashSet<GameObject>(rb.gameObject.SelfAndDescendants(true));
            List<Collider> mine = all.Where(c => !c.isTrigger && c.attachedRigidbody == rb).ToList();
            List<Collider> others = all.Where(c => !c.isTrigger && !own.Contains(c.gameObject)).ToList();
            // Moving bodies do not stop one another, and a rising body leaves what it overlaps (Unity
            // pushes them apart), so the win's explosion throws every card at once.
            others = others.Where(o => (o.attachedRigidbody == null || o.attachedRigidbody.isKinematic) && !(total.y > 0 && mine.Any(m => Overlap(m, o)))).ToList();
            // Only what the body's bounds sweep through in this step can stop it (a broad phase), so a
            // card falling in the open (e.g. a waste card put below the table) moves in one step.
            others = others.Where(o => mine.Any(m => Swept(m, total, o))).ToList();
            if (!contacts.TryGetValue(rb, out HashSet<Collider> touching)) contacts[rb] = touching = new HashSet<Collider>();
            int n = others.Count == 0 ? 1 : Math.Min(400, Math.Max(1, (int)Math.Ceiling(total.magnitude / subStep)));
            for (int i = 0; i < n; i++)
            {
                Vector3 prev = rb.transform.position;
                rb.transform.position = prev + total / n;
                List<Collider> hits = others.Where(o => mine.Any(m => Overlap(m, o))).ToList();
                if (hits.Count == 0) continue;
                rb.transform.position = prev;
                Vector3 v = rb.linearVelocity;
                rb.linearVelocity = Vector3.zero;
                foreach (Collider o in hits.Where(h => !touching.Contains(h)).ToList())
                {
                    touching.Add(o);
                    if (mine.Count == 0) continue;
                    o.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = mine[0], relativeVelocity = -v }, SendMessageOptions.DontRequireReceiver);
                    rb.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = o, relativeVelocity = v }, SendMessageOptions.DontRequireReceiver);
                }
                touching.IntersectWith(hits);
                return;
            }
            touching.Clear();
        }

        /// <summary>
        /// Here any two overlapping enabled colliders on different objects, one of them a trigger,
        /// get OnTriggerEnter, even with no Rigidbody on either, unlike Unity, which needs a
        /// Rigidbody on at least one. No OnTriggerStay or OnTriggerExit is ever sent.
        /// </summary>
        static void Triggers(List<Collider> all)
        {
            var now = new HashSet<(Collider, Collider)>();
            foreach (Collider t in all.Where(c => c.isTrigger))
                foreach (Collider o in all)
                    if (o != t && o.gameObject != t.gameObject && Overlap(t, o) && !now.Contains((o, t)))
                        now.Add((t, o));
            foreach (var pair in now.Where(p => !triggerPairs.Contains(p) && !triggerPairs.Contains((p.Item2, p.Item1))).ToList())
            {
                pair.Item1.gameObject.SendMessage("OnTriggerEnter", pair.Item2, SendMessageOptions.DontRequireReceiver);
                if (pair.Item2) pair.Item2.gameObject.SendMessage("OnTriggerEnter", pair.Item1, SendMessageOptions.DontRequireReceiver);
            }
            triggerPairs.Clear();
            triggerPairs.UnionWith(now);
        }

        /// <summary>Distance along the ray to the collider's bounds, or false when it misses.</summary>
        internal static bool Raycast(Ray ray, Collider c, out float distance)
        {
            c.WorldBounds(out Vector3 min, out Vector3 max);
            float tmin = 0, tmax = float.MaxValue;
            distance = 0;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i];
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < min[i] || o > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o) / d, t2 = (max[i] - o) / d;
                if (t1 > t2) (t1, t2) = (t2, t1);
                tmin = Math.Max(tmin, t1);
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            distance = tmin;
            return true;
        }
    }
}
