/*
 * Backs the headquarters overview screen. A MonoBehaviour view model finds the active player's
 * Headquarters and, on Awake, builds one entry for each visuals config asset whose tier is not
 * zero, sorted by visualization index. Entries hold no copy of headquarters state. Each property
 * reads through the parent's hq property on every access, so active, cost, lock and effect values
 * follow the headquarters without a rebuild. Selecting an entry asks the headquarters to switch to
 * that visuals config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    [LocalizedType]
    public class HQOverviewUIViewModel : MonoBehaviour
    {
        public List<HQOverviewVisualsEntryUIViewModel> visualsEntries { get; } = new List<HQOverviewVisualsEntryUIViewModel>();

        private Headquarters _hq;

        public Headquarters hq
        {
            get
            {
                // The actor check runs before the cache, so a non-player active actor gets null
                // even after a headquarters was cached.
                if (!(Player.activeActor is IPlayer player)) return null;
                if (_hq) return _hq;
                // The lookup result is cached in _hq, so later reads skip GetComponent until the
                // cached object reads as destroyed.
                return _hq = player.hq?.GetComponent<Headquarters>();
            }
        }

        /// <summary>
        /// {0} is the group name and {1} the modifier; the three-part custom format gives 12.5
        /// -&gt; "+12.5", -3 -&gt; "-3" and 0 -&gt; "0".
        /// </summary>
        [TextArea] public string modifierFormat = "{0} prices {1:+0.##;-0.##;0}%";

        public string totalAssets => Currency.ToString(hq?.totalAssets ?? 0);

        public int seed => World.seed;

        public bool hasVariations => visualsEntries.Count > 0;

        public void RelocateHq()
        {
            (Player.activeActor as IPlayer)?.hqRelocation.RelocateHq();
        }

        /// <summary>
        /// Dereferences hq without a check, so it relies on Awake having confirmed a headquarters
        /// exists; the pooled asset list is handed back once the entries are built.
        /// </summary>
        private void UpdateVisualsEntries()
        {
            var allAssets = GameData.instance.GetAssets<HeadquartersVisualsConfig>();
            foreach (var asset in allAssets)
            {
                // Tier 0 configs get no entry.
                if (asset.tier == 0) continue;
                visualsEntries.Add(new HQOverviewVisualsEntryUIViewModel(this, asset, asset.tier, hq.GetVisualsConstructionBarIcon(asset), modifierFormat));
            }
            // Sorting uses the entries' CompareTo, so the UI order is by visualizationIndex.
            visualsEntries.Sort();
            ListPool<HeadquartersVisualsConfig>.Return(allAssets);
        }

        void Awake()
        {
            // With no headquarters, the list stays empty and hasVariations reads false.
            if (!hq)
            {
                Debug.LogError("Player had no headquarters.");
                return;
            }

            UpdateVisualsEntries();
        }
    }

    /// <summary>
    /// One selectable visuals option, backed by a config asset and its tier.
    /// </summary>
    public class HQOverviewVisualsEntryUIViewModel : IComparable<HQOverviewVisualsEntryUIViewModel>
    {
        private readonly HQOverviewUIViewModel _parentViewModel;
        private readonly HeadquartersVisualsConfig _visualsType;
        private readonly int _visualsTier;
        private string _modifierTooltipFormat;

        public HQOverviewVisualsEntryUIViewModel(
            HQOverviewUIViewModel parentViewModel,
            HeadquartersVisualsConfig visualsType,
            int visualsTier,
            Sprite icon,
            string modifierTooltipFormat)
        {
            _parentViewModel = parentViewModel;
            _visualsType = visualsType;
            _visualsTier = visualsTier;
            this.icon = icon;
            _modifierTooltipFormat = modifierTooltipFormat;
        }

        public Sprite icon { get; }

        /// <summary>
        /// False when there is no headquarters.
        /// </summary>
        public bool active => hq?.visualsType == _visualsType;

        public string cost => Currency.ToString(hq?.GetVisualsCost(_visualsType) ?? 0);

        public string effects => string.Join("\n", _visualsType.priceModifiers.Select(GetModifierTooltip));

        /// <summary>
        /// Reads as locked when there is no headquarters, as well as when the headquarters reports
        /// the config as locked.
        /// </summary>
        public bool locked => !hq || !hq.AreVisualsUnlocked(_visualsType);

        public int requiredUnlocks => hq ? hq.GetRequiredUnlocksForVisuals(_visualsType) : 0;

        /// <summary>
        /// An unset tech-tree category gives an empty string.
        /// </summary>
        public string techTreeCategory => _visualsType.techTreeCategory ? _visualsType.techTreeCategory.categoryName : "";

        private Headquarters hq => _parentViewModel.hq;
        
        private string GetModifierTooltip(HeadquartersVisualsConfig.PriceModifier modifier)
        {
            // An empty group name falls back to the first category's name, so such a modifier
            // needs at least one category.
            var groupName = !string.IsNullOrEmpty(modifier.groupName) ? modifier.groupName : modifier.categories[0].categoryName;
            return string.Format(_modifierTooltipFormat, groupName, modifier.modifier);
        }

        public int CompareTo(HQOverviewVisualsEntryUIViewModel other)
        {
            return _visualsType.visualizationIndex.CompareTo(other._visualsType.visualizationIndex);
        }

        public void Select()
        {
            // A refused switch is only logged; the caller gets no result.
            if (!hq.SetVisuals(_visualsType))
                Debug.Log($"Could not set visuals {_visualsType} T{_visualsTier}.");
        }

        public void RevertToDefault()
        {
            hq.SetDefaultVisuals();
        }
    }
}
