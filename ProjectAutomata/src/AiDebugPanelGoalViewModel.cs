/*
 * Wraps an AI player's product goal for display: its runtime class name, product, and destination
 * as building plus settlement name. Urgency and daily need are worked out for that player and
 * formatted to three decimals. They show 0.000 when player or goal is missing, and the destination
 * shows an empty string.
 */
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
    public class AiDebugPanelGoalViewModel
    {
        public AiPlayer player { get; set; }
        public AiProductGoal goal { get; set; }

        public string goalType => goal?.GetType().Name;
        public string productName => goal?.product.productName;
        public SVGAsset productIcon => goal?.product.svgIcon;
        public string destination =>
            goal?.destination != null
                ? goal.destination.userName + " in " + goal.destination.settlement.settlementName
                : string.Empty;
        public string urgency => $"{(player != null && goal != null ? goal.GetUrgency(player) : 0f):0.000}";
        public string dailyNeed => $"{(player != null && goal != null ? goal.GetDailyNeed(player) : 0f):0.000}";
    }
}
