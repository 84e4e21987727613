/*
 * Describes one option for a manual destination slot: either the default, meaning no source
 * prefab, or a specific source building type. It works out whether this option is the slot's
 * current source, whether such a source exists, and whether the slot's destination can take it. It
 * also computes the vehicle capacity for the slot's product on the first call and caches it, using
 * the source module's network or the road network for the default.
 */
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
    public class ManualSlotDepotItemViewModel
    {
        public Building sourceBuildingPrefab { get; set; }
        public ManualDestinationSource sourcePrefab { get; set; }
        public ManualDestinationManager manualDestinations { get; set; }
        public ManualDestinationSlot slot { get; set; }

        /// <summary>
        /// Uses Unity's object truth test, so a missing or destroyed source prefab also makes this
        /// the default option.
        /// </summary>
        public bool isDefault => !sourcePrefab;

        public bool selected
        {
            get
            {
                // With no source assigned, only the default option counts as selected.
                if (!slot.source)
                {
                    return isDefault;
                }

                return slot.source.building.prefab == sourceBuildingPrefab;
            }
        }

        /// <summary>
        /// The default option counts as built without any check.
        /// </summary>
        public bool isBuilt => isDefault || manualDestinations.HasSourceOfType(sourceBuildingPrefab);

        public bool canSelect
        {
            get
            {
                if (!isBuilt)
                {
                    return false;
                }

                var destination = slot.destination;
                if (!destination)
                {
                    return false;
                }

                // This local is the destination building's own manager, not the manualDestinations
                // property of this view model.
                var manualDestinations = destination.building.manualDestinations;
                if (!manualDestinations)
                {
                    return false;
                }

                // A specific source type must also be known to the destination's manager; the
                // default option skips this check.
                if (!isDefault && !manualDestinations.HasSourceOfType(sourceBuildingPrefab))
                {
                    return false;
                }

                return true;
            }
        }

        public string sourceName => sourceBuildingPrefab.buildingName;
        public int capacity => GetCapacity();
        public SVGAsset icon { get; set; }

        /// <summary>
        /// Cached capacity; zero means not yet computed, so a real capacity of zero is recomputed
        /// on every read.
        /// </summary>
        private int _vehicleCapacity;

        private int GetCapacity()
        {
            if (_vehicleCapacity > 0)
            {
                return _vehicleCapacity;
            }

            if (sourcePrefab != null)
            {
                // Finds the origin's module built from the source prefab's building and uses the
                // vehicle network of that module's fleet. If no module matches, the cache stays
                // zero.
                foreach (var module in slot.origin.building.moduleOwner.modules)
                {
                    if (module.building.prefab == sourcePrefab.building)
                    {
                        var sourceManualLogistics = module.GetComponent<ManualDestinationSource>();
                        var networkName = sourceManualLogistics.fleet.vehiclePrefab.networkName;
                        var network = World.Networks.GetNetwork(networkName);
                        _vehicleCapacity = module.transport.GetVehicleCapacityForNetwork(network, slot.product);
                        break;
                    }
                }
            }
            else
            {
                // The default option measures capacity on the road network from the origin's own
                // transport.
                _vehicleCapacity = slot.origin.transport.GetVehicleCapacityForNetwork(ConnectivityNetworks.Road, slot.product);
            }

            return _vehicleCapacity;
        }
    }
}
