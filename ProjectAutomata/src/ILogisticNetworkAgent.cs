/*
 * An actor's logistics coordinator. Users register and deregister, and graphs are looked up by
 * prefab or by user. Requests ask for an amount of a product at an endpoint; they are added,
 * removed and listed, and they keep an order. A request's priority is raised or lowered after the
 * matching Can check, and its neighbours are reached through the successor and predecessor
 * lookups.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface ILogisticNetworkAgent : IActorComponent
	{
		List<NetworkGraph> graphs { get; }

		bool isReady { get; }

		void RegisterUser(LogisticNetworkUser user);

		void DeregisterUser(LogisticNetworkUser user);

		bool TryGetGraphForPrefab(Building prefab, out NetworkGraph graph);

		bool TryGetGraphForUser(LogisticNetworkUser user, out NetworkGraph graph);

		LogisticRequest AddRequest(LogisticNetworkEndpoint endpoint, ProductDefinition product, int amount);

		void RemoveRequest(LogisticRequest request);

		bool IsEndpointServingAnyRequest(LogisticNetworkEndpoint endpoint, ProductDefinition product);

		/// <summary>
		/// preAlloc lets a caller reuse a list; the product overload limits the results to one
		/// product.
		/// </summary>
		List<LogisticRequest> GetRequests(List<LogisticRequest> preAlloc = null);

		List<LogisticRequest> GetRequests(ProductDefinition product, List<LogisticRequest> preAlloc = null);

		bool CanIncreaseRequestPriority(LogisticRequest request);

		void IncreaseRequestPriority(LogisticRequest request);

		bool CanDecreaseRequestPriority(LogisticRequest request);

		void DecreaseRequestPriority(LogisticRequest request);

		bool TryGetRequestSuccessor(LogisticRequest request, out LogisticRequest successor);

		bool TryGetRequestPredecessor(LogisticRequest request, out LogisticRequest predecessor);
	}
}
