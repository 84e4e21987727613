/*
 * Passes category tab selections whose category IsInCategory of the configured category. With no
 * category set, every selection passes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use to trigger help when the user selects a category tab.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/State Category Select")]
    public class StateCategorySelectCondition : HelpCondition<StateCategorySelectEvent>
    {
        [GameDataObjectProperty(typeof(DataCategory), "productCategories")]
        public DataCategory category;

        protected override bool Handle(StateCategorySelectEvent e, IDictionary<string, object> arguments)
        {
            if (category && !e.category.IsInCategory(category))
            {
                return false;
            }

            return true;
        }
    }
}
