/*
 * Resolves a request by listing every qualifying receiver–sender pair, ordering the candidate
 * actions by total path length and taking them shortest first until the remaining amount is
 * covered. A pair qualifies when four things hold. The receiver's transport reaches the request
 * endpoint, and the cache holds a receiver-to-sender path. The sender's owning endpoint is not
 * forbidden and has stored product. The sender's transport reaches that endpoint. When full
 * vehicles are required, each action is rounded down to whole loads of the sender's capacity.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {
	[CreateAssetMenu(menuName = "Rise of Industry/RequestResovers/Simple")]
	public class SimpleRequestResolver : RequestResolver
	{
		/// <summary>
		/// Shared scratch list, cleared at the start of each call.
		/// </summary>
		private List<LogisticRequestAction> _actionDistances = new List<LogisticRequestAction>();

		public override List<LogisticRequestAction> ResolveRequest(LogisticRequest request, List<LogisticNetworkUser> possibleReceivers, List<LogisticNetworkUser> possibleSenders,
												    List<LogisticNetworkEndpoint> forbiddenEndpoints, List<LogisticRequestAction> actions = null)
		{
			ListPool<LogisticRequestAction>.GetIfNull(ref actions);
			
			List<int> origReceiverPath = null;
			List<int> destSenderPath = null;
			List<int> receiverPath = null;

			_actionDistances.Clear();
			
			foreach (var receiverUser in possibleReceivers)
			{
				if (receiverUser.transport.TryGetPath(request.endpoint.logistics, receiverUser.endpointNetwork, out receiverPath))
				{
					foreach (var senderUser in possibleSenders)
					{
						if (TryGetPath(receiverUser, senderUser, receiverUser.logisticNetwork, out destSenderPath) && !forbiddenEndpoints.Contains(senderUser.moduleOwnerEndpoint))
						{
							// The same endpoint's stock can appear in several receiver–sender
							// pairs, and each candidate offers the full stored amount.
							var available = senderUser.moduleOwnerEndpoint.CountStoredProduct(request.product, true);

							if (available > 0)
							{
								if (senderUser.transport.TryGetPath(senderUser.moduleOwnerEndpoint.logistics, senderUser.endpointNetwork, out origReceiverPath))
								{
									// travelDistance adds the element counts of three paths; for
									// example, 12 + 5 + 30 gives 47.
									var action = new LogisticRequestAction() 
                                                 {
                                                     origin = senderUser.moduleOwnerEndpoint, 
                                                     destination = request.endpoint,
                                                     originUser = senderUser,
                                                     destinationUser = receiverUser,
                                                     amount = available,
                                                     product = request.product,
                                                     travelDistance = receiverPath.Count + origReceiverPath.Count + destSenderPath.Count
                                                 };

									_actionDistances.Add(action);
								}
							}
						}
					}
				}
			}
			
			// OrderBy is stable, so candidates with equal distance keep the order in which they
			// were found.
			var actionsEnumerator = _actionDistances.OrderBy(ad => ad.travelDistance).GetEnumerator();
			var amountLeft = request.remainingAmount;

			while (amountLeft > 0 && actionsEnumerator.MoveNext())
			{
				var vehicleCapacity = actionsEnumerator.Current.originUser.vehicleCapacity;
				var amountToTransport = Mathf.Min(amountLeft, actionsEnumerator.Current.amount);

				if (request.useFullVehicles)
				{
					// For example, with 25 left, 40 available and capacity 10, the minimum of 25
					// rounds down to 20. When less than one load fits, the amount becomes 0 and
					// the candidate is skipped.
					amountToTransport = (amountToTransport / vehicleCapacity) * vehicleCapacity;
				}

				if (amountToTransport > 0)
				{
					var newAction = actionsEnumerator.Current;
					newAction.amount = amountToTransport;
					actions.Add(newAction);
					// When full vehicles are required, candidates can run out and leave amountLeft
					// above zero.
					amountLeft -= newAction.amount;
				}
			}

			return actions;
		}
	}
}
