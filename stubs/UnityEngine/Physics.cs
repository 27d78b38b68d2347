// Stand-in for Unity's physics, plain: collider bounds and point/ray tests, 2D bodies that integrate forces, trigger messages; no collision solving.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public struct RaycastHit {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public class Collider : Component {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        // Stand-in only: the local box used when no renderer gives a size.
        public Vector3 size = Vector3.one;
        public Vector3 center;

        public virtual Bounds bounds {
            get {
                var s = transform.lossyScale;
                return new Bounds(transform.TransformPoint(center), new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)));
            }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
            hitInfo = default(RaycastHit);
            if (!enabled || !gameObject.activeInHierarchy) return false;
            var b = bounds;
            // Every collider is tested as its world axis-aligned bounds box, and a ray that starts
            // inside the box hits at distance zero, whereas Unity tests the collider's real shape
            // and does not report a collider that the ray starts inside.
            float tMin = 0f, tMax = maxDistance;
            Vector3 origin = ray.origin, dir = ray.direction, min = b.min, max = b.max;
            for (int i = 0; i < 3; i++) {
                float o = Axis(origin, i), d = Axis(dir, i), lo = Axis(min, i), hi = Axis(max, i);
                if (Mathf.Abs(d) < 1e-6f) {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                tMin = Mathf.Max(tMin, Mathf.Min(t1, t2));
                tMax = Mathf.Min(tMax, Mathf.Max(t1, t2));
                if (tMin > tMax) return false;
            }
            hitInfo = new RaycastHit { point = origin + dir * tMin, distance = tMin, collider = this };
            return true;
        }

        static float Axis(Vector3 v, int i) {
            return i == 0 ? v.x : i == 1 ? v.y : v.z;
        }
    }

    public class BoxCollider : Collider {
    }

    public class Collider2D : Behaviour {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        public virtual Bounds bounds { get { return new Bounds(transform.TransformPoint(offset), Vector3.zero); } }

        public virtual bool OverlapPoint(Vector2 point) {
            var b = bounds;
            return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
        }

        internal bool Active { get { return enabled && gameObject.activeInHierarchy; } }
    }

    public class BoxCollider2D : Collider2D {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        public override Bounds bounds {
            get {
                var s = transform.lossyScale;
                // Rotation only moves the offset, so the box stays aligned to the world axes,
                // whereas Unity's box collider turns with its transform.
                return new Bounds(transform.TransformPoint(offset), new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), 0f));
            }
        }
    }

    public class CircleCollider2D : Collider2D {
        public float radius { get; set; } = 0.5f;

        internal float WorldRadius { get { var s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); } }

        public override Bounds bounds {
            get { return new Bounds(transform.TransformPoint(offset), new Vector3(WorldRadius * 2f, WorldRadius * 2f, 0f)); }
        }

        public override bool OverlapPoint(Vector2 point) {
            return ((Vector2)bounds.center - point).sqrMagnitude <= WorldRadius * WorldRadius;
        }
    }

    public class Rigidbody2D : Component {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float gravityScale { get; set; } = 1f;
        public bool isKinematic { get; set; }

        public Vector2 worldCenterOfMass { get { return position; } }
        public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }
        public float rotation { get { return transform.eulerAngles.z; } set { transform.eulerAngles = new Vector3(0f, 0f, value); } }

        public void AddForce(Vector2 force) {
            if (!isKinematic) velocity += force * (Time.fixedDeltaTime / mass);
        }

        public void AddTorque(float torque) {
            if (!isKinematic) angularVelocity += torque / mass * Time.fixedDeltaTime * Mathf.Rad2Deg;
        }

        public void AddForceAtPosition(Vector2 force, Vector2 point) {
            AddForce(force);
            var r = point - position;
            AddTorque(r.x * force.y - r.y * force.x);
        }

        public Vector2 GetPointVelocity(Vector2 point) {
            var r = point - position;
            float w = angularVelocity * Mathf.Deg2Rad;
            return velocity + new Vector2(-w * r.y, w * r.x);
        }

        internal void Integrate(float dt) {
            if (isKinematic) return;
            velocity += Physics2D.gravity * gravityScale * dt;
            velocity *= 1f / (1f + drag * dt);
            angularVelocity *= 1f / (1f + angularDrag * dt);
            position += velocity * dt;
            if (angularVelocity != 0f) rotation += angularVelocity * dt;
        }
    }

    public static class Physics2D {
        static readonly HashSet<KeyValuePair<Collider2D, Collider2D>> s_Touching = new HashSet<KeyValuePair<Collider2D, Collider2D>>();

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        static IEnumerable<Collider2D> All() {
            return Object.FindObjectsOfType<Collider2D>().Where(c => c.Active);
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) {
            return All().Where(c => Overlaps(c, point, radius)).ToArray();
        }

        static bool Overlaps(Collider2D c, Vector2 p, float r) {
            if (c is CircleCollider2D circle) return ((Vector2)c.bounds.center - p).magnitude <= r + circle.WorldRadius;
            var b = c.bounds;
            var closest = new Vector2(Mathf.Clamp(p.x, b.min.x, b.max.x), Mathf.Clamp(p.y, b.min.y, b.max.y));
            return (closest - p).sqrMagnitude <= r * r;
        }

        static bool Overlaps(Collider2D a, Collider2D b) {
            if (a is CircleCollider2D ca) return Overlaps(b, a.bounds.center, ca.WorldRadius);
            if (b is CircleCollider2D) return Overlaps(b, a);
            return a.bounds.Intersects2D(b.bounds);
        }

        internal static void Step() {
            foreach (var body in Object.FindObjectsOfType<Rigidbody2D>()) body.Integrate(Time.fixedDeltaTime);
            var colliders = All().ToArray();
            var now = new HashSet<KeyValuePair<Collider2D, Collider2D>>();
            for (int i = 0; i < colliders.Length; i++)
                for (int j = i + 1; j < colliders.Length; j++) {
                    var a = colliders[i];
                    var b = colliders[j];
                    // Pairs without a trigger are skipped, so no collision messages are ever sent
                    // and bodies pass through each other, whereas Unity resolves those contacts
                    // and sends OnCollisionEnter2D, OnCollisionStay2D and OnCollisionExit2D.
                    if (!(a.isTrigger || b.isTrigger) || (a.attachedRigidbody == null && b.attachedRigidbody == null)) continue;
                    if (a.attachedRigidbody != null && a.attachedRigidbody == b.attachedRigidbody) continue;
                    if (Overlaps(a, b)) now.Add(new KeyValuePair<Collider2D, Collider2D>(a, b));
                }
            foreach (var pair in now) Send(pair, s_Touching.Contains(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
            foreach (var pair in s_Touching.Where(p => !now.Contains(p)).ToArray()) Send(pair, "OnTriggerExit2D");
            s_Touching.Clear();
            s_Touching.UnionWith(now);
        }

        static void Send(KeyValuePair<Collider2D, Collider2D> pair, string message) {
            // The message goes only to each collider's own object, whereas Unity also sends
            // trigger messages to the object of an attached Rigidbody2D.
            if (pair.Key) pair.Key.gameObject.SendMessage(message, pair.Value, SendMessageOptions.DontRequireReceiver);
            if (pair.Key && pair.Value) pair.Value.gameObject.SendMessage(message, pair.Key, SendMessageOptions.DontRequireReceiver);
        }
    }
}
