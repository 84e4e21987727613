/*
 * Fades a vehicle and its carried product with fadeMaterial while its VehicleLockOverride has
 * locking disabled, calling TriggerVisualsChange whenever that flag changes.
 */
namespace ProjectAutomata
{
	public class VehicleLockOverrideVisuals : VehicleFadingOverrideVisualsBase
	{
		private VehicleLockOverride _lockOverride;

		private void Awake()
		{
			_lockOverride = GetComponent<VehicleLockOverride>();
			_lockOverride.disableLockingChanged += OnLockChange;
		}

		private void OnLockChange(bool disableLock)
		{
			TriggerVisualsChange();
		}

		public override void ApplyVisualizations(ref VehicleVisualizationManager.VehicleVisualizationContext context)
		{
			context.vehicleMaterial = _lockOverride.disableLocking ? fadeMaterial : null;

			if(context.hasProduct)
				context.productMaterial = _lockOverride.disableLocking ? fadeMaterial : null;
		}

		public override bool AreVisualDirty()
		{
			// Always false; refreshes come only from the disableLockingChanged subscription.
			return false;
		}
	}
}
