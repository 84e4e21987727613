/*
 * Exposes the owning actor cast to AiPlayer; the cast throws otherwise.
 */
namespace ProjectAutomata
{
    public class AiPlayerComponent : ActorComponent
    {
        public AiPlayer player => (AiPlayer) actor;
    }
}
