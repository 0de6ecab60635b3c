// Stand-in for Unity's Collider, BoxCollider and SphereCollider (UnityEngine): enabled, isTrigger, attachedRigidbody and world bounds.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody r = t.GetComponent<Rigidbody>();
                    if (r != null)
                        return r;
                }
                return null;
            }
        }

        public Bounds bounds
        {
            get { return WorldBounds(); }
        }

        /// <summary>
        /// Colliders other than box and sphere get an empty box at the transform's position here,
        /// not bounds taken from their shape as in Unity.
        /// </summary>
        internal virtual Bounds WorldBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }

        internal Vector3 LossyScale()
        {
            Vector3 s = Vector3.one;
            for (Transform t = transform; t != null; t = t.parent)
                s = Vector3.Scale(s, t.localScale);
            return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
        }

        internal Bounds Box(Vector3 center, Vector3 halfSize)
        {
            Quaternion r = transform.rotation;
            Vector3 scale = LossyScale();
            Vector3 h = Vector3.Scale(halfSize, scale);
            Vector3 ax = r * new Vector3(h.x, 0f, 0f), ay = r * new Vector3(0f, h.y, 0f), az = r * new Vector3(0f, 0f, h.z);
            Vector3 ext = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y), Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
            return new Bounds(transform.position + r * Vector3.Scale(center, scale), ext * 2f);
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Bounds WorldBounds()
        {
            return Box(center, size * 0.5f);
        }
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Bounds WorldBounds()
        {
            Vector3 s = LossyScale();
            float r = radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z));
            return new Bounds(transform.position + transform.rotation * Vector3.Scale(center, s), Vector3.one * (2f * r));
        }
    }
}
