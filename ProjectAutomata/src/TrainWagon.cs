/*
 * Places one wagon at a given distance behind a point on a waypoint path. ParallelFixedUpdate
 * computes position and rotation into public fields without touching the transform, and SyncUpdate
 * later copies them onto it. Awake records the flat distances from the centre to both anchors and
 * the renderer's starting material. OnEnable restores that material each time the wagon is
 * enabled.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class TrainWagon : MonoBehaviour
	{
		public Transform anchorFront, anchorBack;

		public Vector3 position;
		public Quaternion rotation;

		private static readonly Vector3 _zero = Vector3.zero;
		private static readonly Quaternion _identity = Quaternion.identity;

		public float frontAnchorToCenterDistance
		{
			get { return _frontAnchorToCenterDistance; }
		}

		public float backAnchorToCenterDistance
		{
			get { return _backAnchorToCenterDistance; }
		}

		private float _frontAnchorToCenterDistance, _backAnchorToCenterDistance;
		private Transform _transform;
		private Renderer _renderer;
		private Material _defaultMaterial;


		void Awake()
		{
			_renderer = GetComponentInChildren<Renderer>();
			if (_renderer)
			{
				_defaultMaterial = _renderer.sharedMaterial;
			}

			_transform = transform;

			// Height is ignored: only x and z of the wagon and its anchors are compared. Both
			// anchors must be assigned before Awake.
			_backAnchorToCenterDistance = Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(anchorBack.position.x, anchorBack.position.z));
			_frontAnchorToCenterDistance = Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(anchorFront.position.x, anchorFront.position.z));
		}

		void OnEnable()
		{
			// A material set through SetRendererSharedMaterial does not survive disabling and
			// re-enabling.
			if (_renderer)
			{
				_renderer.sharedMaterial = _defaultMaterial;
			}
		}

		public void ParallelFixedUpdate(WaypointPath waypointPath, int waypointIndex, float waypointProgress, float walkBack)
		{
			Vector3 targetPosition = Vector3.zero;
			Vector3 targetEndPosition = _zero;
			Quaternion targetRotation = Quaternion.identity;
			Quaternion targetEndRotation = _identity;
			// Walks backward from the current point, segment by segment. Example: progress 0.25 on
			// an 8-long segment is 2 units in, so with walkBack 5 the walk leaves that segment and
			// walkBack becomes 3. The previous segment is entered at progress 1. If it is 10 long,
			// 10 >= 3, so the point lands 7 units in, at progress 0.7.
			while (waypointIndex >= 0 && walkBack > 0.0f)
			{
				float sectionLength = waypointPath.GetSegmentLength(waypointIndex);
				float sectionWalkDistance = waypointProgress * sectionLength;
				if (sectionWalkDistance >= walkBack)
				{
					sectionWalkDistance -= walkBack;
					waypointProgress = sectionWalkDistance / sectionLength;
					// Endpoints are read only for the segment the point lands in. The
					// sectionLength written here is not used afterwards.
					waypointPath.ReadSegmentInfo(waypointIndex, out targetPosition, out targetEndPosition, out targetRotation, out targetEndRotation, out sectionLength);
					break;
				}
				else
				{
					waypointIndex--;
					walkBack -= sectionWalkDistance;
					waypointProgress = 1.0f;
				}
			}

			// If no segment was read, the targets stay zero and identity, so the wagon gets the
			// origin and the identity rotation. This happens when walkBack is not positive, the
			// index is negative, or the path start is passed. Rotation components are blended with
			// the same progress factor as position.
			rotation.x = targetRotation.x + waypointProgress * (targetEndRotation.x - targetRotation.x);
			rotation.y = targetRotation.y + waypointProgress * (targetEndRotation.y - targetRotation.y);
			rotation.z = targetRotation.z + waypointProgress * (targetEndRotation.z - targetRotation.z);
			rotation.w = targetRotation.w + waypointProgress * (targetEndRotation.w - targetRotation.w);
			position.x = targetPosition.x + waypointProgress * (targetEndPosition.x - targetPosition.x);
			position.y = targetPosition.y + waypointProgress * (targetEndPosition.y - targetPosition.y);
			position.z = targetPosition.z + waypointProgress * (targetEndPosition.z - targetPosition.z);
		}

		public void SyncUpdate()
		{
			// This is the only place this class moves the transform.
			_transform.position = position;
			_transform.rotation = rotation;
		}

		public static TrainWagon Create(TrainWagon prefab)
		{
			// Instantiates the prefab's whole GameObject and returns the TrainWagon on the copy.
			return UnityEngine.Object.Instantiate(prefab.gameObject).GetComponent<TrainWagon>();
		}

		public void SetRendererSharedMaterial(Material material)
		{
			// Does nothing for wagons without a child renderer.
			if (_renderer)
			{
				_renderer.sharedMaterial = material;
			}
		}
	}
}
