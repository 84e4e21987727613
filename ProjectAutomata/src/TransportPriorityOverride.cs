/*
 * Actor component that reports a fixed, inspector-set transport priority through
 * ITransportPriorityOverride.
 */
namespace ProjectAutomata
{

public class TransportPriorityOverride : ActorComponent, ITransportPriorityOverride
{
	public TransportPriority value = TransportPriority.AWH_LN_MAN;

	public TransportPriority GetTransportPriority()
	{
		return value;
	}
}

}
