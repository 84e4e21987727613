/*
 * Builds one view model per efficiency level of a building's BuildingEfficiency component and
 * keeps them in step with it. Assigning building rebuilds the list. Clicking an entry raises
 * selected, which routes back to SetEfficiencyIndex, and the selection moves only if the component
 * accepts the change. Every frame, Update pulls the component's current index and refreshes each
 * entry's unlocked state, percentage and production time modifier, so changes made elsewhere show
 * up without a rebuild.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
  public class BuildingEfficiencyViewModel : MonoBehaviour
  {
    /// <summary>
    /// Display data for one efficiency level; most text properties read the component live for this
    /// entry's index.
    /// </summary>
    public class BuildingEfficiencyValueViewModel
    {
      private LazyComponentRef<PolluterBuilding> _polluter;
      private PolluterBuilding polluter => _polluter.Get(_building);

      private Building _building;
      private BuildingEfficiency _efficiency;

      public event System.Action<int> selected;

      public Building building
      {
        get => _building;
        set
        {
          if (_building != value)
          {
            _building = value;
            _efficiency = _building.GetComponent<BuildingEfficiency>();
          }
        }
      }

      public int index { get; set; }
      public bool isFirst { get; set; }
      public bool isLast { get; set; }
      public bool isMiddle => !isFirst && !isLast;
      public int value { get; set; }
      public bool isSelected { get; set; }
      public bool unlocked { get; set; }
      public string upkeepCost => Currency.ToString(_efficiency.GetUpkeepForIndex(index));
      public float upkeepModifier { get; set; }
      /// <summary>
      /// Shows the modifier as a signed percentage, so 0.25 becomes +25 and -0.1 becomes -10.
      /// </summary>
      public string formattedUpkeepModifier => $"{upkeepModifier * 100:+0.#;-0.#}";
      public float productionTimeValue => _efficiency.GetProductionTimeFor(index);
      public string pollutionValue
      {
        get
        {
          return $"{(polluter?.GetPollutionForEfficiency(efficiencyValue) * 100):0.#}";
        }
      }
      public string pollutionModifier
      {
        get
        {
          return $"{(polluter?.GetPollutionModifierForEfficiency(efficiencyValue) * 100):0.#}";
        }
      }
      public string productionTime => $"{productionTimeValue:0.#}";
      public float productionTimeModifier { get; set; }
      public string formattedProductionTimeModifier => $"{productionTimeModifier * 100:+0.#;-0.#}";
      public bool infiniteProductionTime => float.IsInfinity(productionTimeValue);

      /// <summary>
      /// Falls back to 0 when the building has no BuildingEfficiency, and the pollution texts come
      /// out empty when it has no PolluterBuilding.
      /// </summary>
      private float efficiencyValue => _efficiency?.GetBasicEfficiencyAtIndex(index) ?? 0f;

      public void Select()
      {
        selected?.Invoke(index);
      }
    }

    public List<BuildingEfficiencyValueViewModel> values { get; } = new List<BuildingEfficiencyValueViewModel>();

    private Building _building;
    [GameDataObjectProperty(typeof(HelpInfo), null)] public HelpInfo help;
    private BuildingEfficiency _efficiency;
    private int _selectedButtonIndex;

    public Building building
    {
      get => _building;
      set
      {
        if (_building != value)
        {
          _building = value;
          UpdateValues();
        }
      }
    }

    public void SetEfficiencyIndex(int efficiencyIndex)
    {
      // Without an efficiency component there is nothing to set, and the selection marks change
      // only if the component accepts the index.
      if (!_efficiency) return;
      if (_efficiency.SetEfficiencyIndex(efficiencyIndex))
      {
        foreach (var v in values)
        {
          v.isSelected = v.index == efficiencyIndex;
        }
        _selectedButtonIndex = efficiencyIndex;
      }
    }

    private void UpdateValues()
    {
      // Handlers are removed from the old entries before the list is cleared, so discarded entries
      // can no longer change the efficiency.
      foreach (var p in values)
      {
        p.selected -= OnValueSelected;
      }
      values.Clear();
      _efficiency = building.GetComponent<BuildingEfficiency>();
      if (!_efficiency) return;
      var numIndexes = _efficiency.basicEfficiencyModifierValues.Length;

      for (var i = 0; i < numIndexes; i++)
      {
        var efficiencyPercentage = EfficiencyPercentageAtIndex(i);
        var productionModifierPercentage = ProductionTimeModifierPercentageAtIndex(i);
        // A stored multiplier of 1.25 gives +0.25, which is shown as +25.
        var upkeepModifierPercentage = _efficiency.upkeepModifierValues[i] - 1f;

        // First and last flags are set only when there are more than two levels, so a two-level
        // building shows both entries as middle ones.
        var value = new BuildingEfficiencyValueViewModel
        {
          building = building,
          index = i,
          isFirst = numIndexes > 2 && i == 0,
          isLast = numIndexes > 2 && i == (numIndexes - 1),
          value = efficiencyPercentage,
          productionTimeModifier = productionModifierPercentage,
          upkeepModifier = upkeepModifierPercentage,
          isSelected =  (_efficiency.efficiencyIndex == i)
        };

        value.selected += OnValueSelected;

        values.Add(value);
      }
    }

    private int EfficiencyPercentageAtIndex(int efficiencyIndex)
    {
      // A basic efficiency of 0.754 gives 75.4, which rounds to 75.
      return Mathf.RoundToInt(100f * _efficiency.GetBasicEfficiencyAtIndex(efficiencyIndex));
    }

    private float ProductionTimeModifierPercentageAtIndex(int efficiencyIndex)
    {
      var efficiency = _efficiency.GetBasicEfficiencyAtIndex(efficiencyIndex);
      // Turns efficiency into the extra production time it implies: 0.8 gives 0.25 and 0.5 gives
      // 1.
      efficiency = ((1f - efficiency) / efficiency);
      return efficiency;
    }

    private void OnValueSelected(int efficiencyIndex)
    {
      SetEfficiencyIndex(efficiencyIndex);
    }

    private void Update()
    {
      if (!_efficiency) return;
      // Resyncs the selection when the component's index was changed by something other than this
      // view.
      if (_selectedButtonIndex != _efficiency.efficiencyIndex)
      {
        SetEfficiencyIndex(_efficiency.efficiencyIndex);
      }
      for (var i = 0; i < values.Count; i++)
      {
        var viewModel = values[i];
        viewModel.unlocked = _efficiency.CanSetEfficiencyModifier(i);
        viewModel.value = EfficiencyPercentageAtIndex(i);
        viewModel.productionTimeModifier = ProductionTimeModifierPercentageAtIndex(i);
      }
    }

    public void ShowHelp()
    {
      if (help)
      {
        ManagerBehaviour<HelpManager>.instance.Show(help);
      }
    }
  }
}
