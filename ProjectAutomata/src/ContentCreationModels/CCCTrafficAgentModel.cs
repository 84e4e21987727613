/*
 * Pushes speed clamping, clipping slowdown, direction threshold and intersection timeout values
 * onto a TrafficAgent, together with two material references.
 */
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType = typeof(TrafficAgent))]
	public class CCCTrafficAgentModel : ContentCreationComponentModel<TrafficAgent>
	{
		/// <summary>
		/// With the default values, the heat speed clamp runs from 0.25 to 1.
		/// </summary>
		public float heatSpeedClampMin = 0.25f;
		public float heatSpeedClampMax = 1f;
		public float clippingSlowdownFactor;
		public float directionDotThreshold = 0.9f;
		public float intersectionLockTimeout;
		/// <summary>
		/// Materials are held as direct references rather than names, so unlike the string fields
		/// in other models they need no resolver call.
		/// </summary>
		public Material defaultMaterial;
		public Material transparentMaterial;

		#region implemented abstract members of ContentCreationComponentModel

		protected override void _LoadData(TrafficAgent component)
		{
			component.clippingSlowdownFactor = clippingSlowdownFactor;
			component.intersectionLockTimeout = intersectionLockTimeout;
			component.heatSpeedClampMin = heatSpeedClampMin;
			component.heatSpeedClampMax = heatSpeedClampMax;
			component.directionDotThreshold = directionDotThreshold;
			component.defaultMaterial = defaultMaterial;
			component.transparentMaterial = transparentMaterial;
		}

		#endregion
	}
}
