/*
 * Carries one unit of a product between two storages along a fixed tile path, as four tasks run in
 * order. The tasks are pickup at the origin, a move along the reversed path, dropoff at the
 * destination, and a move back along the path itself. Setup copies the path and reserves room for
 * one unit at the destination. BuildTasks then prepares four task objects held in fields and
 * queues them. A pooled job therefore reuses the same task instances each time.
 */
namespace ProjectAutomata {
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public class HarvesterJob : Job
	{
		/// <summary>
		/// Fields marked SavegameSerialized are persisted. The task objects below are not, and
		/// BuildTasks sets them up again when Initialize runs after a load.
		/// </summary>
		[SavegameSerialized]
		public IProductStorage destinationStorage;
		[SavegameSerialized]
		protected IProductStorage originStorage;
		[SavegameSerialized]
		protected ProductDefinition productDefinition;
        [SavegameSerialized]
        public StorageReservationHandle reservation;

		[SavegameSerialized]
		protected List<int> path = new List<int>();
		[SavegameSerialized]
		protected List<int> reversedPath = new List<int>();

		/// <summary>
		/// Allocated once per job object and set up again on every BuildTasks call.
		/// </summary>
		private PickupTask pickupTask = new PickupTask();
		private DropoffTask dropoffTask = new DropoffTask();
		private MovePathTask movePathTask1 = new MovePathTask();
		private MovePathTask movePathTask2 = new MovePathTask();

		public HarvesterJob(IProductStorage destinationStorage, IProductStorage originStorage, List<int> path, ProductDefinition productDefinition)
		{
			Setup(destinationStorage, originStorage, path, productDefinition);
		}

		public void Setup (IProductStorage destinationStorage, IProductStorage originStorage, List<int> path, ProductDefinition productDefinition)
		{
			this.destinationStorage = destinationStorage;
			this.originStorage = originStorage;
			// Clearing matters for pooled jobs, whose lists still hold the previous job's tiles.
			// The caller's tiles are copied, so later edits to the caller's list do not reach this
			// job.
			this.path.Clear();
			this.reversedPath.Clear();
			foreach (int tile in path) {
				this.path.Add (tile);
			}
			for (int i = 0; i < this.path.Count; i++) {
				reversedPath.Add (this.path [this.path.Count - 1 - i]);
			}
			this.productDefinition = productDefinition;

			// Reserves PUT space for exactly one unit. On failure it only logs, and the job is
			// still built.
			if (!this.destinationStorage.Reserve (productDefinition, 1, StorageReservationType.PUT, null, out this.reservation)) {
				Debug.LogError ("Failed reserving storage space for " + productDefinition + " (" + 1 + "x) on " + this.destinationStorage + " from " + originStorage);
			}
		}

		/// <summary>
		/// Needed by the new() constraint of JobPool&lt;HarvesterJob&gt;, which creates instances
		/// this way. Such a job needs Setup before Initialize.
		/// </summary>
		public HarvesterJob()
		{
		}

		protected override void BuildTasks()
		{
			// These casts throw InvalidCastException unless both storages are MonoBehaviours.
			tooltipData.origin = ((UnityEngine.MonoBehaviour)originStorage).gameObject;
			tooltipData.destination = ((UnityEngine.MonoBehaviour)destinationStorage).gameObject;

			var originConnectionManager = ((UnityEngine.MonoBehaviour)originStorage).GetComponent<IConnectionManager>();
			var destinationConnectionManager = ((UnityEngine.MonoBehaviour)destinationStorage).GetComponent<IConnectionManager>();
			// A storage without an IConnectionManager gives null here. The null becomes a default
			// list when passed to the move tasks below.
			var parkingPath1 = originConnectionManager?.GetAdditionalPath(vehicle.networkName, AdditionalPathType.PARKING);
			var spawnPath1 = originConnectionManager?.GetAdditionalPath(vehicle.networkName, AdditionalPathType.LEAVING);
			var parkingPath2 = destinationConnectionManager?.GetAdditionalPath(vehicle.networkName, AdditionalPathType.PARKING);
			var spawnPath2 = destinationConnectionManager?.GetAdditionalPath(vehicle.networkName, AdditionalPathType.LEAVING);

			// Pickup moves one unit with an empty reservation, while dropoff uses the PUT
			// reservation made in Setup.
			pickupTask.Setup(originStorage, productDefinition, 1, StorageReservationHandle.EMPTY);
			dropoffTask.Setup(destinationStorage, productDefinition, 1, reservation);
			// The outbound leg uses a pooled reversed copy of the path, parks at the destination
			// and leaves from the origin. The return leg uses the stored list itself, with the
			// parking and leaving paths swapped.
			movePathTask1.Setup(ListPool<int>.ToPooledList(Enumerable.Reverse(path)), parkingPath2 ?? default, spawnPath1 ?? default);
			movePathTask2.Setup(path, parkingPath1 ?? default, spawnPath2 ?? default);

			// Job.Update runs the tasks in the order they are added here.
			tasks.Add(pickupTask);
			tasks.Add(movePathTask1);
			tasks.Add(dropoffTask);
			tasks.Add(movePathTask2);

			// Subscribes only for a valid handle, which depends on the reservation in Setup.
			if (reservation.isValidHandle) {
				reservation.onReleased += OnReleased;
			}
		}

		/// <summary>
		/// Unsubscribes once the released handle has this job's reservation id. Releases of other
		/// handles are ignored.
		/// </summary>
		void OnReleased(StorageReservationHandle res) {
			if (res.id == reservation.id) {
				res.onReleased -= OnReleased;
			}
		}

		/// <summary>
		/// Reset runs through the pool and clears only the base Job state. The fields here are
		/// overwritten by the next Setup.
		/// </summary>
		public override void ReturnToPool()
		{
			JobPool<HarvesterJob>.Return(this);
		}
	}
}
