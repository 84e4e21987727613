/*
 * World event tone: good, neutral or bad.
 */
namespace ProjectAutomata
{
    public enum WorldEventType
    {
        Good,
        Neutral,
        Bad
    }
}
