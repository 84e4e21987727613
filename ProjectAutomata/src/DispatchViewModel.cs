/*
 * Holds the display data for one product transport between a target building and a destination.
 * Names, icons and the settlement are read live from the current buildings and product rather than
 * copied. LookAtDestination moves the camera to the destination straight away.
 */
using SVGImporter;

namespace ProjectAutomata
{
    public class DispatchViewModel
    {
        public Building targetBuilding { get; private set; }
        public string targetBuildingName => targetBuilding.buildingName;
        /// <summary>
        /// The base row can neither be toggled nor carries a cost; subclasses override these.
        /// </summary>
        public virtual bool canBeToggled => false;

        public ProductDefinition product { get; set; }

        public string productName => product.productName;
        public SVGAsset productIcon => product.svgIcon;

        public int estimatedAmount { get; set; }
        public int estimatedDays { get; set; }
        public int distance { get; set; }
        public virtual bool hasCost => false;
        /// <summary>
        /// An estimatedDays of zero or less means the row shows no day estimate.
        /// </summary>
        public bool hasDayEstimation => estimatedDays > 0;

        public Building destination { get; set; }
        public string destinationName => destination.buildingName;
        public SVGAsset destinationIcon => destination.svgIcon;

        public bool hasSettlement => destination.settlement;
        /// <summary>
        /// Null when the destination has no settlement.
        /// </summary>
        public string settlementName => destination.settlement?.settlementName;

        /// <summary>
        /// Virtual so that subclasses can also reset per-target caches when the target changes.
        /// </summary>
        public virtual void SetTarget(Building targetBuilding)
        {
            this.targetBuilding = targetBuilding;
        }

        public void LookAtDestination()
        {
            ManagerBehaviour<CameraManager>.instance.LookAt(destination, LookAtMovementType.IMMEDIATE, 1.0f);
        }
    }
}
