/*
 * Describes one manual delivery route: a product taken from the owning manager's storage to a
 * destination building. It also holds its pause, wait-till-full, minimum-kept-at-source and
 * automatic max-accepted settings. The destination, source and product setters raise their change
 * event, with the old value, only when the value actually differs. The destination setter also
 * moves the subscription to the destination's onAcceptedUpdated and raises it again as
 * destinationAcceptedProductsChanged. Distance and dispatch cost ask the manager for this slot's
 * transport, network and destination. The events are NonSerialized, so their subscribers are not
 * stored with the slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata;

[Serializable]
[SavegameSpecialSerialized]
public class ManualDestinationSlot
{
    [SavegameSerialized]
    public ManualDestinationManager destinationManager;
    /// <summary>
    /// Not saved; hasError reads it.
    /// </summary>
    public TransportError validationError;

    [SavegameSerialized]
    public List<TransportRequestHandle> activeRequests = new();

    [field: NonSerialized]
    public event Action<ManualDestinationSlot, BuildingLogistics> destinationChanged;

    [field: NonSerialized]
    public event Action<ManualDestinationSlot, ProductDefinition> productChanged;
    
    [field: NonSerialized]
    public event Action<ManualDestinationSlot, ManualDestinationSource> sourceChanged;
    
    [field: NonSerialized]
    public event Action<ManualDestinationSlot> destinationAcceptedProductsChanged;

    [SavegameSerialized]
    public bool paused;
    
    [SavegameSerialized]
    private BuildingLogistics _destination;

    [SavegameSerialized]
    private ManualDestinationSource _source;

    [SavegameSerialized]
    private ProductDefinition _product;

    [SavegameSerialized]
    private bool _waitTillVehicleFull;

    [SavegameSerialized]
    private int _minStoredAtSource;
    
    [SavegameSerialized]
    private bool _autoMaxAccepted;

    /// <summary>
    /// Cached provider lookup on the destination; it is cleared on every destination change so it
    /// never points at the previous building.
    /// </summary>
    private LazyComponentRef<IAutoMaxAcceptedProvider> _destinationAutoMaxAcceptedProvider;

    public BuildingLogistics origin => destinationManager.logistics;
    public int productsInStorage => destinationManager.storage.Count(_product);

    public bool autoMaxAccepted
    {
        get => _autoMaxAccepted;
        set => _autoMaxAccepted = value;
    }

    public BuildingLogistics destination
    {
        get => _destination;
        set
        {
            if (_destination != value)
            {
                var oldValue = _destination;
                _destination = value;
                _destinationAutoMaxAcceptedProvider.Clear();

                // Unity's bool conversion makes destroyed objects count as false, so no
                // unsubscription is tried on them.
                if (oldValue)
                {
                    oldValue.onAcceptedUpdated -= OnDestinationAcceptedProductsChanged;
                }

                if (value)
                {
                    value.onAcceptedUpdated += OnDestinationAcceptedProductsChanged;
                }

                destinationChanged?.Invoke(this, oldValue);
            }
        }
    }

    public ManualDestinationSource source
    {
        get => _source;
        set
        {
            if (_source != value)
            {
                var oldValue = _source;
                _source = value;
                sourceChanged?.Invoke(this, oldValue);
            }
        }
    }

    public int distance
    {
        get
        {
            // Returns 0 both when there is no destination and when no path is found.
            if (!destination)
            {
                return 0;
            }

            var network = destinationManager.GetNetworkForSlot(this);
            if (!destinationManager.GetTransportForSlot(this).TryGetPath(destinationManager.GetDestinationForSlot(this), network, out List<int> path))
                return 0;
            // Distance is measured along the path the transport manager returns for the slot's
            // network.
            return network.CalculateDistance(path);
        }
    }

    public float dispatchCost
    {
        get
        {
            if (!destination) return 0f;
            return destinationManager.GetPredictedVehicleDispatchCost(this);
        }
    }

    private IAutoMaxAcceptedProvider destinationAutoMaxAcceptedProvider
    {
        get
        {
            if (_destination == null)
            {
                return null;
            }
            return _destinationAutoMaxAcceptedProvider.Get(_destination);
        }
    }

    public ProductDefinition product
    {
        get => _product;
        set
        {
            if (_product != value)
            {
                var oldValue = _product;
                _product = value;
                productChanged?.Invoke(this, oldValue);
            }
        }
    }

    public bool hasValidDestinationAndProduct => destination && product;

    public int maxAcceptedAtDestination
    {
        get
        {
            if (destination == null || product == null)
            {
                return 0;
            }
            // Auto mode asks the destination's provider for the origin owner's value, and falls
            // back to the destination storage limit when there is no provider.
            if (autoMaxAccepted && destinationAutoMaxAcceptedProvider != null)
            {
                return destinationAutoMaxAcceptedProvider.GetAutoMaxAccepted(product, origin.owner);
            }
            return destination.productStorage.GetMaxAccepted(product);
        }
    }

    /// <summary>
    /// Amount of product to keep stored at the origin.
    /// </summary>
    public int minStoredAtSource
    {
        get => _minStoredAtSource;
        // Negative input is clamped, so -5 is stored as 0.
        set => _minStoredAtSource = Mathf.Max(0, value);
    }

    /// <summary>
    /// A limit of 0 counts as unlimited, and maxAcceptedAtDestination also returns 0 when
    /// destination or product is missing.
    /// </summary>
    public bool destinationAcceptsInfiniteAmount => maxAcceptedAtDestination == 0;

    /// <summary>
    /// Only int.MaxValue reaches this, since the setter allows no larger value; it marks keeping
    /// everything.
    /// </summary>
    public bool sourceKeepsAll => minStoredAtSource >= int.MaxValue;

    public bool hasError => TransportError.IsError(validationError);

    public bool canWaitTillVehicleFull => destinationManager.canWaitTillVehicleFull;

    public bool waitTillVehicleFull
    {
        get => _waitTillVehicleFull;
        set => _waitTillVehicleFull = value;
    }

    public bool hasProduct => product;

    public void Clear(bool clearProduct = true)
    {
        // Cancels this slot's requests through its transport before the setters below raise
        // destinationChanged, and productChanged only when clearProduct is set.
        destinationManager.CancelSlotRequests(this, destinationManager.GetTransportForSlot(this));
        destination = null;
        paused = false;
        // Resets to the game option's default rather than to false.
        _waitTillVehicleFull = GameOptions.autoWaitTillFull;
        _autoMaxAccepted = false;
        if (clearProduct)
        {
            product = null;
        }
    }

    public bool DestinationAcceptsProduct()
    {
        // With a finite limit, destination must be set. Example: a limit of 100 accepts at 99
        // stored and refuses at 100.
        return destinationAcceptsInfiniteAmount || destination.storage.Count(product, false) < maxAcceptedAtDestination;
    }

    /// <summary>
    /// Writes backing fields directly, so no change events fire and otherSlot's onAcceptedUpdated
    /// subscription is not moved. Source and activeRequests are not copied.
    /// </summary>
    public void WriteMySettingsTo(ManualDestinationSlot otherSlot)
    {
        otherSlot.paused = paused;
        otherSlot._destination = _destination;
        otherSlot._destinationAutoMaxAcceptedProvider.Clear();
        otherSlot._product = _product;
        otherSlot._minStoredAtSource = _minStoredAtSource;
        otherSlot._waitTillVehicleFull = _waitTillVehicleFull;
        otherSlot._autoMaxAccepted = _autoMaxAccepted;
    }

    private void OnDestinationAcceptedProductsChanged()
    {
        destinationAcceptedProductsChanged?.Invoke(this);
    }
}
