/*
 * Holds what every world event shares: data, duration, region and actor. Initialize sets all four,
 * and afterward only the actor is publicly writable.
 */
using UnityEngine;

namespace ProjectAutomata {
	public abstract class WorldEventBase {
		public IActor actor;

		protected WorldEventDataBase _data;
		protected int _duration;
		protected Region _region;
		public abstract bool IsEventEnded();
		
		public WorldEventDataBase data {
			get => _data;
		}
		
		public int duration {
			get => _duration;
		}
		
		public Region region {
			get => _region;
		}

		public virtual void Initialize(WorldEventDataBase data, int duration, Region region, IActor actor) {
			_data = data;
			_region = region;
			_duration = duration;
			this.actor = actor;
		}

		/// <summary>
		/// Gives null when the data is not a TData.
		/// </summary>
		public TData GetData<TData>() where TData : WorldEventDataBase {
			return _data as TData;
		}
	}
}
