/*
 * Shows where goods move to and from a selected building by collecting its transport connections
 * and handing one shared list to three controllers for colors, icons and lines. ShowTransport
 * gathers the building's outgoing manual slots, other buildings' manual slots that target it,
 * predicted warehouse pushes and pulls when it is a warehouse client, and its clients' predicted
 * traffic when it is a warehouse. The ShowOnlyForSlot variants show a single line, HideTransport
 * releases everything, and Update ticks all three controllers every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
	public class TransportVisualizationManager : ManagerBehaviour<TransportVisualizationManager> {
		public PostProcessProfile grayscaleProfile;
		public Camera overlayCamera;
		public TransportLine transportLine;
		public TransportIcon transportIcon;
		public Material transportLineMaterial;
		public float transportLineAnimationSpeed;
		public float transportLineUpdateInterval;

		public bool visible => _visible;
		public Building building { get; private set; }
		private TransportLineController _lineController;
		private TransportIconController _iconController;
		private TransportColorController _colorController;
		private GameObject[] buildings;
		private bool _visible;
		/// <summary>
		/// The controllers keep this same list as their slots, so clearing it or hiding a
		/// controller clears it for all.
		/// </summary>
		private List<ITransportVizConnection> allJobs = new List<ITransportVizConnection>();

		private void Awake() {
			_lineController = new TransportLineController(transportLine, transportLineMaterial, transportLineAnimationSpeed, transportLineUpdateInterval);
			_iconController = new TransportIconController(transportIcon, transportLineUpdateInterval);

			_colorController = new TransportColorController(transportLineUpdateInterval, grayscaleProfile, overlayCamera,
				LayerMask.NameToLayer("TransportVisualisation"), LayerMask.NameToLayer("Default"));
		}

		public bool ShowTransport(Building building, bool overrideVisibility = false) {
			// Returns false and changes nothing while already visible, unless overrideVisibility
			// forces a refresh.
			if (_visible && !overrideVisibility)
				return false;

			// Acts only when visible, clearing the previous view before the new one is built.
			HideTransport();
			_visible = true;
			this.building = building;
			allJobs.Clear();

			var manager = building.GetComponent<ManualDestinationManager>();

			if (manager) {
				LoadOutgoingConnections(manager, allJobs);
				LoadIncommingConnections(manager, allJobs);
			}

			var client = building.GetComponent<IWarehouseClient>();
			if (client != null)
				LoadAutoConnections(client, allJobs);

			var warehouse = building.GetComponent<Warehouse>();
			if (warehouse)
				LoadWarehouseConnections(warehouse, allJobs);

			// Each controller receives the same list and origin building.
			_colorController.Show(allJobs, this.building);
			_iconController.Show(allJobs, this.building);
			_lineController.Show(allJobs, this.building);
			return true;
		}

		public void ShowOnlyForSlot(ManualDestinationSlot slot, bool incoming) {
			HideTransport();

			// The earlier view is hidden even when the slot is null.
			if (slot == null) 
				return;

			_visible = true;
			allJobs.Add(new ManualTransportVizConnection(slot, incoming));
			// Only lines are shown, and the origin passed is null because HideTransport cleared
			// it.
			_lineController.Show(allJobs, building);
		}

		public void ShowOnlyForSlot(Warehouse warehouse, IWarehouseClient warehouseClient,
			ProductDefinition definition, bool incoming, bool isWarehouse) {
			HideTransport();

			if (warehouse == null) 
				return;

			_visible = true;
			allJobs.Add(new AutoTransportVizConnection(warehouse, warehouseClient, definition, incoming, isWarehouse));
			_lineController.Show(allJobs, building);
		}

		public void HideTransport() {
			if (!_visible)
				return;

			building = null;
			_visible = false;
			_iconController.Hide();
			_lineController.Hide();
			_colorController.Hide();
			allJobs.Clear();
		}

		private void Update() {
			_lineController.Update();
			_iconController.Update();
			_colorController.Update();
		}

		private void LoadOutgoingConnections(ManualDestinationManager manager, List<ITransportVizConnection> list) {
			foreach (ManualDestinationSlot slot in manager.slots) {
				list.Add(new ManualTransportVizConnection(slot, false));
			}
		}

		private void LoadIncommingConnections(ManualDestinationManager manager, List<ITransportVizConnection> list) {
			// Scans every building for manual slots whose destination is this building's
			// logistics, marking them incoming; buildings without logistics or a slot manager are
			// skipped.
			foreach (Building building in ManagerBehaviour<BuildingManager>.instance.buildingsList) {
				if (building.logistics == null) continue;
				var slotOwnerManager = building.GetComponent<ManualDestinationManager>();
				if (slotOwnerManager == null) continue;

				foreach (ManualDestinationSlot slot in slotOwnerManager.slots) {
					if (slot != null && slot.destination == this.building.logistics)
						list.Add(new ManualTransportVizConnection(slot, true));
				}
			}
		}

		private void LoadAutoConnections(IWarehouseClient warehouseClient, List<ITransportVizConnection> allJobs) {
			var predictions = ListPool<PredictedRecurringTransport>.Get();

			// Pushes become outgoing connections to each predicted warehouse.
			if (warehouseClient is IWarehousePushPredictor pushPredictor) {
				pushPredictor.GetPredictedPush(predictions);

				foreach (var prediction in predictions) {
					allJobs.Add(new AutoTransportVizConnection(prediction.warehouse, warehouseClient,
						prediction.definition, false, false));
				}
			}

			if (warehouseClient is IWarehousePullPredictor pullPredictor) {
				predictions.Clear();
				pullPredictor.GetPredictedPull(predictions);

				// Each predicted pull becomes an incoming connection from every warehouse in
				// range, so 2 products and 3 warehouses give 6 connections.
				foreach (var prediction in predictions) {
					foreach (var warehouse in warehouseClient.warehousesInRange) {
						allJobs.Add(new AutoTransportVizConnection(warehouse, warehouseClient, prediction.definition,
							true, false));
					}
				}
			}
		}

		private void LoadWarehouseConnections(Warehouse warehouse, List<ITransportVizConnection> allJobs) {
			var predictions = ListPool<PredictedRecurringTransport>.Get();
			var clients = warehouse.GetClients(null);

			foreach (var client in clients) {
				// Only clients assigned to this warehouse count; seen from the warehouse, a
				// client's push is incoming and its pull outgoing, with isWarehouse set.
				if (client.warehouse.Equals(warehouse)) {
					if (client is IWarehousePushPredictor pushPredictor) {
						predictions.Clear();
						pushPredictor.GetPredictedPush(predictions);

						foreach (var prediction in predictions) {
							allJobs.Add(new AutoTransportVizConnection(warehouse, client, prediction.definition, true,
								true));
						}
					}

					if (client is IWarehousePullPredictor pullPredictor) {
						predictions.Clear();
						pullPredictor.GetPredictedPull(predictions);

						foreach (var prediction in predictions) {
							allJobs.Add(new AutoTransportVizConnection(warehouse, client, prediction.definition, false,
								true));
						}
					}
				}
			}

			// Both pooled lists go back to ListPool once the connections are built.
			ListPool<IWarehouseClient>.Return(clients);
			ListPool<PredictedRecurringTransport>.Return(predictions);
		}
	}
}
