/*
 * Holds one campaign step as a ScriptableObject asset: a description with its localization key,
 * the objectives for the step, and an optional custom behaviour. InvokeCustomBehaviour applies
 * that behaviour by changing restriction flags on the CampaignController. The spawn behaviours
 * also start a contract offer or a named world event, and throw an exception when that spawn
 * fails. A behaviour value with no matching case leaves every flag as it is.
 */
using System;
using ProjectAutomata;
using UnityEngine;

namespace Campaign
{
    public class CampaignStep : ScriptableObject
    {
        public CampaignStepBehaviour customBehaviour;
        
        /// <summary>
        /// Filled from description by InitializeLocalizationKey.
        /// </summary>
        public string localizationKey;

        [TextArea]
        public string description;
        
        public CampaignObjective[] objectives;

        /// <summary>
        /// Each case changes its flags before it attempts any spawn, so when a spawn throws, the
        /// restrictions it lifted stay lifted.
        /// </summary>
        public void InvokeCustomBehaviour()
        {
            switch (customBehaviour)
            {
                // Sets all four restriction flags; the spawn cases below each clear only the flags
                // they need.
                case CampaignStepBehaviour.RestrictAll:
                    ManagerBehaviour<CampaignController>.instance.auctionsRestricted = true;
                    ManagerBehaviour<CampaignController>.instance.contractsRestricted = true;
                    ManagerBehaviour<CampaignController>.instance.dynamicEventsRestricted = true;
                    ManagerBehaviour<CampaignController>.instance.staticEventsRestricted = true;
                    break;
                // Tries the settlements in the human player's headquarters region in turn and
                // leaves the whole method on the first one that accepts a new contract; the
                // exception is thrown only if none does. Because it reads
                // Player.humanPlayer.hq.region, the human player needs a headquarters by this
                // step.
                case CampaignStepBehaviour.SpawnContractAuction:
                    ManagerBehaviour<CampaignController>.instance.contractsRestricted = false;
                    ManagerBehaviour<CampaignController>.instance.auctionsRestricted = false;
                    foreach (var settlementBase in ManagerBehaviour<SettlementManager>.instance.settlements)
                    {
                        if (settlementBase.region == Player.humanPlayer.hq.region)
                        {
                            if (settlementBase.contracts.OfferNewContract(OfferContractOptions.IgnoreMinPlayerCountWithUnlock))
                                return;
                        }
                    }
                    throw new Exception("Can't spawn auction for player hq region!");
                // Looks the event up by name in the active actor's world events. A false return
                // throws, after the dynamic-event restriction has already been cleared.
                case CampaignStepBehaviour.SpawnInvestInScience:
                    ManagerBehaviour<CampaignController>.instance.dynamicEventsRestricted = false;
                    if (!ManagerBehaviour<WorldEventManager>.instance.TriggerDynamicEvent("Invest in the Sciences", Player.activeActor.worldEvents))
                        throw new Exception("Could not trigger 'Invest in the Sciences' dynamic event.");
                    break;
                case CampaignStepBehaviour.SpawnPushingScientificBoundaries:
                    ManagerBehaviour<CampaignController>.instance.dynamicEventsRestricted = false;
                    if (!ManagerBehaviour<WorldEventManager>.instance.TriggerDynamicEvent("Pushing Scientific Boundaries", Player.activeActor.worldEvents))
                        throw new Exception("Could not trigger 'Pushing Scientific Boundaries' dynamic event.");
                    break;
                case CampaignStepBehaviour.SpawnStateBuyIn:
                    ManagerBehaviour<CampaignController>.instance.staticEventsRestricted = false;
                    if (!ManagerBehaviour<WorldEventManager>.instance.TriggerStaticEvent("State Buy In", Player.activeActor.worldEvents))
                        throw new Exception("Could not trigger 'State Buy In' static event.");
                    break;
                // This lifts the static-event restriction, then triggers a static event.
                case CampaignStepBehaviour.SpawnGlobalShortage:
                    ManagerBehaviour<CampaignController>.instance.staticEventsRestricted = false;
                    if (!ManagerBehaviour<WorldEventManager>.instance.TriggerStaticEvent("Global Shortage", Player.activeActor.worldEvents))
                        throw new Exception("Could not trigger 'Global Shortage' static event.");
                    break;
                // These four cases only toggle headquarters placement rules; they spawn nothing
                // and cannot throw.
                case CampaignStepBehaviour.EnableHeadquartersResourceRestriction:
                    ManagerBehaviour<CampaignController>.instance.headquartersMustBePlacedInRegionWithResource = true;
                    break;
                case CampaignStepBehaviour.DisableHeadquartersResourceRestriction:
                    ManagerBehaviour<CampaignController>.instance.headquartersMustBePlacedInRegionWithResource = false;
                    break;
                case CampaignStepBehaviour.EnableHeadquartersShopsRestriction:
                    ManagerBehaviour<CampaignController>.instance.headquartersMustBePlacedInRegionWithThreeShops = true;
                    break;
                case CampaignStepBehaviour.DisableHeadquartersShopsRestriction:
                    ManagerBehaviour<CampaignController>.instance.headquartersMustBePlacedInRegionWithThreeShops = false;
                    break;
            }
        }

        /// <summary>
        /// ContextMenu makes this callable from the component's context menu in the Unity
        /// inspector. It overwrites any existing key with one derived from the current description.
        /// </summary>
        [ContextMenu("Initialize Localization Key")]
        public void InitializeLocalizationKey()
        {
            localizationKey = CampaignLocalizationUtility.GetLocalizationKey(description);
        }
    }
}
