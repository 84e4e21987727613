/*
 * Passes construction bar command executions whose command is in the configured list. A null or
 * empty list accepts every command.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use to trigger help when the user uses a construction bar command.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Construction Bar Command Execute")]
    public class OpenConstructionBarCommandExecuteCondition : HelpCondition<ConstructionBarCommandExecuteEvent>
    {
        [GameDataObjectProperty(typeof(ConstructionBarCommand))] public ConstructionBarCommand[] commands;

        protected override bool Handle(ConstructionBarCommandExecuteEvent e, IDictionary<string, object> arguments)
        {
            // Contains here is LINQ's Enumerable.Contains over the array, using default equality.
            if (commands != null && commands.Length > 0 && !commands.Contains(e.command))
            {
                return false;
            }

            return true;
        }
    }
}
