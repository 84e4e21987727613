/*
 * Exposes an AnimationCurve as a serializable, overridable post-processing parameter.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    [Serializable]
    public sealed class AnimationCurveParameter : ParameterOverride<AnimationCurve>
    {
    }
}
