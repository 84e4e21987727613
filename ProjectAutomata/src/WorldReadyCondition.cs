/*
 * Passes world-ready events, filtered by whether the world came from a savegame. onlyOnCreation
 * rejects loads, and onlyOnLoading rejects newly created worlds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use to trigger help when the world is ready.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/World Ready")]
    public class WorldReadyCondition : HelpCondition<WorldReadyEvent>
    {
        public bool onlyOnCreation;
        public bool onlyOnLoading;

        protected override bool Handle(WorldReadyEvent e, IDictionary<string, object> arguments)
        {
            if (onlyOnCreation && e.isLoadedFromSavegame)
            {
                return false;
            }

            // With both flags set, every event is rejected, since each case fails one of the two
            // checks.
            if (onlyOnLoading && !e.isLoadedFromSavegame)
            {
                return false;
            }

            return true;
        }
    }
}
