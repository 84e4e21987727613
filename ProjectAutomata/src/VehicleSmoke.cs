/*
 * Attaches a pooled smoke prefab instance under smokeTransform at start. Each frame it switches
 * particle emission on while the mover's speed is above movementEmissionThreshold and the mover is
 * not in a tunnel, and off otherwise. TogglePS touches the particle systems only when the wanted
 * state differs from the last one set.
 */
namespace ProjectAutomata
{
	using UnityEngine;

	[RequireComponent(typeof(IMover))]
	public class VehicleSmoke : MonoBehaviour
	{
		public IMover mover { get { return _mover.Get(this); } }
		private LazyComponentRef<IMover> _mover;

		[Header("Configuration")]
		public GameObject prefab;
		public Transform smokeTransform;
		public float movementEmissionThreshold;

		[Header("Debug")]
		[SerializeField]
		private ParticleSystem[] particleSystems;
		[SerializeField]
		private GameObject instance;
		[SerializeField]
		private bool psState;

		public void Start()
		{
			instance = ManagerBehaviour<PrefabPool>.instance.RequestInstance (prefab);
			instance.transform.parent = smokeTransform;
			instance.transform.localPosition = Vector3.zero;
			instance.transform.localRotation = Quaternion.identity;
			particleSystems = instance.GetComponentsInChildren<ParticleSystem>();

			// Setting psState first makes the following TogglePS(true) return without touching the
			// systems. Emission keeps the prefab's own state until the first Update sets it.
			psState = true;
			TogglePS (psState);
		}

		private void TogglePS(bool state)
		{
			if (psState == state) {
				return;
			}

			for (int i = 0; i < particleSystems.Length; i++) {
				particleSystems [i].enableEmission = state;
			}

			psState = state;
		}

		public void Update()
		{
			TogglePS (mover.currentMovementSpeed > movementEmissionThreshold && !mover.isInTunnel);
		}
			
	}
}
