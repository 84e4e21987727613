/*
 * Keeps the list of view models that the world event UI shows. There is one for each active world
 * event of the human player and one for each PR and marketing event that player runs in a
 * settlement. On world ready it subscribes to the player's activated and ended events and to each
 * settlement's PR event source, then replays events that are already active so the list matches
 * the current state. OnDestroy removes the same subscriptions. _eventToViewModel lets an ending
 * world event find its view model, while PR view models are removed by matching their event. It
 * also supplies the localized format strings and tag names that child view models read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata {
public class WorldEventManagerViewModel : MonoBehaviour, IWorldReadyListener {

    public void OnWorldBecameReady(bool isLoadedFromSavegame) {
        Player.humanPlayer.worldEvents.eventActivated += OnEventActivated;
        Player.humanPlayer.worldEvents.eventEnded += OnEventEnded;

        // Events that became active before this listener subscribed never raise eventActivated for
        // it, so they are fed through the same handler here.
        foreach (StaticWorldEvent evt in Player.humanPlayer.worldEvents
                .GetActiveStaticEvents()) {
            OnEventActivated(evt);
        }

        foreach (DynamicWorldEvent evt in Player.humanPlayer.worldEvents
                .GetActiveDynamicEvents()) {
            OnEventActivated(evt);
        }

        foreach (var settlement in ManagerBehaviour<SettlementManager>.instance
                .settlements) {
            var prEvents = settlement.Get<PrAndMarketingEventSource>();
            if (prEvents) {
                // The cast gives the method group the event's delegate type. Unsubscribing later
                // with the same method group works because delegates compare equal by target and
                // method.
                prEvents.onEventActivatedEvent +=
                    (Action<PrAndMarketingEvent, Settlement, IActor>)
                    OnPrEventActivated;
                prEvents.onEventDeactivatedEvent +=
                    (Action<PrAndMarketingEvent, Settlement, IActor>)
                    OnPrEventEnded;

                // Load in an event that was active during save
                if (isLoadedFromSavegame && prEvents.activeEvent != null) {
                    // If the settlement is not a Settlement, the as cast passes null as the
                    // settlement.
                    OnPrEventActivated(prEvents.activeEvent,
                            settlement as Settlement, prEvents.targetedActor);
                }
            }
        }
    }

    /// <summary>
    /// Player.humanPlayer and the settlement manager are tested first because either may already be
    /// gone when this object is torn down.
    /// </summary>
    private void OnDestroy() {
        if (Player.humanPlayer) {
            Player.humanPlayer.worldEvents.eventActivated -= OnEventActivated;
            Player.humanPlayer.worldEvents.eventEnded -= OnEventEnded;
        }

        if (ManagerBehaviour<SettlementManager>.instance) {
            foreach (var settlement in ManagerBehaviour<SettlementManager>.instance
                    .settlements) {
                var prEvents = settlement.Get<PrAndMarketingEventSource>();
                if (prEvents) {
                    prEvents.onEventActivatedEvent -=
                        (Action<PrAndMarketingEvent, Settlement, IActor>)
                        OnPrEventActivated;
                    prEvents.onEventDeactivatedEvent -=
                        (Action<PrAndMarketingEvent, Settlement, IActor>)
                        OnPrEventEnded;
                }
            }
        }
    }

    public void Expand(WorldEventViewModel e) {
        // Collapsing everything first means that at most one event view model is expanded after
        // this call.
        CollapseAll();
        e.expanded = true;

        // Tutorial logic gets notified only while a tutorial is active and the event has data. The
        // notification carries the data read as StaticWorldEventData.
        if (ManagerBehaviour<TutorialManager>.instance.isTutorialActive &&
                e.worldEvent.data) {
            ManagerBehaviour<EventDispatcher>.instance
                .DispatchEvent(new WorldEventNotificationOpenedEvent(
                            e.worldEvent.GetData<StaticWorldEventData>()));
        }
    }

    public void CollapseAll() {
        foreach (var worldEvent in worldEvents) {
            worldEvent.expanded = false;
        }
    }

    public string GetTagName<T>(Tag<T> tag) where T : Tag<T> {
        return uiLocalizedText.tagNames.GetTagName<T>(tag);
    }

    private void OnEventActivated(WorldEventBase worldEvent) {
        WorldEventViewModel viewModel = GetViewModelForEvent(worldEvent);
        worldEvents.Add(viewModel);
        // The indexer assignment overwrites any earlier view model for the same event instance
        // instead of throwing.
        _eventToViewModel[worldEvent] = viewModel;
    }

    /// <summary>
    /// Dynamic events are checked first. A static event is compared by reference against the two
    /// configured data assets: data equal to townAdvancementEvent gives a
    /// SettlementAdvancementWorldEventViewModel, data equal to shareBundleAcquiredEvent gives a
    /// ShareBundleAcquiredWorldEventViewModel, and any other static data gives a generic one. Any
    /// other event type gives null.
    /// </summary>
    private WorldEventViewModel GetViewModelForEvent(
            WorldEventBase worldEvent) {
        if (worldEvent is DynamicWorldEvent dynamicWorldEvent) {
            return new DynamicWorldEventViewModel(dynamicWorldEvent, this);
        }

        if (worldEvent is StaticWorldEvent staticWorldEvent) {
            if (staticWorldEvent.data == townAdvancementEvent) {
                return new SettlementAdvancementWorldEventViewModel(
                        staticWorldEvent);
            }

            if (staticWorldEvent.data == shareBundleAcquiredEvent) {
                return new ShareBundleAcquiredWorldEventViewModel(
                        staticWorldEvent);
            }

            return new GenericWorldEventViewModel(staticWorldEvent, this);
        }

        return null;
    }

    private void OnEventEnded(WorldEventBase worldEvent) {
        // The indexer throws KeyNotFoundException for an event that never went through
        // OnEventActivated.
        worldEvents.Remove(_eventToViewModel[worldEvent]);
        _eventToViewModel.Remove(worldEvent);
    }

    private void OnPrEventActivated(PrAndMarketingEvent e,
            Settlement settlement, IActor actor) {
        // PR events of other actors, and those with zero duration, never get a view model. When
        // they end, RemoveAll in OnPrEventEnded finds nothing to remove.
        if (actor != Player.humanPlayer || e.duration == 0) {
            return;
        }

        // All returns true for an empty effect list, so a PR event with no effects gets the global
        // label.
        bool isGlobal = e.effects.All(ef => ef.type.isGlobal);

        worldEvents.Add(new PrAndMarketingWorldEventViewModel(
                    isGlobal ? uiLocalizedText.prEventGlobal
                    : uiLocalizedText.prEvent, prEventIcon, settlement, e));
    }

    private void OnPrEventEnded(PrAndMarketingEvent prAndMarketingEvent,
            Settlement settlement, IActor actor) {
        if (actor != Player.humanPlayer) {
            return;
        }
        // Every PR view model that holds this exact event instance is removed, whichever
        // settlement it was created for.
        worldEvents.RemoveAll(e =>
                e is PrAndMarketingWorldEventViewModel prEvent &&
                prEvent.prAndMarketingEvent == prAndMarketingEvent);
    }

    private void Awake() {
        // Initializes the tag-name map that GetTagName reads.
        uiLocalizedText.tagNames.Initialize();
    }

    /// <summary>
    /// Picks the format string for an effect type. For example, Fine gives "Fine {0}". Any type
    /// without a case gives an empty string, so formatting it yields empty text.
    /// </summary>
    public string GetEffectDescriptionFormat(WorldEventEffectType effectType) {
        switch (effectType) {
        case WorldEventEffectType.Demand:
            return uiLocalizedText.demandEffectFormat;
        case WorldEventEffectType.DispatchCost:
            return uiLocalizedText.dispatchCostEffectFormat;
        case WorldEventEffectType.NetworkSpeed:
            return uiLocalizedText.networkSpeedEffectFormat;
        case WorldEventEffectType.ProductPrice:
            return uiLocalizedText.productPriceEffectFormat;
        case WorldEventEffectType.BuildingEfficiency:
            return uiLocalizedText.productionEffectFormat;
        case WorldEventEffectType.Upkeep:
            return uiLocalizedText.upkeepEffectFormat;
        case WorldEventEffectType.RecipeProduction:
            return uiLocalizedText.recipeProductionEffectFormat;
        case WorldEventEffectType.BuildingCost:
            return uiLocalizedText.buildingCostEffectFormat;

        case WorldEventEffectType.Fine:
            return uiLocalizedText.fineEffectFormat;
        case WorldEventEffectType.Grant:
            return uiLocalizedText.grantEffectFormat;
        case WorldEventEffectType.PermitCost:
            return uiLocalizedText.permitCostEffectFormat;
        case WorldEventEffectType.LoanIntereset:
            return uiLocalizedText.loanInterestEffectFormat;
        case WorldEventEffectType.StateSoldProductsPrice:
            return uiLocalizedText.stateSoldProductsPriceEffectFormat;
        case WorldEventEffectType.StateBoughtProductsPrice:
            return uiLocalizedText.stateBoughtProductsPriceEffectFormat;
        case WorldEventEffectType.Population:
            return uiLocalizedText.populationEffectFormat;
        case WorldEventEffectType.ResearchSpeed:
            return uiLocalizedText.researchSpeedEffectFormat;
        case WorldEventEffectType.Pollution:
            return uiLocalizedText.pollutionEffectFormat;
        case WorldEventEffectType.TerrainPollutionCleanup:
            return uiLocalizedText.terrainPollutionCleanupEffectFormat;
        case WorldEventEffectType.PollutionRate:
            return uiLocalizedText.pollutionRateEffectFormat;
        default:
            return string.Empty;
        }
    }

    public SVGAsset prEventIcon;

    /// <summary>
    /// Compared by reference in GetViewModelForEvent to choose the settlement advancement view
    /// model.
    /// </summary>
    [GameDataObjectProperty(typeof(StaticWorldEventData))]
    public StaticWorldEventData townAdvancementEvent;
    [GameDataObjectProperty(typeof(StaticWorldEventData))]
    public StaticWorldEventData shareBundleAcquiredEvent;
    public UiLocalizedText uiLocalizedText;

    /// <summary>
    /// Serializable, so these strings are edited in the Unity inspector. The initializers are only
    /// defaults that serialized values replace.
    /// </summary>
    [Serializable]
    public class UiLocalizedText {
        public TagNamesMap tagNames;

        [TextArea]
        public string productsString = "Products";

        [TextArea]
        public string allBuildings = "Buildings";

        /// <summary>
        /// In {0:+0;-#}, the first section handles positive values and zero, and the second handles
        /// negatives, rounded to whole numbers. For example, 12.6 gives "+13", 0 gives "+0" and -10
        /// gives "-10".
        /// </summary>
        [TextArea]
        public string dispatchCostEffectFormat = "Dispatch cost {0:+0;-#}%";

        /// <summary>
        /// {0} takes a name and {1} the signed percentage.
        /// </summary>
        [TextArea]
        public string networkSpeedEffectFormat = "{0} network speed {1:+0;-#}%";

        [TextArea]
        public string productPriceEffectFormat = "{0} price {1:+0;-#}%";

        [TextArea]
        public string productionEffectFormat = "{0} efficiency {1:+0;-#}%";

        [TextArea]
        public string upkeepEffectFormat = "Upkeep {0:+0;-#}%";

        [TextArea]
        public string recipeProductionEffectFormat =
            "{0} production {1:+0;-#}%";

        [TextArea]
        public string buildingCostEffectFormat = "{0} cost {1:+0;-#}%";

        [TextArea]
        public string demandEffectFormat = "{0} demand {1:+0;-#}%";

        /// <summary>
        /// Fine and grant use an unformatted {0} with no sign sections.
        /// </summary>
        [TextArea]
        public string fineEffectFormat = "Fine {0}";

        [TextArea]
        public string grantEffectFormat = "Grant {0}";

        [TextArea]
        public string permitCostEffectFormat = "Permits Cost {0:+0;-#}%";

        [TextArea]
        public string loanInterestEffectFormat = "Loans Interest {0:+0;-#}%";

        [TextArea]
        public string stateSoldProductsPriceEffectFormat =
            "State Import {0:+0;-#}%";

        [TextArea]
        public string stateBoughtProductsPriceEffectFormat =
            "State Export {0:+0;-#}%";

        /// <summary>
        /// prEvent has a {0} placeholder and prEventGlobal has none. OnPrEventActivated picks one
        /// based on whether all of the event's effects are global.
        /// </summary>
        [TextArea]
        public string prEvent = "{0} PR Event";

        [TextArea]
        public string prEventGlobal = "PR Event";

        [TextArea]
        public string populationEffectFormat = "{0} population {1:+0;-#}%";

        /// <summary>
        /// Stronger and weaker wrap an event name. WorldEventResultViewModel.description uses them
        /// when effectModifier is above or below 1.
        /// </summary>
        [TextArea]
        public string stronger = "{0} (Stronger)";

        [TextArea]
        public string weaker = "{0} (Weaker)";

        [TextArea]
        public string researchSpeedEffectFormat =
            "Research speed {0:+0;-#}%";

        [TextArea]
        public string pollutionEffectFormat = "Pollution {0:+0;-#}%";

        [TextArea]
        public string terrainPollutionCleanupEffectFormat =
            "Terrain pollution cleanup {0:+0;-#}%";

        [TextArea]
        public string pollutionRateEffectFormat = "Pollution rate {0:+0;-#}%";
    }

    /// <summary>
    /// Items appear in activation order, and the list is mixed: world event view models and PR view
    /// models live side by side.
    /// </summary>
    public List<WorldEventViewModel> worldEvents = new List<WorldEventViewModel>();
    /// <summary>
    /// Keyed by event instance so that OnEventEnded removes the matching view model from
    /// worldEvents.
    /// </summary>
    private readonly IDictionary<WorldEventBase, WorldEventViewModel>
        _eventToViewModel =
        new Dictionary<WorldEventBase, WorldEventViewModel>();
}
}
