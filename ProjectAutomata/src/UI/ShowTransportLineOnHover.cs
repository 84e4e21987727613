/*
 * Hovering this element shows, through TransportVisualizationManager, the transport for one
 * destination slot or one warehouse dispatch. Leaving or disabling the element hides that view
 * again.
 */
using ProjectAutomata;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    public class ShowTransportLineOnHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [HideInInspector] public ManualDestinationSlot destinationSlot;
        [HideInInspector] public WarehouseDispatchViewModel warehouseDispatchViewModel;
        /// <summary>
        /// Set only when this component opened a view, so HideLine never hides a view it did not
        /// show.
        /// </summary>
        bool _isActive;

        public void OnPointerEnter(PointerEventData eventData)
        {
            // When the full visualization is already visible, nothing is shown and _isActive stays
            // false, so the exit does not hide it.
            if (ManagerBehaviour<TransportVisualizationManager>.instance.visible)
                return;
            
            if (destinationSlot != null && destinationSlot.destination && destinationSlot.destinationManager)
            {
                // Treated as an export when the slot's destination is the manager's own building.
                var isExportOperation = destinationSlot.destination.building == destinationSlot.destinationManager.building;
               
                ManagerBehaviour<TransportVisualizationManager>.instance.ShowOnlyForSlot(destinationSlot, isExportOperation);
                
                _isActive = true;
            }
            else if (warehouseDispatchViewModel != null)
            {
                var isPush = warehouseDispatchViewModel.dispatchType == Warehouse.Operation.PUSH;
                ManagerBehaviour<TransportVisualizationManager>.instance.ShowOnlyForSlot(warehouseDispatchViewModel.warehouse, warehouseDispatchViewModel.client, warehouseDispatchViewModel.product, isPush, true);
                _isActive = true;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            HideLine();
        }

        /// <summary>
        /// Hides the view if the element is disabled while still hovered, since no exit event may
        /// arrive then.
        /// </summary>
        void OnDisable()
        {
            HideLine();
        }

        void HideLine()
        {
            if (!_isActive)
                return;

            ManagerBehaviour<TransportVisualizationManager>.instance.HideTransport();
            _isActive = false;
        }
    }
}
