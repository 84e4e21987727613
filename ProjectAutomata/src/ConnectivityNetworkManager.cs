/*
 * Keeps every connectivity network both in a list and by unique name. On world preparation both
 * collections are reset; a new game then creates one network per ConnectivityNetwork asset and
 * raises networksInitialized, while a loaded game stops after the reset without raising it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameManagerObject(queue = 90)]
	public class ConnectivityNetworkManager : ManagerBehaviour<ConnectivityNetworkManager>, IWorldPreparedListener
	{
		[SavegameEntityList]
		public List<ConnectivityNetwork> networkEntities;

		public Dictionary<string, ConnectivityNetwork> networks;

		public event System.Action networksInitialized;

		public ConnectivityNetwork GetNetwork(string name)
		{
			ConnectivityNetwork result = null;
			networks.TryGetValue(name, out result);
			return result;
		}

		/// <summary>
		/// Names already present are ignored, so the list and the dictionary stay in step.
		/// </summary>
		public void Register(ConnectivityNetwork network)
		{
			if (!networks.ContainsKey(network.networkName))
			{
				networkEntities.Add(network);
				networks.Add(network.networkName, network);
			}
		}

		/// <summary>
		/// Forwarded only to networks that allow building on top.
		/// </summary>
		public void OnBuiltOnTop(int tile)
		{
			foreach (ConnectivityNetwork network in networkEntities)
            {
				if (network.canBeBuiltOnTop)
                {
					network.OnBuiltOnTop(tile);
				}
            }
		}

		public void OnWorldPrepared(bool isLoadedFromSavegame)
		{
			networkEntities = new List<ConnectivityNetwork>();
			networks = new Dictionary<string, ConnectivityNetwork>();

			if (isLoadedFromSavegame)
			{
				return;
			}

			foreach (ConnectivityNetwork network in GameData.instance.GetAssetsRO(typeof(ConnectivityNetwork)))
			{
				ConnectivityNetwork.Create(network);
			}

			networksInitialized?.Invoke();
		}
	}
}
