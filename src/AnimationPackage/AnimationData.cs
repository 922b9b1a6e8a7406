/*
 * Declares the easing curves and the kinds of animation effect (fades, scales, pop-in, slides,
 * reveals, rotation, floating and shaking) as plain enums.
 */
using UnityEngine;

namespace AnimationPackage
{
    public enum AnimationEasing
    {
        Linear,
        EaseIn,
        EaseOut,
        EaseInOut,
        SmoothStep,
        Overshoot,
    }

    public enum AnimationKind
    {
        Fade,
        FadeIn,
        FadeOut,
        Scale,
        ScaleIn,
        ScaleOut,
        ScalePulse,
        PopIn,
        SlideUp,
        SlideDown,
        SlideLeft,
        SlideRight,
        RevealIn,
        RevealOut,
        Rotate,
        Float,
        Shake,          
    }
}
