/*
 * Keeps a vehicle's product icon in step with its storage and fade state. It shows the first
 * stored product's svg icon, hides the icon while the vehicle is disabled or a fade-out starts,
 * shows it again when a fade-in ends, and hands it back to ObjectIconManager on destroy. Each step
 * acts only once _productIconInstance is set.
 */
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	public class VehicleIconUpdater : VehicleBehaviour
	{
		public VehicleIcon productIconPrefab;
		private VehicleIcon _productIconInstance;

		private void Start()
		{
		}

		private void OnDestroy()
		{
			if (_productIconInstance)
			{
				ManagerBehaviour<ObjectIconManager>.instance.DestroyIcon(_productIconInstance, productIconPrefab);
			}
		}

		private void StorageEvent(ProductDefinition definition, int amount, IActor deliverer = null)
		{
			UpdateProductIcon();
		}

		private void UpdateProductIcon()
		{
			if (_productIconInstance)
			{
				//Temporary only supports one stored item, should be changed if we allow icons on CMJs
				Product product = vehicle.productStorage.FirstOrDefault();
				// An empty storage gives null, which is passed on as the icon.
				_productIconInstance.SetProductIcon(product?.definition.svgIcon);
			}
		}

		private void OnEnable()
		{
			if (_productIconInstance)
			{
				UpdateProductIcon();
				_productIconInstance.ForceUpdatePosition();
			}
		}

		private void OnDisable()
		{
			if (_productIconInstance)
			{
				_productIconInstance.Enabled = false;
			}
		}

		private void OnStartedFading(VehicleFadingVisualization.FadingType fadingType)
		{
			//Fading starts, disable the icon.
			if (_productIconInstance && fadingType == VehicleFadingVisualization.FadingType.FadingOut)
			{
				_productIconInstance.Enabled = false;
			}
		}

		private void OnEndedFading(VehicleFadingVisualization.FadingType fadingType)
		{
			//Fading ended, enable the icon.
			if (_productIconInstance && fadingType == VehicleFadingVisualization.FadingType.FadingIn)
			{
				_productIconInstance.Enabled = true;
			}
		}
	}
}
