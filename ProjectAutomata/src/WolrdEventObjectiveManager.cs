/*
 * Maps each dynamic world event data asset to the objective checker component that handles its
 * objective type, then sends registration and deregistration of dynamic events to that checker.
 * When the world becomes ready, it gathers the checker components from the _objectiveCheckers
 * transform and builds the map from every loaded DynamicWorldEventData. The later ready callback
 * initializes each gathered checker. Events whose data has no mapped checker get an error log and
 * nothing else.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
[SavegameManagerObject]
public class WolrdEventObjectiveManager :
        ManagerBehaviour<WolrdEventObjectiveManager>, IWorldReadyListener,
        ILateWorldReadyListener {
    public void OnWorldBecameReady(bool isLoadedFromSavegame) {
        // GetComponents fills _checkers with the checker components on the _objectiveCheckers
        // object itself, not on its children.
        _objectiveCheckers.GetComponents(_checkers);

        List<DynamicWorldEventData> dynamicWorldEventData =
            GameData.instance.GetAssets<DynamicWorldEventData>(null);
        foreach (WorldEventObjectiveCheckerBase checker in _checkers) {
            if (checker == null) {
                Debug.LogError("Checker is null");
                continue;
            }

            Type type = checker.GetSupportedEventObjectiveType();

            foreach (DynamicWorldEventData eventData in dynamicWorldEventData) {
                if (eventData == null) {
                    continue;
                }

                // The match is on the exact runtime type, so an objective whose type is a subclass
                // of the supported type is not mapped.
                if (eventData.objective.GetType() == type) {
                    // Dictionary.Add throws if a data asset is already a key, which happens when
                    // two checkers report the same objective type.
                    _checkerMap.Add(eventData, checker);
                }
            }
        }
        // The list is handed back to the pool here, so dynamicWorldEventData must not be used
        // after this line.
        ListPool<DynamicWorldEventData>.Return(dynamicWorldEventData);
    }

    public void OnLateWorldBecameReady(bool isLoadedFromSavegame) {
        foreach (WorldEventObjectiveCheckerBase checker in _checkers) {
            checker.InitializeChecker(isLoadedFromSavegame);
        }
    }

    public void RegisterDynamicEvent(DynamicWorldEvent dynamicEvent) {
        GetChecker(dynamicEvent)?.RegisterDynamicEvent(dynamicEvent);
    }

    public void DeregisterDynamicEvent(DynamicWorldEvent dynamicEvent) {
        GetChecker(dynamicEvent)?.DeregisterDynamicEvent(dynamicEvent);
    }

    private WorldEventObjectiveCheckerBase GetChecker(
            DynamicWorldEvent dynamicEvent) {
        // When the data is not mapped, the out value stays null, and the callers' ?. turns the
        // register or deregister call into a no-op after the error log.
        if (!_checkerMap.TryGetValue(
                    dynamicEvent.GetData<DynamicWorldEventData>(),
                    out WorldEventObjectiveCheckerBase checker)) {
            Debug.LogError(string.Format(
                        "Could not find event checker associated with event {0}",
                        dynamicEvent.data));
        }
        return checker;
    }

    private List<WorldEventObjectiveCheckerBase>
        _checkers = new List<WorldEventObjectiveCheckerBase>();
    private Dictionary<DynamicWorldEventData, WorldEventObjectiveCheckerBase>
        _checkerMap =
        new Dictionary<DynamicWorldEventData, WorldEventObjectiveCheckerBase>();

    public Transform _objectiveCheckers;
}
}
