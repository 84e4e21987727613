// Stand-in for the Cloud Shadows asset's component (namespace JaldeTro): holds the values that
// steer the cloud shadows; nothing is rendered.
using System;
using UnityEngine;

namespace JaldeTro
{
  public class CloudShadows : MonoBehaviour
  {
    public float DirectionModifier;
    public float SpeedMultiplier = 1f;
    public float OpacityMultiplier = 1f;
    public float CoverageModifier;
  }

  /// <summary>One layer of cloud shadows, as listed by the game's CloudLayers asset.</summary>
  [Serializable]
  public class CloudLayerData
  {
  }
}
