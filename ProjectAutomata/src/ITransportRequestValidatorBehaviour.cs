
/*
 * Savegame component that decides whether a transport request is valid.
 */
namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public interface ITransportRequestValidatorBehaviour
    {
        bool ValidateRequest(TransportRequestHandle request);
    }
}
