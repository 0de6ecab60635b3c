// Stand-in for Unity's LensFlare (UnityEngine): brightness kept, nothing is drawn.
namespace UnityEngine
{
    public sealed class LensFlare : Behaviour
    {
        public float brightness = 1f;
    }
}
