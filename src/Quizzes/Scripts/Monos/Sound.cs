/*
 * Pairs a named audio clip with its playback settings. Play copies the clip, volume, pitch and
 * loop onto the assigned AudioSource and starts it, so source must be set before Play or Stop.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Quizzes.Scripts.Monos
{
    [System.Serializable]
    public class Sound
    {
        public string Name => name;

        public AudioClip Clip => clip;

        public SoundParameters Parameters => parameters;
        
        [SerializeField]
        private string name = string.Empty;
        
        [SerializeField]
        private AudioClip clip;

        [SerializeField]
        private SoundParameters parameters;

        /// <summary>
        /// Keeps values serialized under the old field name Source.
        /// </summary>
        [FormerlySerializedAs("Source")]
        [HideInInspector]
        public AudioSource source;

        public void Play()
        {
            source.clip = Clip;
            
            source.volume = Parameters.volume;
            source.pitch = Parameters.pitch;
            source.loop = Parameters.loop;
            
            source.Play();
        }

        public void Stop() => source.Stop();
    }
}
