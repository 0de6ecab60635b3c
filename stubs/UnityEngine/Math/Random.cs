// Stand-in for Unity's Random (UnityEngine): seeded pseudo-random numbers.
namespace UnityEngine
{
    public sealed class Random
    {
        static int s_Seed = System.Environment.TickCount;
        /// <summary>
        /// Seeded System.Random, so one seed gives a different sequence here than Unity's own
        /// generator does.
        /// </summary>
        static System.Random s_Rng = new System.Random(s_Seed);

        public static int seed
        {
            get { return s_Seed; }
            set { s_Seed = value; s_Rng = new System.Random(value); }
        }

        // 0..1, both ends included
        public static float value
        {
            get { return (float)(s_Rng.Next(0, 16777217) / 16777216.0); }
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        public static int Range(int min, int max)
        {
            return min < max ? s_Rng.Next(min, max) : min;
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = (float)(s_Rng.NextDouble() * 2.0 * System.Math.PI);
                float r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
            }
        }
    }
}
