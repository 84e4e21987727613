/*
 * Adds nothing to TransportJob; it only gives that job a concrete type of its own.
 */
namespace ProjectAutomata {
	public class LandTransportJob : TransportJob<LandTransportJob>
	{

	}
}
