// Stand-in for Unity's AudioSource, AudioClip and AudioListener (UnityEngine): play state kept against Time.time, no sound is made.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }

    public sealed class AudioSource : Behaviour
    {
        // Stand-in record of PlayClipAtPoint calls (clip and position), for the host and tests.
        public static readonly List<KeyValuePair<AudioClip, Vector3>> PlayedAtPoint = new List<KeyValuePair<AudioClip, Vector3>>();

        bool _playing;
        float _start;

        public AudioClip clip;
        public bool mute;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        /// <summary>
        /// Nothing here starts playback when the source wakes, unlike Unity, so playOnAwake is only
        /// stored.
        /// </summary>
        public bool playOnAwake = true;

        public bool isPlaying
        {
            get
            {
                if (_playing && !loop && clip != null && clip.length > 0f && Time.time >= _start + clip.length / Mathf.Max(Mathf.Abs(pitch), 0.0001f))
                    _playing = false;
                return _playing;
            }
        }

        public void Play()
        {
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay)
        {
            _playing = true;
            _start = Time.time + delay;
        }

        public void Stop()
        {
            _playing = false;
        }

        /// <summary>
        /// Unity plays the clip from a temporary object that is then destroyed; this stub only
        /// records the call.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            PlayedAtPoint.Add(new KeyValuePair<AudioClip, Vector3>(clip, position));
        }
    }
}
