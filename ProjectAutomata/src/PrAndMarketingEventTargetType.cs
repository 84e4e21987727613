/*
 * Base asset for a kind of event target: subclasses resolve the target object from the settlement,
 * a seed and saved data, and name it.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameGameDataObject(gameDataType = "prAndMarketingEventTargets")]
    public abstract class PrAndMarketingEventTargetType : ScriptableObject
    {
        public abstract object GetTargetObject(SettlementBase settlement, int seed, ref string serializedData);

        public abstract string GetTargetObjectName(object targetObject);
    }
}
