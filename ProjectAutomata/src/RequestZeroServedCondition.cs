using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use to trigger help when a progress track ends itself and 0 requests were served in the current tier.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Request Zero Served")]
    public class RequestZeroServedCondition : HelpCondition<RequestZeroServedEvent>
    {
        public bool humanOnly;

        /// <summary>
        /// Every match adds the product name as the "product" argument for the tip text.
        /// </summary>
        protected override bool Handle(RequestZeroServedEvent e, IDictionary<string, object> arguments)
        {
            if (humanOnly && e.owner != Player.activeActor)
                return false;

            arguments.Add("product", e.productDefinition.productName);
            return true;
        }
    }
}
