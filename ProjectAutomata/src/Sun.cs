/*
 * Feeds the scene light's color times its intensity, and its forward direction, into the water
 * material's shader properties. Start caches the Light and its transform and sends the first
 * values. Update re-sends only when color, intensity or direction differ from the last values
 * sent. Inside the editor it re-sends every frame.
 */
using UnityEngine;

namespace ProjectAutomata {
	public class Sun : ManagerBehaviour<Sun> {
		public Light light {
			get {
				// Resolves the Light lazily, so it works before Start has run.
				if (_light == null) {
					_light = GetComponent<Light>();
				}
				
				return _light;
			}
		}
		
		private void Start() {
			_light = GetComponent<Light>();
			_lightTransform = _light.transform;
			UpdateParmaters();
		}

		private void UpdateParmaters() {
			lightColor = _light.color;
			lightIntensity = _light.intensity;
			lightDirection = _lightTransform.forward;
			// Intensity is folded into the color, alpha included: color (1, 0.5, 0, 1) at
			// intensity 2 sends (2, 1, 0, 2).
			waterMaterial.SetColor("_LightColor", lightColor * lightIntensity);
			waterMaterial.SetVector("_LightDirection", lightDirection);
		}

		private void Update() {
			if (Application.isEditor || lightIntensity != _light.intensity || lightColor != _light.color || lightDirection != _lightTransform.forward) {
				UpdateParmaters();
			}
		}

		[SerializeField]
		private Material waterMaterial;

		private Light _light;

		/// <summary>
		/// Last values sent, kept only for the change check in Update.
		/// </summary>
		private Color lightColor;
		private float lightIntensity;
		private Vector3 lightDirection;

		private Transform _lightTransform;
	}
}
