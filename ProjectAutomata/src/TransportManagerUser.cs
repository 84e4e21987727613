/*
 * Base for building behaviours that make transport requests. On each custom update, while the
 * building is user-enabled and the game is not paused, it ticks the interval and calls
 * MakeTransportRequests, which subclasses override. Validation checks the vehicle queue, paths in
 * both directions and the reservation. It records at most one error, which GetTransportErrors
 * reports. It also predicts the cost of dispatching one vehicle to a destination through the
 * payment handler.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata;

[SavegameEntityComponent]
public abstract class TransportManagerUser : BuildingBehaviour, ITransportErrorProvider, ICustomUpdateble
{
    /// <summary>
    /// Throttles how often CustomUpdate tries to make requests, on unscaled time.
    /// </summary>
    [Tooltip("Performance tuning only! Use maxDispatchedVehiclesDaily to set the number of vehicles dispatched daily.")]
    public RandomAwait interval;

    [SerializeField]
    public TransportRequestPaymentHandlerBehaviour _paymentHandler;

    /// <summary>
    /// FormerlySerializedAs keeps values saved under the name pathingError.
    /// </summary>
    [GameDataObjectProperty(typeof(TransportErrorType))]
    [FormerlySerializedAs("pathingError")]
    public TransportErrorType cannotReachDestinationError;
    
    [GameDataObjectProperty(typeof(TransportErrorType))]
    public TransportErrorType cannotGoBackToOriginError;

    [GameDataObjectProperty(typeof(TransportErrorType))]
    public TransportErrorType reservationError;

    [SerializeField]
    private List<TransportError> _errors;

    private LazyComponentRef<JITVehicleFleet> _defaultFleet;

    private LazyComponentRef<VehicleQueue> _vehicleQueue;

    /// <summary>
    /// Reads the list created in Awake.
    /// </summary>
    public virtual bool hasErrors => errors.Count > 0;

    public TransportRequestPaymentHandlerBehaviour paymentHandler
    {
        get => _paymentHandler;
        set => _paymentHandler = value;
    }

    protected List<TransportError> errors => _errors;

    protected JITVehicleFleet defaultFleet => _defaultFleet.Get(this);

    protected VehicleQueue vehicleQueue => _vehicleQueue.Get(this);

    public virtual List<TransportError> GetTransportErrors(List<TransportError> preAlloc = null)
    {
        // Appends to the caller's list, or to one from the pool.
        ListPool<TransportError>.GetIfNull(ref preAlloc);

        foreach (var error in errors)
        {
            preAlloc.Add(error);
        }

        return preAlloc;
    }
    
    protected bool ValidateRequestCommon(TransportRequestHandle request)
    {
        // Cleared on every validation, so the list reflects only the latest request.
        errors.Clear();
        if (!CommonValidation(request, this, out var error))
        {
            // A failure without an error, such as a full queue, leaves the list empty.
            if (TransportError.IsError(error))
            {
                errors.Add(error);
            }
            return false;
        }

        return true;
    }

    protected bool CommonValidation(TransportRequestHandle request, object context, out TransportError error)
    {
        return CommonValidation(request, context, vehicleQueue, transport, out error);
    }

    protected bool CommonValidation(TransportRequestHandle request, object context, VehicleQueue vehicleQueue, BuildingTransportManager transportManager, out TransportError error)
    {
        error = TransportError.NONE;

        // With ?. and == true, a missing queue counts as not full.
        if (vehicleQueue?.IsQueueFull() == true)
        {
            // Queue is full so we wait
            return false;
        }

        bool hasPathToDestination = transportManager.HasPathTo(request.destination, request.network);
        bool hasPathToMe = transportManager.HasPathFrom(request.destination, request.network);
        // A path is requested only when cannotReachDestinationError is assigned. If AddPath fails,
        // the error depends on the missing direction. The method returns false even when AddPath
        // succeeds, so the request waits for a later attempt.
        if (!hasPathToDestination || !hasPathToMe)
        {
            // Try to request the path if possible
            if (cannotReachDestinationError && !transportManager.AddPath(request.destination, request.network))
            {
                // Example: the path there exists but the way back does not, so
                // cannotGoBackToOriginError is raised.
                var pathingError = hasPathToDestination ? cannotGoBackToOriginError : cannotReachDestinationError;
                error = pathingError.CreateError(context);
            }
            return false;
        }

        if (!request.CanReserve(out var reservedAllWanted, out _))
        {
            // An error is raised only for a DELIVER_TO request that could not reserve all it
            // wanted; other reservation failures return false without an error.
            if (reservationError && request.type == TransportRequestType.DELIVER_TO && !reservedAllWanted)
            {
                // Stop the requesting if we couldn't reserve because the space is full.
                // (instead of automatically cancelling the request)
                error = reservationError.CreateError(context);
            }
            return false;
        }

        return true;
    }
    
    protected virtual void Awake()
    {
        _errors = new List<TransportError>();
    }

    protected virtual void OnEnable()
    {
        ManagerBehaviour<CustomUpdateManager>.instance.Register(this);
    }

    public virtual void CustomUpdate()
    {
        if (!building.IsStateFlagSet(BuildingStateFlags.UserEnabled)) return;
        // Time.timeScale is checked first because the interval below ticks on unscaled time and
        // would keep counting during a pause.
        if (Time.timeScale <= 0f) return; // Prevent accumulation while paused.
        if (!interval.Tick(Time.unscaledTime)) return;

        if (CanMakeTransportRequests())
        {
            MakeTransportRequests();
        }
    }

    /// <summary>
    /// Checks the enabled flag again; overrides can add their own conditions.
    /// </summary>
    protected virtual bool CanMakeTransportRequests() => building.IsStateFlagSet(BuildingStateFlags.UserEnabled);

    protected virtual void MakeTransportRequests()
    {
    }

    public float GetPredictedVehicleDispatchCost(NetworkManager network, BuildingLogistics destination)
    {
        return GetPredictedVehicleDispatchCostCommon(transport, paymentHandler, network, destination);
    }

    protected float GetPredictedVehicleDispatchCostCommon(BuildingTransportManager transportManager, ITransportRequestPaymentHandlerBehaviour payment, NetworkManager network, BuildingLogistics destination)
    {
        // Each missing piece, whether payment handler, path, dispatcher or vehicle prefab, makes
        // the cost 0.
        if (payment == null)
            return 0f;
        if (!transportManager.TryGetPath(destination, network, out List<int> path))
            return 0f;
        // The return value is ignored; dispatcher is checked for a value on the next line.
        transportManager.TryGetDispatcherForNetwork(network, out var dispatcher);
        if (!dispatcher)
            return 0f;
        var dispatchedVehicle = dispatcher.fleet.vehiclePrefab;
        if (!dispatchedVehicle)
            return 0f;

        // Priced for a single product unit over the path's distance.
        var cost = payment.GetVehicleDispatchCost(
            logistics, destination, dispatchedVehicle, network.CalculateDistance(path), productAmount: 1
        );
        return cost;
    }
}
