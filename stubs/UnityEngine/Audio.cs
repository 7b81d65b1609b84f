// Stands in for the Unity engine: audio sources keep their state; nothing is heard, the host hears of it through Played
// and Stopped.
using System;

namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        // Stand-in only: raised by Play and PlayOneShot so the host can log sounds and music.
        public static event Action<AudioSource, AudioClip> Played;

        // Stand-in only: raised by Stop when the source was playing.
        public static event Action<AudioSource> Stopped;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Played?.Invoke(this, clip);
        }

        public void Stop()
        {
            if (!isPlaying) return;
            isPlaying = false;
            Stopped?.Invoke(this);
        }

        public void PlayOneShot(AudioClip clip) => Played?.Invoke(this, clip);
    }
}
