/*
 * Draws one dot per moving vehicle on a horizontal line, placed by route progress. The source is
 * either a manual destination slot or a warehouse dispatch view model, and the slot wins when both
 * are set. Each Update hides every pooled dot, resets the index, then re-adds dots for each
 * qualifying dispatch ticket. Dots are instantiated from dotPrefab only when the pool runs short
 * and are never destroyed. Outbound vehicles use filledVehicleColor measured from the left;
 * returning ones use emptyVehicleColor mirrored from the right.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace ProjectAutomata
{
	public class DestinationSlotTruckDots : MonoBehaviour
	{
		public GameObject dotPrefab;
		public Color filledVehicleColor;
		public Color emptyVehicleColor;
		[HideInInspector]
		public ManualDestinationSlot destinationSlot;
		[HideInInspector]
		public WarehouseDispatchViewModel dispatchViewModel;
		private List<Image> dots = new List<Image>();
		private float dotsLineLength;
		private int _dotIndex;
		private void OnEnable()
		{
			// Width is read only on enable, so a later resize is missed until the component is
			// re-enabled.
			dotsLineLength = (base.transform as RectTransform).rect.width;
		}
		private void Update()
		{
			foreach (Image dot in dots)
			{
				dot.gameObject.SetActive(value: false);
			}
			_dotIndex = 0;
			if (destinationSlot != null && destinationSlot.destinationManager != null && destinationSlot.origin != null)
			{
				BuildingTransportManager buildingTransportManager = destinationSlot.origin.transport;
				// A set source's transport manager replaces the origin's for looking up tickets.
				if (destinationSlot.source != null)
				{
					buildingTransportManager = destinationSlot.source.transport;
				}
				foreach (TransportRequestHandle activeRequest in destinationSlot.activeRequests)
				{
					AddDotsForTicket(buildingTransportManager.GetDispatchTicketHandleForRequest(activeRequest));
				}
			}
			else
			{
				if (dispatchViewModel == null || dispatchViewModel.targetBuilding == null || dispatchViewModel.destination == null)
				{
					return;
				}
				List<TransportRequestHandle> requestList = null;
				BuildingTransportManager targetTransportManager = dispatchViewModel.targetBuilding.logistics.transport;
				bool reversedColor = false;
				// When the target is itself the destination, requests toward the warehouse are
				// shown instead, and the direction colors are swapped.
				if (dispatchViewModel.targetBuilding == dispatchViewModel.destination)
				{
					requestList = targetTransportManager.GetRequestListForDestination(dispatchViewModel.warehouse.building);
					reversedColor = true;
				}
				else
				{
					requestList = targetTransportManager.GetRequestListForDestination(dispatchViewModel.destination);
				}
				if (requestList != null)
				{
					foreach (TransportRequestHandle request in requestList)
					{
						// Only started requests for this view's product are drawn.
						if (request.status == TransportRequestStatus.STARTED && request.product == dispatchViewModel.product)
						{
							VehicleDispatchTicketHandle ticket = targetTransportManager.GetDispatchTicketHandleForRequest(request);
							AddDotsForTicket(ticket, reversedColor);
						}
					}
				}
			}
		}
		private void AddDotsForTicket(VehicleDispatchTicketHandle ticket, bool reversedColor = false)
		{
			// Invalid tickets and tickets not in the DOING state add no dots.
			if (!ticket.IsValidHandle || ticket.state != VehicleDispatchTicketState.DOING)
			{
				return;
			}
			foreach (Vehicle dispatchedVehicle in ticket.dispatchedVehicles)
			{
				IMover mover = dispatchedVehicle.mover;
				if (mover == null)
				{
					continue;
				}
				if (dots.Count <= _dotIndex)
				{
					GameObject dotObject = Object.Instantiate(dotPrefab, base.transform);
					dots.Add(dotObject.GetComponent<Image>());
				}
				dots[_dotIndex].gameObject.SetActive(value: true);
				Vector3 position = Vector3.zero;
				position.x = mover.progress * dotsLineLength;
				bool isReturning = dispatchedVehicle.IsGoingHome();
				if (reversedColor)
				{
					isReturning = !isReturning;
				}
				if (isReturning)
				{
					position.x = dotsLineLength - position.x;
					dots[_dotIndex].color = emptyVehicleColor;
				}
				else
				{
					dots[_dotIndex].color = filledVehicleColor;
				}
				// A NaN or out-of-range x is clamped into 0 to the line length.
				if (float.IsNaN(position.x) || position.x < 0f)
				{
					position.x = 0f;
				}
				if (position.x > dotsLineLength)
				{
					position.x = dotsLineLength;
				}
				dots[_dotIndex].rectTransform.anchoredPosition = position;
				_dotIndex++;
			}
		}
	}
}
