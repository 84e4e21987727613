/*
 * Checks on a RandomAwait interval (3 to 5 seconds by default) whether the building's assigned
 * warehouse can be reached by road and left again. The answers are cached for IsRequirementMet and
 * for the notification. A path search still in progress counts as a path. The requirement passes
 * regardless when the client is disabled, auto warehouse is off, a distributor exists for the
 * recipe result, or no warehouse is assigned.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	public class BuildingRequirementWarehouseReachable : BuildingRequirementBase, ICustomUpdateble
	{
		private void Awake()
		{
			// When neither notification is assigned, Awake sets up nothing.
			if (cannotReachWarehouseNotification == null && cannotGoBackFromWarehouseNotification == null)
			{
				return;
			}
			_notification = new Notification
			{
				target = building
			};
			_client = GetComponent<RecipeWarehouseClient>();
			_logistics = GetComponent<BuildingLogistics>();
		}

		public override void GetNotifications(ICollection<Notification> notifications)
		{
			// The reach failure is reported first; the return-trip notification is used only when
			// the warehouse is reachable.
			_notification.specification = ((!_canReachWarehouse) ? cannotReachWarehouseNotification : cannotGoBackFromWarehouseNotification);
			notifications.Add(_notification);
		}

		public override bool IsRequirementMet()
		{
			if (!_client.enabled)
			{
				return true;
			}
			if ((_logistics.options & LogisticsUserOptions.AUTO_WH) == 0)
			{
				return true;
			}
			if (_hasDistributor)
			{
				return true;
			}
			if (_client.warehouse == null)
			{
				return true;
			}
			return _canReachWarehouse && _canGoBackFromWarehouse;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			ManagerBehaviour<CustomUpdateManager>.instance.Register(this);
		}

		public void CustomUpdate()
		{
			// Counts unscaled time, so pausing or speeding up the game does not change how often
			// the check runs.
			if (!localCheckInterval.Tick(Time.unscaledDeltaTime))
			{
				return;
			}
			// With a distributor, the reach flags keep their last values, because IsRequirementMet
			// ignores them in that case.
			_hasDistributor = _client.HasDistributorForRecipeResult();
			if (_hasDistributor)
			{
				return;
			}
			// When no warehouse is assigned, the warehouse counts as both reachable and leavable.
			_canReachWarehouse = _client.warehouse == null || _client.transport.HasPathToOrIsFindingPathTo(_client.warehouse.logistics, ConnectivityNetworks.Road);
			_canGoBackFromWarehouse = _client.warehouse == null || _client.transport.HasPathFromOrIsFindingPathFrom(_client.warehouse.logistics, ConnectivityNetworks.Road);
		}

		[GameDataObjectProperty(typeof(NotificationSpecification))]
		[FormerlySerializedAs("notification")]
		public NotificationSpecification cannotReachWarehouseNotification;

		[GameDataObjectProperty(typeof(NotificationSpecification))]
		public NotificationSpecification cannotGoBackFromWarehouseNotification;

		[FormerlySerializedAs("updateInterval")]
		public RandomAwait localCheckInterval = new RandomAwait
		{
			intervalMin = 3f,
			intervalMax = 5f
		};

		private RecipeWarehouseClient _client;

		private BuildingLogistics _logistics;

		private bool _hasDistributor;

		private bool _canReachWarehouse;

		private bool _canGoBackFromWarehouse;

		private Notification _notification;
	}
}
