// Stand-in for Unity's Physics and RaycastHit (UnityEngine): integrates rigidbodies, sends trigger messages, raycasts and overlaps against collider bounds.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }

        public Rigidbody rigidbody
        {
            get { return collider != null ? collider.attachedRigidbody : null; }
        }
    }

    public class Physics
    {
        public const int DefaultRaycastLayers = -5;

        static Dictionary<long, Collider[]> _touching = new Dictionary<long, Collider[]>();

#pragma warning disable CA2255
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Init()
        {
            Host.PhysicsStep = Simulate;
        }

        static void Simulate(float dt)
        {
            foreach (Rigidbody r in Object.FindObjectsOfType<Rigidbody>())
                r.Step(dt);

            var colliders = new List<Collider>();
            var bounds = new List<Bounds>();
            var bodies = new List<Rigidbody>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled)
                    continue;
                colliders.Add(c);
                bounds.Add(c.WorldBounds());
                bodies.Add(c.attachedRigidbody);
            }

            var now = new Dictionary<long, Collider[]>();
            var enter = new List<Collider[]>();
            var stay = new List<Collider[]>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if (!a.isTrigger && !b.isTrigger)
                        continue;
                    if (bodies[i] == null && bodies[j] == null || bodies[i] != null && bodies[i] == bodies[j])
                        continue;
                    // Unity tests the colliders' shapes; here only their axis-aligned world bounds
                    // must intersect, so a sphere or rotated box triggers over its larger bounding
                    // box.
                    if (!bounds[i].Intersects(bounds[j]))
                        continue;
                    long key = Key(a, b);
                    var pair = new[] { a, b };
                    now[key] = pair;
                    (_touching.ContainsKey(key) ? stay : enter).Add(pair);
                }
            }
            var exit = new List<Collider[]>();
            foreach (var kv in _touching)
                if (!now.ContainsKey(kv.Key))
                    exit.Add(kv.Value);
            _touching = now;

            foreach (var p in enter) Send("OnTriggerEnter", p);
            foreach (var p in stay) Send("OnTriggerStay", p);
            foreach (var p in exit) Send("OnTriggerExit", p);
        }

        static long Key(Collider a, Collider b)
        {
            long x = (uint)a.GetInstanceID(), y = (uint)b.GetInstanceID();
            return x < y ? (x << 32) | y : (y << 32) | x;
        }

        static void Send(string message, Collider[] pair)
        {
            SendTo(message, pair[0], pair[1]);
            SendTo(message, pair[1], pair[0]);
        }

        static void SendTo(string message, Collider self, Collider other)
        {
            if (self == null)
                return;
            GameObject go = self.gameObject;
            Rigidbody body = self.attachedRigidbody;
            GameObject bodyGo = body != null ? body.gameObject : null;
            go.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            if (bodyGo != null && bodyGo != go)
                bodyGo.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float distance)
        {
            RaycastHit hit;
            return Raycast(new Ray(origin, direction), out hit, distance, DefaultRaycastLayers);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask)
        {
            RaycastHit hit;
            return Raycast(new Ray(origin, direction), out hit, distance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0)
                    continue;
                // Unlike Unity, hits are found against each collider's axis-aligned world bounds,
                // not its shape, so a sphere or rotated box is hit at its bounding box and the
                // normal is the nearest face of that box.
                Bounds b = c.WorldBounds();
                float t;
                // As in Unity, a ray that starts inside a collider does not hit it.
                if (b.Contains(ray.origin) || !b.IntersectRay(ray, out t) || t > distance || found && t >= hitInfo.distance)
                    continue;
                found = true;
                Vector3 p = ray.GetPoint(t);
                hitInfo = new RaycastHit { collider = c, point = p, distance = t, normal = Normal(b, p) };
            }
            return found;
        }

        static Vector3 Normal(Bounds b, Vector3 p)
        {
            Vector3 lo = b.min, hi = b.max, n = Vector3.zero;
            float best = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float dl = Mathf.Abs(p[i] - lo[i]), dh = Mathf.Abs(p[i] - hi[i]);
                if (dl < best) { best = dl; n = Vector3.zero; n[i] = -1f; }
                if (dh < best) { best = dh; n = Vector3.zero; n[i] = 1f; }
            }
            return n;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            var result = new List<Collider>();
            // Distance is measured to each collider's bounding box rather than to its shape as in
            // Unity, so a collider is returned once the sphere reaches a corner of its box.
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
                if (c.enabled && c.WorldBounds().SqrDistance(position) <= radius * radius)
                    result.Add(c);
            return result.ToArray();
        }
    }
}
