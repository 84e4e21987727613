/*
 * Abstract component whose subclasses define how UpdateCamera drives a given camera.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public abstract class CameraController : MonoBehaviour
	{
		public abstract void UpdateCamera(Camera targetCamera);
	}
}
