/*
 * Supplies slider labels and tooltips that show the area-of-effect radius for each modifier level
 * of a building. Setting building caches its discoverer and AoE modifier components. Both text
 * getters ask the discoverer for the radius at the given index and insert it into a format string.
 */
using UnityEngine;

namespace ProjectAutomata
{
  [LocalizedType]
  public class AoESliderViewModel : MonoBehaviour, IUnlockableModifierValueLabelProvider, IUnlockableModifierValueTooltipProvider
  {
    private Building _building;

    public BuildingAoEModifier modifier { get; private set; }

    [Tooltip("Format Parameters:\n{0} - AoE Radius")]
    [TextArea]
    public string labelFormat = "{0}";

    [Tooltip("Format Parameters:\n{0} - AoE Radius")]
    [TextArea]
    public string tooltipFormat = "{0}";

    private BuildingDiscoverer _discoverer;

    public Building building
    {
      get => _building;
      set
      {
        // Components are looked up only when the building actually changes, and a null building
        // clears both cached references.
        if (_building != value)
        {
          _building = value;
          _discoverer = _building?.GetComponent<BuildingDiscoverer>();
          modifier = _building?.GetComponent<BuildingAoEModifier>();
        }
      }
    }

    public string GetLabel(int index)
    {
      try
      {
        return string.Format(labelFormat, _discoverer.GetAoERadius(index));
      }
      catch (System.FormatException)
      {
        return labelFormat;
      }
    }

    public string GetTooltip(int index)
    {
      try
      {
        return string.Format(tooltipFormat, _discoverer.GetAoERadius(index));
      }
      catch (System.FormatException)
      {
        return tooltipFormat;
      }
    }
  }
}
