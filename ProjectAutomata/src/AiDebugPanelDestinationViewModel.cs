/*
 * Presents one manual destination slot in the AI debug panel as display values. These are the
 * product, the origin and destination buildings with their names and icons, and the two stock
 * limits, all read from the slot each time a property is read. With no slot set, every name and
 * icon is null and both limits are 0. The two look-at methods move the camera straight to the
 * matching building only when that end exists.
 */
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
    public class AiDebugPanelDestinationViewModel
    {
        public ManualDestinationSlot slot { get; set; }
        public ProductDefinition product => slot?.product;
        public string productName => product?.productName;
        public SVGAsset productIcon => product?.svgIcon;
        public BuildingLogistics source => slot?.origin;
        public string sourceName => source?.userName;
        public SVGAsset sourceIcon => (SVGAsset)source?.building.svgIcon;
        public int minStoredAtSource => slot?.minStoredAtSource ?? 0;
        public BuildingLogistics destination => slot?.destination;
        public string destinationName => destination?.userName;
        public SVGAsset destinationIcon => (SVGAsset)destination?.building.svgIcon;
        public int maxAcceptedAtDestination => slot?.maxAcceptedAtDestination ?? 0;

        public void LookAtSource()
        {
            if (source != null)
            {
                ManagerBehaviour<CameraManager>.instance.LookAt(source.building, LookAtMovementType.IMMEDIATE);
            }
        }
        
        public void LookAtDestination()
        {
            if (destination != null)
            {
                ManagerBehaviour<CameraManager>.instance.LookAt(destination.building, LookAtMovementType.IMMEDIATE);
            }
        }
    }
}
