/*
 * Identifies the static panels: economy, trade routes, recipe book, help and tech tree.
 */
namespace ProjectAutomata
{
    public enum StaticPanelType
    {
        Economy,
        TradeRoutes,
        RecipeBook,
        Help,
        TechTree
    }
}
