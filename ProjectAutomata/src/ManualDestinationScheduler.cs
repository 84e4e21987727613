/*
 * Picks the manual destination slot that dispatches next, rotating round-robin over the manager's
 * slots and, within one product, over the slots carrying that product. TryGetNextSlot holds back
 * while any request of the last dispatched slot has not started handling. Otherwise it scans
 * forward from that slot for one that is set up, unpaused and has stock, then lets
 * TryGetNextSlotForProduct choose among the slots with that product. Both cursors, the last
 * dispatched index and the per-product index, are saved with the game, so the rotation resumes
 * after loading.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata;

[SavegameSpecialSerialized]
public class ManualDestinationScheduler
{
    [SavegameSerialized]
    private ManualDestinationManager _destinationManager;

    /// <summary>
    /// -1 means nothing has been dispatched yet, so the next scan starts at slot 0 and the waiting
    /// check is skipped.
    /// </summary>
    [SavegameSerialized]
    private int _lastDispatchedSlotIndex = -1;

    /// <summary>
    /// For each product, the index of the slot last chosen for it; the next search for that product
    /// starts just after it.
    /// </summary>
    [SavegameSerialized]
    private ProductToIndex _productToSlotIndex = new();
    
    private List<ManualDestinationSlot> slots => _destinationManager.slots;

    public ManualDestinationScheduler(ManualDestinationManager destinationManager)
    {
        _destinationManager = destinationManager;
    }

    /// <summary>
    /// Leaves _destinationManager null, and slots and TryGetNextSlot need it before use.
    /// </summary>
    public ManualDestinationScheduler()
    {
    }

    public bool TryGetNextSlot(out ManualDestinationSlot nextSlot)
    {
        nextSlot = null;

        if (WaitingOnAnyRequestForLastDispatchedSlot())
        {
            return false;
        }
        
        for (var i = 0; i < slots.Count; i++)
        {
            // Example: with 4 slots and last dispatched 2, the scan visits 3, 0, 1, 2, so the slot
            // just dispatched is tried last.
            var index = (_lastDispatchedSlotIndex + 1 + i) % slots.Count;
            var slot = slots[index];
            if (slot.hasValidDestinationAndProduct && !slot.paused && _destinationManager.storage.Count(slot.product) != 0)
            {
                // The slot returned can differ from slots[index], because the per-product rotation
                // may move on to another slot with the same product.
                if (TryGetNextSlotForProduct(slot.product, out nextSlot))
                {
                    return true;
                }
            }
        }

        // When no slot qualifies, the cursor resets, so the next call starts from slot 0 without
        // waiting on old requests.
        _lastDispatchedSlotIndex = -1;
        return false;
    }

    private bool TryGetNextSlotForProduct(ProductDefinition product, out ManualDestinationSlot nextSlot)
    {
        nextSlot = null;
        int searchIndex;
        // A product not seen before starts at -1, so its first tested slot is 0.
        if (!_productToSlotIndex.TryGetValue(product, out searchIndex))
        {
            searchIndex = -1;
        }

        for (var i = 0; i < slots.Count; i++)
        {
            // Example: a stored index of 1 with 3 slots tries 2, 0 and then 1.
            searchIndex = (searchIndex + 1) % slots.Count;
            nextSlot = slots[searchIndex];
            if (nextSlot.product != product || nextSlot.destination == null || nextSlot.paused)
            {
                continue;
            }

            // Both cursors move only on success; a failed search leaves them as they were.
            _productToSlotIndex[nextSlot.product] = searchIndex;
            _lastDispatchedSlotIndex = searchIndex;
            return true;
        }

        return false;
    }

    private bool WaitingOnAnyRequestForLastDispatchedSlot()
    {
        // Covers the -1 start value and an index left beyond the end after slots were removed.
        if (_lastDispatchedSlotIndex < 0 || _lastDispatchedSlotIndex >= slots.Count)
        {
            return false;
        }

        var slot = slots[_lastDispatchedSlotIndex];
        foreach (var request in slot.activeRequests)
        {
            // A single request whose handling has not started blocks all dispatching; a slot with
            // no active requests never blocks.
            if (!_destinationManager.GetTransportForSlot(slot).DidRequestHandlingStart(request))
            {
                return true;
            }
        }

        return false;
    }
    
    [SavegameSpecialSerialized]
    public class ProductToIndex : SavegameDictionary<ProductDefinition, int>
    {
        protected override void SerializeKeyValue(System.IO.BinaryWriter writer, KeyValuePair<ProductDefinition, int> kvp)
        {
            // The key is written by asset name and read back through a GameData lookup, so saves
            // hold no object references.
            writer.Write(kvp.Key.name);
            writer.Write(kvp.Value);
        }

        protected override bool DeserializeKeyValue(System.IO.BinaryReader reader, out KeyValuePair<ProductDefinition, int> kvp)
        {
            GameData.instance.TryGetAsset(reader, out ProductDefinition key);
            kvp = new KeyValuePair<ProductDefinition, int>(key, reader.ReadInt32());
            // The int is read even when the name no longer resolves, which keeps the stream
            // aligned; the missing key converts to false and reports the entry as failed.
            return key;
        }
    }
}
