/*
 * Matches a construction bar entry for a connectivity network against three settings once the base
 * checks pass. These are whether the entry is the one-way variant, the network name compared
 * without regard to case, and the tier number. Any mismatch rejects the target.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using UI.DataBindings;


namespace ProjectAutomata
{
    public class ConstructionBarNetworkEntryTutorialObjectiveTarget : TutorialObjectiveTarget
    {
        [GameDataObjectProperty(typeof(ConnectivityNetwork))]
        public ConnectivityNetwork network;
        public int tier;
        public bool oneWay;

        public override bool IsObjectiveTarget(ClickGameObjectTutorialObjective objective)
        {
            if (!base.IsObjectiveTarget(objective))
                return false;

            var listElement = GetComponentInParent<DataBindingListElement>();
            
            var viewModel = (ConnectivityNetworkConstructionBarMenuEntryViewModel) listElement.cachedObject;
            // The as test tells the one-way entry apart. The direct cast above needs the bound
            // object to be a network entry in either case.
            var viewModelOneWay = listElement.cachedObject as OneWayConstructionBarMenuEntryViewModel;

            // Rejects when oneWay is set but the entry is a plain one, or the reverse.
            if (oneWay && viewModelOneWay == null ||
                !oneWay && viewModelOneWay != null)
                return false;
            
            // Names are compared ignoring case, so road and Road match.
            if (!string.Equals(viewModel.network.networkName, network.networkName, StringComparison.OrdinalIgnoreCase))
                return false;
            
            if (viewModel.tier.tier != tier)
                return false;
            
            return true;
        }
    }
}
