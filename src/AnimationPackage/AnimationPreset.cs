/*
 * A ScriptableObject asset that holds the settings for one UI animation: its kind, delay, looping,
 * easing, duration and time source, alpha and vector endpoints, and overshoot and shake amounts.
 * It only stores values, and the Range and Min attributes keep them in bounds when they are edited
 * in the inspector.
 */
using UnityEngine;

namespace AnimationPackage
{
    [CreateAssetMenu(menuName = "PixelJr/Animation Preset", fileName = "AnimPreset_")]
    public class AnimationPreset : ScriptableObject
    {
        [Header("Core")]
        public AnimationKind kind;
        [Min(0f)] public float delay = 0f;
        public bool loop = false;
        public bool pingPong = false;

        [Header("Alpha")]
        [Range(0f, 1f)] public float fromAlpha = 0f;
        public AnimationEasing easing = AnimationEasing.EaseInOut;
        [Min(0.01f)] public float duration = 0.35f;
        public bool useUnscaledTime = true;
        [Range(0f, 1f)] public float toAlpha = 1f;

        [Header("Vector")]
        public Vector3 fromVector = Vector3.zero;
        public Vector3 toVector = Vector3.one;

        [Header("Extra")]
        [Range(1f, 2f)] public float popOvershoot = 1.12f;
        [Min(0f)] public float shakeMagnitude = 12f;
    }
}
