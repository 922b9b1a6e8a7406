// Stand-in for UnityEngine's AudioSource and AudioClip and UnityEngine.Audio's AudioMixerGroup: nothing is heard, the source keeps its state and clock.
using System;

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? samples / (float)frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public Audio.AudioMixerGroup outputAudioMixerGroup;

        private bool _playing, _paused;
        private float _time;

        /// <summary>Playing: true from Play until Stop, Pause or the end of a clip that does not loop.</summary>
        public bool isPlaying => _playing && !_paused;
        /// <summary>Playback position in seconds.</summary>
        public float time { get => _time; set => _time = Math.Max(0f, value); }

        // Unity starts a source set to play on awake each time it is enabled.
        private void OnEnable()
        {
            if (playOnAwake && clip != null) Play();
        }

        private void OnDisable() => Stop();

        public void Play()
        {
            if (clip == null) return;
            _playing = true;
            _paused = false;
            _time = 0f;
        }

        public void Stop()
        {
            _playing = _paused = false;
            _time = 0f;
        }

        public void Pause()
        {
            if (_playing) _paused = true;
        }

        public void UnPause() => _paused = false;

        /// <summary>Plays a clip over whatever the source plays; nothing is heard and the source's state does not change.</summary>
        public void PlayOneShot(AudioClip oneShotClip, float volumeScale = 1f) { }

        protected internal override void EngineUpdate()
        {
            if (!isPlaying) return;
            if (clip == null) { Stop(); return; }
            _time += Time.deltaTime * Math.Abs(pitch);
            float length = clip.length;
            if (_time < length) return;
            if (loop && length > 0f) _time %= length;
            else Stop();
        }
    }
}
