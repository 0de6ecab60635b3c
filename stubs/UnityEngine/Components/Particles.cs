// Stand-in for Unity's ParticleSystem and legacy ParticleEmitter (UnityEngine): play and emit state kept, no particles are drawn.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public bool playOnAwake = true;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem p in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this })
                p.isPlaying = true;
        }

        public void Stop()
        {
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
                p.isPlaying = false;
        }

        // No particles are simulated, so there are none to remove.
        public void Clear()
        {
        }
    }

    public class ParticleEmitter : Component
    {
        public bool emit = true;
    }
}
