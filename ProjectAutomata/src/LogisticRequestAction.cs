/*
 * One logistics move: the endpoints and users at both ends, the product, the amount and the travel
 * distance.
 */
namespace ProjectAutomata
{
	public struct LogisticRequestAction
	{
		public LogisticNetworkEndpoint origin;
		public LogisticNetworkEndpoint destination;
		public LogisticNetworkUser originUser;
		public LogisticNetworkUser destinationUser;
		public ProductDefinition product;
		public int amount;
		public int travelDistance;
	}
}
