/*
 * Base asset type for event objectives; each subclass supplies its own description text.
 */
using UnityEngine;

namespace ProjectAutomata {
    public abstract class DynamicEventObjective : ScriptableObject{
        public abstract string Description(DynamicWorldEvent dynamicEvent);
    }
}
