/*
 * Network tier direction; TwoWay is 0 and OneWay is set to 2, so no member has the value 1.
 */
namespace ProjectAutomata
{
	public enum ConnectivityNetworkTierType
	{
		TwoWay,
		OneWay = 2
	}
}
