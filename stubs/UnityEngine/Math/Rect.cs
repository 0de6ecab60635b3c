// Stand-in for Unity's Rect (UnityEngine): 2D rectangle from a position (x, y) and a size.
using System.Globalization;

namespace UnityEngine
{
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public void Set(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMin
        {
            get { return x; }
            set { width += x - value; x = value; }
        }

        public float yMin
        {
            get { return y; }
            set { height += y - value; y = value; }
        }

        public float xMax
        {
            get { return x + width; }
            set { width = value - x; }
        }

        public float yMax
        {
            get { return y + height; }
            set { height = value - y; }
        }

        /// <summary>
        /// Read-only here, while Unity's Rect.center also has a setter that moves the rect and
        /// keeps its size.
        /// </summary>
        public Vector2 center { get { return new Vector2(x + width * 0.5f, y + height * 0.5f); } }

        public bool Contains(Vector2 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        public override string ToString()
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            return "(x:" + x.ToString("F2", c) + ", y:" + y.ToString("F2", c) + ", width:" + width.ToString("F2", c) + ", height:" + height.ToString("F2", c) + ")";
        }
    }
}
