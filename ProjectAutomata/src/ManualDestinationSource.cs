/*
 * Building module component that exposes a fleet, a payment handler and a vehicle queue set in the
 * inspector. On creation it resolves the network named by the fleet's vehicle prefab; network
 * stays null until OnCreated runs.
 */
using UnityEngine;

namespace ProjectAutomata;

[SavegameEntityComponent]
public class ManualDestinationSource : BuildingBehaviour, IBuildingCreatedCallbackReceiver
{
    [SerializeField]
    private JITVehicleFleet _fleet;

    [SerializeField]
    private DefaultTransportRequestPaymentHandlerBehaviour _paymentHandler;
    
    [SerializeField]
    private VehicleQueue _vehicleQueue;
    
    public NetworkManager network { get; private set; }
    public JITVehicleFleet fleet => _fleet;
    
    public DefaultTransportRequestPaymentHandlerBehaviour paymentHandler => _paymentHandler;

    public VehicleQueue vehicleQueue => _vehicleQueue;

    public void OnCreated(Building building)
    {
        network = World.instance.networks.GetNetwork(_fleet.vehiclePrefab.networkName);
    }
}
