/*
 * Tilts its own transform around x and z in response to its movement, like a damped spring. Update
 * steps the simulation in fixed updateInterval slices of unscaled time. Each step turns the
 * position change since the last step into a velocity kick and pulls state toward zero by
 * stiffness. It then scales velocity by damping and writes state into the euler x and z angles.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class SpringInertia : MonoBehaviour
	{
		[Header("Config")]
		public Vector3	damping;
		public Vector3	stiffness;
		public float	inertiaStrength;
		public float	maxChange = 1f;
		public float	updateInterval = 0.02f;

		[Header("DEBUG")]
		[SerializeField]
		private Vector3	state;
		[SerializeField]
		private Vector3	velocity;
		[SerializeField]
		private Vector3	lastFramePos;

		private bool	wasInitialized = false;
		private float	time;

		public void Init()
		{
			 lastFramePos = transform.position;
			 state		= Vector3.zero;
			 velocity	= Vector3.zero;
		}

		void Update()
		{
			time += Time.unscaledDeltaTime;
			// Leftover time carries over to the next frame; 0.05 seconds with a 0.02 interval runs
			// two steps and keeps 0.01.
			while (time >= updateInterval)
			{
				time -= updateInterval;
				UpdateAnimation(updateInterval);
			}
		}

		private void UpdateAnimation(float dt)
		{
			if (!wasInitialized)
			{//To avoid teleporting in first update if target pos was initialized no in start()
			 lastFramePos = transform.position;
			 state		= Vector3.zero;
			 velocity	= Vector3.zero;
				wasInitialized	= true;
				return;
			}

			Vector3 change = (transform.position - lastFramePos);
			change = transform.TransformDirection(change);
			change.y = 0.0f;

			// Swapping x and z makes movement along one axis tilt the object around the other.
			float tmp = change.x;
			change.x = change.z;
			change.z = tmp;

			float magnitude = change.magnitude;
			// The change is capped at maxChange in length, so a 3-unit jump with maxChange 1 acts
			// as 1 unit in the same direction.
			if (magnitude > maxChange) {
				change = change / magnitude * maxChange;
			}

			velocity	+= change * inertiaStrength;
			velocity	+= Vector3.Scale(-state, stiffness);
			// Damping multiplies each velocity axis once per step, so values below 1 make the
			// velocity decay.
			velocity	 = Vector3.Scale(velocity, damping);

			state		+= velocity * dt;

			Vector3 angles = transform.eulerAngles;
			angles.x = state.x;
			angles.z = state.z;
			transform.eulerAngles = angles;

			lastFramePos = transform.position;
		}
	}
}
