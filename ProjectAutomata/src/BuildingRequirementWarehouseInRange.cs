/*
 * Passes unless automatic warehouse assignment is on both in the game options and in the
 * building's logistics options; in that case at least one warehouse must be in range. The option
 * flag is cached and refreshed through GameOptionsApplied, which is subscribed in Awake and
 * removed in OnDestroy.
 */
namespace ProjectAutomata
{
	public class BuildingRequirementWarehouseInRange : BuildingRequirement
	{
		protected override void Awake()
		{
			base.Awake();

			_client = GetComponent<IWarehouseClient>();
			_logistics = GetComponent<BuildingLogistics>();
			_autoWhEnabled = GameOptions.autoWhEnabled;

			GameOptions.GameOptionsApplied += GameOptionsApplied;
		}

		private void OnDestroy()
		{
			GameOptions.GameOptionsApplied -= GameOptionsApplied;
		}

		private void GameOptionsApplied()
		{
			_autoWhEnabled = GameOptions.autoWhEnabled;
		}

		public override bool IsRequirementMet()
		{
			if (!_autoWhEnabled)
			{
				return true;
			}
			if ((_logistics.options & LogisticsUserOptions.AUTO_WH) == 0)
			{
				return true;
			}
			return _client.warehousesInRange.count > 0;
		}

		private IWarehouseClient _client;

		private BuildingLogistics _logistics;

		private bool _autoWhEnabled;
	}
}
