/*
 * Drives a timed alpha fade on a vehicle and its carried product. StartFadeIn or StartFadeOut sets
 * the fade type and loads _fadeCounter with fadeTime, and MainThreadUpdate counts it down each
 * frame, calling OnFadeEnded once it reaches zero. While the counter is positive, AreVisualDirty
 * reports dirty and ApplyVisualizations swaps in fadeMaterial with an alpha taken from the
 * remaining time. At the end, listeners and the optional one-shot callback are notified, and a
 * visuals change is triggered if requested.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ProjectAutomata
{
	public class VehicleFadingVisualization : VehicleFadingOverrideVisualsBase, IVehicleMainThreadUpdate
	{
		private static class Uniforms
		{
			public static int color = Shader.PropertyToID("_Color");
		}

		public enum FadingType : byte
		{
			None = 0,
			FadingIn,
			FadingOut
		}

		public float fadeTime = 0.75f;

		public bool isAnimating => _fadeCounter > 0;

		public event Action<FadingType> onVehicleFinishedFadeEvent;
		public event Action<FadingType> onVehicleStartedFadeEvent;

		private float _fadeCounter;
		private bool _resetOnFade;
		private FadingType _fadingType;
		private Action<Vehicle> _onVehicleFadedAction;

		public override void ApplyVisualizations(ref VehicleVisualizationManager.VehicleVisualizationContext context)
		{
			// Remaining fraction of the fade, 1 at the start and 0 at the end; for fadeTime 0.75
			// with 0.25 s left this is 0.333. Max and Clamp01 keep it in 0..1.
			float percentage = Mathf.Clamp01(Mathf.Max(0, _fadeCounter) / fadeTime);

			if (isAnimating)
			{
				// Reads the color of the current material, or of the default one, so the fade only
				// changes alpha.
				Color color = context.vehicleMaterial ? context.vehicleMaterial.GetColor(Uniforms.color) : context.defaultVehicleMaterial.GetColor(Uniforms.color);
				context.vehicleMaterial = fadeMaterial;
				UpdateBlock(context.vehiclePropertyBlock, color, percentage);

				if (context.hasProduct)
				{
					color = context.productMaterial ? context.productMaterial.GetColor(Uniforms.color) : context.defaultProductMaterial.GetColor(Uniforms.color);
					context.productMaterial = fadeMaterial;
					UpdateBlock(context.productPropertyBlock, color, percentage);
				}
			}
		}

		public override bool AreVisualDirty()
		{
			return isAnimating;
		}

		public void MainThreadUpdate()
		{
			if (_fadeCounter > 0)
			{
				_fadeCounter = Mathf.Max(_fadeCounter - Time.deltaTime, 0);
				if (_fadeCounter <= 0)
				{
					OnFadeEnded();
				}
			}
		}

		private void UpdateBlock(MaterialPropertyBlock block, Color originalColor, float fadePercent)
		{
			// Fading in uses 1 - fadePercent, so alpha rises from 0 to the original; fading out
			// uses fadePercent, so it drops to 0. With None no color is written.
			if (_fadingType == FadingType.FadingIn)
			{
				block.SetColor(Uniforms.color, new Color(originalColor.r, originalColor.g, originalColor.b, originalColor.a * (1 - fadePercent)));
			}
			else if (_fadingType == FadingType.FadingOut)
			{
				block.SetColor(Uniforms.color, new Color(originalColor.r, originalColor.g, originalColor.b, originalColor.a * fadePercent));
			}
		}

		private void OnDisable()
		{
			//Disabled while animating
			if (_fadeCounter > 0)
			{
				// Stops the fade without calling OnFadeEnded, so neither the finished event nor
				// the callback fires.
				_fadeCounter = 0;
			}
		}

		private void OnFadeEnded()
		{
			// Reset first so a handler that starts a new fade keeps its type; handlers get the
			// type that ended as the event argument.
			FadingType endedType = _fadingType;
			_fadingType = FadingType.None;
			_onVehicleFadedAction?.Invoke(vehicle);
			_onVehicleFadedAction = null;
			onVehicleFinishedFadeEvent?.Invoke(endedType);

			if (_resetOnFade)
			{
				// With the counter at zero, ApplyVisualizations no longer swaps materials and
				// AreVisualDirty returns false, so a change is requested to redraw with the
				// regular materials.
				TriggerVisualsChange();
			}
		}

		public void StartFadeIn()
		{
			_resetOnFade = true;
			StartFade(FadingType.FadingIn);
			// Cleared after StartFade so a callback left by an interrupted fade-out does not run
			// when this fade-in ends.
			_onVehicleFadedAction = null;
		}

		public void StartFadeOut(bool resetOnFade, Action<Vehicle> onVehicleFadedAction = null)
		{
			_resetOnFade = resetOnFade;
			StartFade(FadingType.FadingOut);
			_onVehicleFadedAction = onVehicleFadedAction;
		}

		private void StartFade(FadingType fadingType)
		{
			_fadingType = fadingType;
			_fadeCounter = fadeTime;
			onVehicleStartedFadeEvent?.Invoke(_fadingType);
		}
	}
}
