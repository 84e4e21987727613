/*
 * Draws pooled TransportLine objects, one per transport connection being shown. Every frame while
 * shown it scrolls the line material's texture; at the update interval it spreads active lines
 * apart by offset and rebuilds any line whose path, offset or rebuild state changed, adding the
 * building-side leaving and parking paths at its ends.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class TransportLineController : TransportVizElementController<TransportLine> {
		private readonly Vector2 _aimationSpeed;
		private TransportLine _transportLine;
		private Material _lineMaterial;

		public TransportLineController(TransportLine linePrefab, Material lineMaterial, float animSpeed, float updateInterval) : base(updateInterval) {
			_transportLine = linePrefab;
			_lineMaterial = lineMaterial;
			_aimationSpeed = new Vector2(animSpeed, 0);
			_updateInterval = updateInterval;
		}

		public override void Show(List<ITransportVizConnection> templates, Building origin) {
			base.Show(templates, origin);
			// Restarts the scroll at zero on each Show; changing the material affects every
			// renderer that uses it.
			_lineMaterial.mainTextureOffset = Vector2.zero;
		}

		public override void Update() {
			if (_show)
				_lineMaterial.mainTextureOffset += _aimationSpeed;

			if (!NeedsUpdate())
				return;

			var activeCount = 0;

			for (var i = 0; i < _slots.Count; i++)
				if (_slots[i].isActive)
					activeCount++;

			// Offsets centre the active lines: with 3 active, divisor is 0.25 and the lines get
			// 0.25, 0, then -0.25.
			var divisor = 1f / (activeCount + 1);

			for (var i = 0; i < _slots.Count; i++) {
				var slot = _slots[i];
				var line = _elements[i];
				var newPath = slot?.path;

				if (newPath == null && line.path == null)
					continue;

				// An inactive slot takes the offset of the current count without lowering it.
				var newOffset = divisor * activeCount - .5f;

				// Rebuilds only on change, so unchanged lines keep their geometry between updates.
				if (newPath != line.path || line.NeedsRebuild() ||
				    newOffset != line.offset) {
					var additionalOriginPath = slot != null
						? ReadAdditionalPath(slot.origin, false)
						: new List<Vector3>();

					var additionalDestinationPath = slot != null
						? ReadAdditionalPath(slot.destination, true)
						: new List<Vector3>();

					line.Reset(newPath, newOffset, additionalDestinationPath, additionalOriginPath,
						slot.isIncoming, slot.pathForward);
				}

				if (slot.isActive)
					activeCount--;
			}

			// base.Update records the time, so NeedsUpdate stays false until the interval passes
			// again.
			base.Update();
		}

		/// <summary>
		/// Lines come from PrefabPool and return to it in RecycleElement after being reset with
		/// empty data.
		/// </summary>
		protected override TransportLine GetElement(ITransportVizConnection slot, bool incoming) =>
			ManagerBehaviour<PrefabPool>.instance.RequestInstance(_transportLine.gameObject)
				.GetComponent<TransportLine>();

		protected override void RecycleElement(TransportLine element) {
			element.Reset(null, 0, null, null, false, false);
			ManagerBehaviour<PrefabPool>.instance.ReturnInstance(element.gameObject);
		}

		/// <summary>
		/// Origins use the building's leaving path and destinations its parking path; without a
		/// BuildingConnectionManager the extra path is empty.
		/// </summary>
		private List<Vector3> ReadAdditionalPath(ILogisticsUser user, bool isParking) {
			var buildingConnectionManager = user == null
				? null
				: user.connectionManager as BuildingConnectionManager;

			if (buildingConnectionManager == null)
				return new List<Vector3>();

			var list = ListPool<Vector3>.Get();
			var path = isParking
				? buildingConnectionManager.parkingPath
				: buildingConnectionManager.leavingPath;

			foreach (var element in path) {
				list.Add(element.position);
			}

			return list;
		}
	}
}
