/*
 * A click with any button opens the vehicle tooltip for the Vehicle component required on the same
 * GameObject.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata;

[RequireComponent(typeof(Vehicle))]
public class OpenVehicleTooltip : MonoBehaviour, IPointerClickHandler, IEventSystemHandler
{
    private LazyComponentRef<Vehicle> _vehicle;

    public Vehicle vehicle => _vehicle.Get(this);

    public void OnPointerClick(PointerEventData eventData)
    {
        VehicleTooltip.Open(vehicle);
    }
}
