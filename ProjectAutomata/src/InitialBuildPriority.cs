/*
 * Priority values for initial-build participants. Settlement sorts participants in ascending
 * order, so smaller numbers build first.
 */
namespace ProjectAutomata
{
    public abstract class InitialBuildPriority
    {
        public const int VERY_HIGH_PRIORITY = 50;
        public const int HIGH_PRIORITY = 100;
        
        public const int NORMAL_PRIORITY = 150;
        
        public const int LOW_PRIORITY = 200;
        public const int VERY_LOW_PRIORITY = 250;
    }
}
