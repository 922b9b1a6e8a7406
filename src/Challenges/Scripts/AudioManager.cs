using UnityEngine;

namespace Challenges.Scripts
{
    /// <summary>
    /// Plays the game's sounds by name. One instance lives across scenes; each Sound gets its own
    /// AudioSource on this object when the manager wakes.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        public static AudioManager Instance { get; private set; }

        [SerializeField] private Sound[] sounds = new Sound[0];

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
            foreach (var sound in sounds)
            {
                sound.source = gameObject.AddComponent<AudioSource>();
            }
        }

        public void PlaySound(string soundName)
        {
            Sound sound = Find(soundName);
            if (sound != null) sound.Play();
        }

        public void StopSound(string soundName)
        {
            Sound sound = Find(soundName);
            if (sound != null) sound.Stop();
        }

        private Sound Find(string soundName)
        {
            foreach (var sound in sounds)
            {
                if (sound.Name == soundName) return sound;
            }

            Debug.LogWarning("AudioManager: no sound named " + soundName);
            return null;
        }
    }
}
