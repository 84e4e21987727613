/*
 * Transport job, pooled and reused, that moves a fixed amount of one product between two
 * buildings' storages with a vehicle. Setup copies the tile paths and reserves both put and pull
 * storage. Initialize places the vehicle, and BuildTasks then lays out the task sequence, which
 * needs both the vehicle and the reservations. If a reservation is released while its pickup or
 * dropoff task is still pending, the vehicle is sent home. CancelJob and Reset release or clear
 * the reservations so the instance can be reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {
	public class TransportJob<T> : JobPoolJob<T> where T : TransportJob<T>, new() {
		#region Serialized data.
		[SavegameSerialized]
		protected BuildingLogistics _origin;
		[SavegameSerialized]
		protected BuildingLogistics _destination;

		[SavegameSerialized]
		protected List<int> _originToDestinationPath = new List<int>();

		[SavegameSerialized]
		protected List<int> _destinationToOriginPath = new List<int>();

		[SavegameSerialized]
		protected ProductDefinition _product;

		[SavegameSerialized]
		protected int _productAmount;
		
		[SavegameSerialized]
		protected TransportOperation _operation;

		[SavegameSerialized]
		protected StorageReservationHandle _putReservation;

		[SavegameSerialized]
		protected StorageReservationHandle _pullReservation;

		public ReadOnlyList<int> originToDestinationPath => new ReadOnlyList<int>(_originToDestinationPath);
		public ReadOnlyList<int> destinationToOriginPath => new ReadOnlyList<int>(_destinationToOriginPath);

		private IProductStorage originStorage => _origin.productStorage;
		private IProductStorage destinationStorage => _destination.productStorage;
		/// <summary>
		/// DELIVER_TO puts into the destination and pulls from the origin. PICKUP_FROM reverses
		/// both storages.
		/// </summary>
		private IProductStorage putStorage => _operation == TransportOperation.DELIVER_TO ? destinationStorage : originStorage;
		private IProductStorage pullStorage => _operation == TransportOperation.DELIVER_TO ? originStorage : destinationStorage;

		#endregion
		
		#region Cached tasks
		
		private PickupTask _pickup;
		private DropoffTask _dropoff;
		private MovePathTask _moveFromOriginToDestination;
		private MovePathTask _moveFromDestinationToOrigin;
		private QueueTask _queueTask;
		private AnimateTask _fadeOutTask;
		private AnimateTask _fadeInTask;

		#endregion

		#region Events
		
		private Action<StorageReservationHandle> _onReservationReleasedDelegate;

		#endregion
		
		#region Meta Properties
		public bool originOneWay;
		public bool destinationOneWay;
		
		#endregion
		
		/// <summary>
		/// The tasks are created once and reused each time the pooled job is set up again. Caching
		/// the delegate lets += and -= use one instance without allocating a new delegate.
		/// </summary>
		public TransportJob() {
			_pickup = new PickupTask();
			_dropoff = new DropoffTask();
			_queueTask = new QueueTask();
			_fadeOutTask = new AnimateTask();
			_fadeInTask = new AnimateTask();
			_moveFromOriginToDestination = CreateMoveTask();
			_moveFromDestinationToOrigin = CreateMoveTask();
			_onReservationReleasedDelegate = OnReservationReleased;
		}

		public void Setup(BuildingLogistics origin, BuildingLogistics destination, ProductDefinition product,
			int productAmount, List<int> originToDestinationPath, List<int> destinationToOriginPath,
			TransportOperation operation = TransportOperation.DELIVER_TO) {
			_origin = origin;
			_destination = destination;
			_product = product;
			_productAmount = productAmount;
			_operation = operation;
			destinationOneWay = _destination.building.connectionManager.oneWayConnections;
			originOneWay = _origin.building.connectionManager.oneWayConnections;
			
			// Copied into the job's own lists, cleared first because a reused job may still hold
			// an earlier route.
			_originToDestinationPath.Clear();
			foreach (int tileIndex in originToDestinationPath) {
				_originToDestinationPath.Add(tileIndex);
			}
			
			_destinationToOriginPath.Clear();
			foreach (int tileIndex in destinationToOriginPath) {
				_destinationToOriginPath.Add(tileIndex);
			}
			
			MakeReservations();
		}

		private void MakeReservations() {
			// The reservation is made for the owner of the building that supplies the goods: the
			// origin owner for DELIVER_TO and the destination owner for PICKUP_FROM.
			IActor actor = _operation == TransportOperation.DELIVER_TO ? _origin.owner : _destination.owner;
			
			bool putReserved = putStorage.Reserve(_product, _productAmount, StorageReservationType.PUT, actor, out _putReservation);
			if (!putReserved) {
				LogReservationError(StorageReservationType.PUT);
				return;
			}
			
			// Pull is reserved only after put succeeds. If pull fails, the put reservation is
			// handed back, so the job holds no space for goods it cannot fetch.
			bool pullReserved = pullStorage.Reserve(_product, _productAmount, StorageReservationType.PULL, actor, out _pullReservation);
			if (!pullReserved) {
				if (_putReservation.isValidHandle) {
					ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(_putReservation);
				}
				LogReservationError(StorageReservationType.PULL);
				return;
			}

			// Handlers are attached only once both reservations succeed.
			if (_putReservation.isValidHandle) {
				_putReservation.onReleased += _onReservationReleasedDelegate;
			}
			if (_pullReservation.isValidHandle) {
				_pullReservation.onReleased += _onReservationReleasedDelegate;
			}
		}
		
		private void LogReservationError(StorageReservationType reservationType) {
			Debug.LogError($"Failed reserving {_productAmount} of {_product} for {reservationType}.");
		}

		private void OnReservationReleased(StorageReservationHandle reservation) {
			// Detaches the handler, then checks the released handle against put and
			// pickup/dropoff. A released put reservation threatens the dropoff, and a released
			// pull reservation threatens the pickup.
			reservation.onReleased -= _onReservationReleasedDelegate;
			if (CheckReservationWasNeeded(ref _putReservation, reservation, _dropoff)) {
				return;
			}
			CheckReservationWasNeeded(ref _pullReservation, reservation, _pickup);
		}
		
		private bool CheckReservationWasNeeded(ref StorageReservationHandle reservation, StorageReservationHandle releasedReservation, Task taskNeedingReservation) {
			// Handles are matched by id. A false result lets the caller test the other
			// reservation.
			if (reservation.id != releasedReservation.id) {
				return false;
			}
			// No point in going home if already doing so
			if (vehicle != null && !vehicle.IsGoingHome() && tasks.Contains(taskNeedingReservation)) {
				// Got released when we were still expecting to do this task, so go home
				vehicle.ExecuteJob(new GoHomeJob());
			}

			// Returns true whenever the ids match, even if no GoHomeJob was issued, so the caller
			// stops checking.
			return true;
		}

		public override void CancelJob() {
			// Reservations are released before the base cancel runs.
			ReleaseReservationsQuitely();
			base.CancelJob();
		}

		private void ReleaseReservationsQuitely() {
			if (_putReservation.isValidHandle) {
				ReleaseReservationQuitely(ref _putReservation);
			}

			if (_pullReservation.isValidHandle) {
				ReleaseReservationQuitely(ref _pullReservation);
			}
		}

		private void ReleaseReservationQuitely(ref StorageReservationHandle reservation) {
			// Handles that were already handled are skipped. The handler is detached before the
			// handle goes back to the pool, so this job does not react to a release it asked for.
			if (reservation.wasHandled) return;
			reservation.onReleased -= _onReservationReleasedDelegate;
			ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(reservation);
		}

		public override void Initialize(Vehicle vehicle) {
			base.Initialize(vehicle);
			InitializeVehiclePositionAndRotation(vehicle);
		}

		private void InitializeVehiclePositionAndRotation(Vehicle vehicle) {
			Vector3 position = Vector3.zero;
			Quaternion rotation = Quaternion.identity;
			IConnectionManager connectionManager = vehicle.fleet.connectionManager;
			ReadOnlyList<Vector3> additionalPath = connectionManager.GetAdditionalPath(vehicle.networkName, AdditionalPathType.LEAVING);
			// Without a leaving path, the vehicle faces from the first path tile toward the
			// second. A single-tile path keeps the identity rotation.
			if (!additionalPath || additionalPath.count <= 0) {
				// Don't have leaving additional path, spawn vehicles on first waypoint
				position = World.Pos(_originToDestinationPath[0]);
				if (_originToDestinationPath.Count > 1) {
					rotation = Tile.GetRotation(Tile.GetDirection(_originToDestinationPath[0], _originToDestinationPath[1]));
				}
			} else {
				// We do have a leaving path, spawn vehicle at end of this path
				position = additionalPath[0];
				rotation = Tile.GetRotation(connectionManager.FindConnectionsForNetwork(vehicle.networkName).First().GetConnectionDirection(Direction.Invalid));
			}

			this.vehicle.transform.SetPositionAndRotation(position, rotation);
		}

		public override void Reset() {
			_origin = null;
			_destination = null;
			destinationOneWay = false;
			originOneWay = false;
			_product = null;
			_productAmount = 0;
			_originToDestinationPath.Clear();
			_destinationToOriginPath.Clear();
			// Handles are set to EMPTY so a reused job does not see a reservation left from its
			// last run.
			_putReservation = StorageReservationHandle.EMPTY;
			_pullReservation = StorageReservationHandle.EMPTY;
			base.Reset();
		}

		protected override void BuildTasks() {
			tooltipData.origin = _origin.gameObject;
			tooltipData.destination = _destination.gameObject;
			
			// The put and pull storages follow _operation, so one pair of pickup and dropoff tasks
			// serves both operations.
			_pickup.Setup(pullStorage, _product, _productAmount, _pullReservation);
			_dropoff.Setup(putStorage, _product, _productAmount, _putReservation);
			_queueTask.Setup(_destination.queue);

			VehicleFadingVisualization visualization = vehicle.fadingViz;
			// Fading out waits until it finishes, while fading in lets the following move start at
			// once.
			_fadeOutTask.Setup(visualization, fadingIn: false, waitTilFinished: true);
			_fadeInTask.Setup(visualization, fadingIn: true, waitTilFinished: false);
			
			SetupDestinationToOriginTask(_moveFromOriginToDestination);
			SetupOriginToDestinationTask(_moveFromDestinationToOrigin);
			switch (_operation) {
				case TransportOperation.DELIVER_TO:
					// Delivery order: load at the origin, drive out, unload, fade out and queue at
					// the destination, then fade in and drive back empty. The same fade task
					// instances appear in the list more than once.
					AddFadeInTask(visualization);
					tasks.Add(_pickup);
					tasks.Add(_moveFromOriginToDestination);
					tasks.Add(_dropoff);
					AddFadeOutTask(visualization);
					tasks.Add(_queueTask);
					AddFadeInTask(visualization);
					tasks.Add(_moveFromDestinationToOrigin);
					AddFadeOutTask(visualization);
					break;
				case TransportOperation.PICKUP_FROM:
					// Pickup order: drive out empty, load at the destination, queue, then drive
					// back and unload at the origin.
					AddFadeInTask(visualization);
					tasks.Add(_moveFromOriginToDestination);
					tasks.Add(_pickup);
					AddFadeOutTask(visualization);
					tasks.Add(_queueTask);
					AddFadeInTask(visualization);
					tasks.Add(_moveFromDestinationToOrigin);
					tasks.Add(_dropoff);
					AddFadeOutTask(visualization);
					break;
			}
		}
		
		private void AddFadeOutTask(VehicleFadingVisualization visualization) {
			// Fade tasks are skipped when the vehicle has no fading visualization.
			if (!visualization) return;
			tasks.Add(_fadeOutTask);
		}
		
		private void AddFadeInTask(VehicleFadingVisualization visualization) {
			if (!visualization) return;
			tasks.Add(_fadeInTask);
		}

		protected virtual MovePathTask CreateMoveTask() => new MovePathTask();

		protected virtual void SetupOriginToDestinationTask(MovePathTask task) {
			ReadOnlyList<Vector3>? destinationPath = _destination.connectionManager
				?.GetAdditionalPath(vehicle.networkName, AdditionalPathType.PARKING);
			// A null connection manager yields a default path, which leaves that extra segment
			// empty.
			ReadOnlyList<Vector3>? originPath = _origin.connectionManager?.GetAdditionalPath(vehicle.networkName, AdditionalPathType.LEAVING);
			_moveFromOriginToDestination.Setup(_originToDestinationPath, destinationPath ?? default,
				originPath ?? default);
		}

		protected virtual void SetupDestinationToOriginTask(MovePathTask task) {
			ReadOnlyList<Vector3>? originPath = _origin.connectionManager
				?.GetAdditionalPath(vehicle.networkName, AdditionalPathType.PARKING);
			ReadOnlyList<Vector3>? destinationPath = _destination.connectionManager
				?.GetAdditionalPath(vehicle.networkName, AdditionalPathType.LEAVING);
			_moveFromDestinationToOrigin.Setup(_destinationToOriginPath, originPath ?? default,
				destinationPath ?? default);
		}

		/// <summary>
		/// True once the outbound move is neither waiting in the task list nor running, which
		/// covers the whole return leg.
		/// </summary>
		public override bool IsGoingHome() => !tasks.Contains(_moveFromOriginToDestination) && _currentTask != _moveFromOriginToDestination;

		public override bool DestinationExists() => _destination != null;
	}
}
