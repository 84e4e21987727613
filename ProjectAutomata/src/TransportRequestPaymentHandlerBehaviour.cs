/*
 * Base for building behaviours that price and pay for vehicle dispatches. The request overload
 * passes on the request's origin, destination and distance with a product amount of 1.
 * GetDispatchCostFormulaArguments builds the formula inputs. They are the origin owner's dispatch
 * cost modifier for the vehicle's network and the building's region, plus the paying actor's
 * difficulty dispatch parameter.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class TransportRequestPaymentHandlerBehaviour : BuildingBehaviour, ITransportRequestPaymentHandlerBehaviour
    {
        public abstract float PayVehicleDispatch(TransportRequest request, Vehicle vehicle);

        public abstract float GetVehicleDispatchCost(BuildingLogistics origin, BuildingLogistics destination, Vehicle vehicle, int distance, int productAmount);

        public virtual float GetVehicleDispatchCost(TransportRequest request, Vehicle vehicle)
        {
            // The product amount is fixed at 1 here; a cost that depends on amount needs the
            // five-argument overload.
            return GetVehicleDispatchCost(request.origin, request.destination, vehicle, request.distance, 1);
        }

        protected TransportRequestPaymentFormulaArguments GetDispatchCostFormulaArguments(BuildingLogistics origin, Vehicle vehicle, int distance, int productAmount, IActor payingActor)
        {
            // The modifier comes from the origin building's owner, which need not be the paying
            // actor.
            float vehicleDispatchCostModifier = origin.building.buildingOwner.modifiers.GetVehicleDispatchCostModifier(vehicle.networkManager, origin.building.region);
            
            return new TransportRequestPaymentFormulaArguments(distance, productAmount, vehicleDispatchCostModifier, ManagerBehaviour<GameParametersManager>.instance.GetDifficultyParameters(payingActor ).dispatch);
        }
    }
}
