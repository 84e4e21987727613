/*
 * Event payload that carries the GameModule that was loaded.
 */
namespace ProjectAutomata
{
    public struct GameModuleLoadedEvent
    {
        public GameModule module;

        public GameModuleLoadedEvent(GameModule module)
        {
            this.module = module;
        }
    }
}
