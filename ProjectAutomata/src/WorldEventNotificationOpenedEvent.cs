/*
 * Carries the static event data of a world event notification opened during a tutorial.
 */
using UnityEngine;

namespace ProjectAutomata {
public struct WorldEventNotificationOpenedEvent {
    public WorldEventNotificationOpenedEvent(StaticWorldEventData eventData) {
        this.eventData = eventData;
    }

    public StaticWorldEventData eventData;
}
}
