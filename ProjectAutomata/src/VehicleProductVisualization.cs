/*
 * Shows the product a vehicle carries as a pooled model under an anchor in the vehicle's current
 * visualization. Each storage change compares the carried product with the one shown. On a change,
 * the old instance goes back to PrefabPool and a new one is requested from the product's
 * visualRepresentation and parented to the anchor. onVisualizationUpdate then fires with the new
 * instance or null.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    public class VehicleProductVisualization : VehicleProductVisualizationBase
	{
		public GameObject visualizationInstance;
		public event Action<GameObject> onVisualizationUpdate;

		private ProductDefinition visualizedProduct;
		private Transform _productAnchor;

		protected override void OnStorageChanged()
		{
			//Wait for the visualization to be initialized.
			if (!_productAnchor) return;

			ProductDefinition carrying = carryingProduct;
			if (carrying != visualizedProduct)
			{ 
				//Remove the original visualization
				if (!visualizationInstance.IsNull())
				{
					visualizationInstance.transform.parent = null;
					visualizationInstance.SetActive(false);
					ManagerBehaviour<PrefabPool>.instance.ReturnInstance(visualizationInstance);
					visualizationInstance = null;
				}

				if (carrying != null && !carrying.visualRepresentation.IsNull())
				{
					visualizationInstance = ManagerBehaviour<PrefabPool>.instance.RequestInstance(carrying.visualRepresentation);
					visualizationInstance.transform.parent = _productAnchor;
					visualizationInstance.transform.localPosition = Vector3.zero;
					visualizationInstance.transform.localRotation = carrying.visualRepresentation.transform.localRotation;
					visualizationInstance.SetActive(true);
				}

				visualizedProduct = carrying;

				// The anchor, and with it the product model, is active only while something is
				// carried.
				_productAnchor.gameObject.SetActive(isCarryingProduct);

				onVisualizationUpdate?.Invoke(visualizationInstance);
			}
		}

		private Transform FindProductAnchor(GameObject visualization)
		{
			Transform anchor = visualization.GetComponentInChildren<VehicleProductVisualizationAnchor>().transform;
			return anchor;
		}

		public override void OnVisualizationChanged(GameObject visualization)
		{
			_productAnchor = FindProductAnchor(visualization);
			// Clearing visualizedProduct makes OnStorageChanged treat any carried product as new
			// and attach it to the new anchor.
			visualizedProduct = null;
			OnStorageChanged();
		}
	}
}
