/*
 * Base for controllers that keep one visual element per transport connection. Show stores the
 * connection list and asks the subclass for an element per connection; Hide recycles every element
 * and clears both lists. Subclasses call NeedsUpdate for throttled work and base.Update to restart
 * the interval.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public abstract class TransportVizElementController<T> {
		protected List<T> _elements = new List<T>();
		protected List<ITransportVizConnection> _slots = new List<ITransportVizConnection>();
		protected bool _show;
		protected float _updateInterval;
		protected float _lastUpdate;
		protected Building _origin;

		public TransportVizElementController(float updateInterval) {
			_updateInterval = updateInterval;
		}

		public virtual void Show(List<ITransportVizConnection> templates, Building origin) {
			_origin = origin;
			// Keeps the caller's list itself, so _slots[i] pairs with _elements[i], and Hide's
			// clear empties the caller's list too.
			_slots = templates;

			foreach (ITransportVizConnection slot in templates) {
				_elements.Add(GetElement(slot, slot.isIncoming));
			}

			// Backdates the last update so the first refresh comes about 0.1 seconds after Show
			// instead of a full interval later.
			_lastUpdate = Time.unscaledTime - _updateInterval + .1f;
			_show = true;
		}

		public virtual void Hide() {
			foreach (var element in _elements)
				RecycleElement(element);

			_elements.Clear();
			_slots.Clear();
			_show = false;
		}

		protected bool NeedsUpdate() {
			// Uses unscaled time, so refreshes continue while the game is paused or time-scaled.
			return _show && _lastUpdate + _updateInterval < Time.unscaledTime;
		}

		public virtual void Update() {
			if (NeedsUpdate())
				_lastUpdate = Time.unscaledTime;
		}

		protected bool SlotIsActive(ITransportVizConnection slot) {
			return slot != null && slot.destination != null && slot.origin != null;
		}

		protected bool IsIncoming(ITransportVizConnection slot) {
			// Requires Show to have set _origin.
			return slot != null && slot.destination == _origin.logistics;
		}

		/// <summary>
		/// Returns null when the user or its connection manager is missing.
		/// </summary>
		protected GameObject GetBuildingGameObject(ILogisticsUser user) {
			var building = user == null || user.connectionManager == null
				? null
				: (user.connectionManager as
					BuildingConnectionManager).building;

			return building == null ? null : building.gameObject;
		}

		protected abstract T GetElement(ITransportVizConnection slot, bool incoming);
		protected abstract void RecycleElement(T element);
	}
}
