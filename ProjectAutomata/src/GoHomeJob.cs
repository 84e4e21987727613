/*
 * Sends the vehicle to the first connection of its fleet for the vehicle's network, following that
 * network's parking path into the fleet building, with vehicle locking disabled. If the fleet has
 * storage, all cargo is then dropped there with overflow allowed.
 */
namespace ProjectAutomata
{
	using UnityEngine;
	using System.Linq;

	public class GoHomeJob : Job
	{
		public override void ReturnToPool()
		{
		}

		protected override void BuildTasks()
		{
			// With no tasks added, the job's first Update finds an empty list and returns false.
			if (vehicle == null || vehicle.fleet == null)
			{
				Debug.Log(string.Format("Null vehicle or fleet in {0} init!", typeof(GoHomeJob)));
				return;
			}

			var manager = vehicle.fleet.connectionManager;
			// A null connection manager yields a null connection, so the job also ends with no
			// tasks.
			var connection = manager?.FindConnectionsForNetwork(vehicle.networkName).FirstOrDefault();
			if (connection == null)
			{
				return;
			}

			var tile = connection.GetConnectionTile();
			var parkingPath = manager.GetAdditionalPath(vehicle.networkName, AdditionalPathType.PARKING);
			var building = vehicle.fleet.building;

			tasks.Add(new JITPathfinderMoveTask(tile, parkingPath, building, true));

			var storage = vehicle.fleet.storage;
			if (storage != null)
			{
				tasks.Add(new DropoffAllTask(storage, true));
			}
		}

		public override bool IsGoingHome()
		{
			return true;

		}
		public override bool DestinationExists()
		{
			return vehicle.fleet != null;
		}
	}
}
