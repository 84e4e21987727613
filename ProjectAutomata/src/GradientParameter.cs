/*
 * Lets post-processing settings hold a Gradient as an overridable parameter.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    [Serializable]
    public class GradientParameter : ParameterOverride<Gradient>
    {
    }
}
