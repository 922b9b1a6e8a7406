/*
 * Holds a named clip with its volume, pitch and loop settings. Play copies these onto the assigned
 * AudioSource every time before starting it, so source must be set before Play or Stop is called.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Challenges.Scripts
{
    [System.Serializable]
    public class Sound
    {
        [SerializeField] private string name = string.Empty;
        public string Name => name;
    
        [SerializeField] private AudioClip clip;
        public AudioClip Clip => clip;
        
        [SerializeField] private SoundParameters parameters;
        public SoundParameters Parameters => parameters;
       
        [FormerlySerializedAs("Source"), HideInInspector]
        public AudioSource source;
        public void Play()
        {
            source.clip = Clip;

            source.volume = Parameters.volume;
            source.pitch = Parameters.pitch;
            source.loop = Parameters.loop;

            source.Play();
        }

        public void Stop()
        {
            source.Stop();
        }
    }
}
