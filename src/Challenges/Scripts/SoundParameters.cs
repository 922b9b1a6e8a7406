/*
 * Holds a sound's volume (0 to 1), pitch (-3 to 3) and loop flag, and still reads data saved under
 * the old capitalized names.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;

namespace Challenges.Scripts
{
	[System.Serializable]
	public struct SoundParameters
	{
		[FormerlySerializedAs("Volume")][Range(0, 1)] public float volume;
		[FormerlySerializedAs("Pitch")][Range(-3, 3)] public float pitch;
		[FormerlySerializedAs("Loop")] public bool loop;
	}
}
