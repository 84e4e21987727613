/*
 * Hardcoded table whose only target is its own GameObject, so the whole hierarchy below it is
 * walked.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public class GameObjectLocalizationTable : HardcodedLocalizationTable {
    protected override IEnumerable<Object> GetLocalizationTargets() {
	    yield return gameObject;
    }
    }
}
