// Stand-in for Unity's Camera (UnityEngine): Camera.main and a plain perspective/orthographic screen ray; nothing is drawn.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;

        /// <summary>
        /// When no enabled camera is tagged MainCamera, this falls back to the first enabled camera
        /// of any tag, whereas Unity returns null.
        /// </summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                {
                    if (!c.enabled)
                        continue;
                    if (c.gameObject.tag == "MainCamera")
                        return c;
                    if (first == null)
                        first = c;
                }
                return first;
            }
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float w = Screen.width, h = Screen.height;
            float halfH = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = (position.x / w * 2f - 1f) * halfH * w / h, y = (position.y / h * 2f - 1f) * halfH;
            Quaternion r = transform.rotation;
            if (orthographic)
                return new Ray(transform.position + r * new Vector3(x, y, 0f), r * Vector3.forward);
            return new Ray(transform.position, r * new Vector3(x, y, 1f));
        }
    }
}
