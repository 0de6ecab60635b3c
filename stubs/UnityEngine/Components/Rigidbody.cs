// Stand-in for Unity's Rigidbody (UnityEngine): plain body whose velocity Physics integrates into the position each fixed step.
namespace UnityEngine
{
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public enum RigidbodyInterpolation
    {
        None,
        Interpolate,
        Extrapolate
    }

    public sealed class Rigidbody : Component
    {
        Vector3 _velocity;
        Vector3 _angularVelocity;
        bool _sleeping;

        public float mass = 1f;
        public float drag;
        public bool isKinematic;
        public bool useGravity = true;
        public RigidbodyConstraints constraints;
        public RigidbodyInterpolation interpolation;
        public Vector3 centerOfMass;

        public Vector3 velocity
        {
            get { return _velocity; }
            set { _velocity = value; _sleeping = false; }
        }

        public Vector3 angularVelocity
        {
            get { return _angularVelocity; }
            set { _angularVelocity = value; _sleeping = false; }
        }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        public void AddForce(Vector3 force)
        {
            velocity = _velocity + force / mass * Time.fixedDeltaTime;
        }

        public void Sleep()
        {
            _sleeping = true;
            _velocity = Vector3.zero;
            _angularVelocity = Vector3.zero;
        }

        public void WakeUp()
        {
            _sleeping = false;
        }

        public bool IsSleeping()
        {
            return _sleeping;
        }

        /// <summary>
        /// Unlike Unity, the body never falls asleep on its own, only through Sleep. Gravity is
        /// fixed at -9.81 on y rather than taken from a settable Physics.gravity, and the transform
        /// moves with no collision checks.
        /// </summary>
        internal void Step(float dt)
        {
            if (isKinematic || _sleeping)
                return;
            Vector3 v = _velocity;
            if (useGravity)
                v.y += -9.81f * dt;
            v *= Mathf.Max(0f, 1f - drag * dt);
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            _velocity = v;
            if (v != Vector3.zero)
                transform.position += v * dt;
            Vector3 w = _angularVelocity;
            if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
            if (w.sqrMagnitude > 0f)
                transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * transform.rotation;
        }
    }
}
