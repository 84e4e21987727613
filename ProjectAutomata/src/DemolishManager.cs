using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Collects demolish targets from registered providers and asks registered validators whether
	/// demolition may proceed.
	/// </summary>
	public class DemolishManager : ManagerBehaviour<DemolishManager>
	{
		private List<IDemolishableProvider> providers = new List<IDemolishableProvider>();
		private List<IDemolishValidator> validators = new List<IDemolishValidator>();

		/// <summary>
		/// Add demolishable by tile index to a given list
		/// </summary>
		/// <returns>Given list/preAlloc list.</returns>
		public List<IDemolishable> GetDemolishables(IActor actor, List<int> tiles, List<IDemolishable> preAlloc = null)
		{
			// Shared across all tiles so providers can skip a target that several tiles already
			// reported, for example a multi-tile building.
			var lookup = HashSetPool<IDemolishable>.Get();
			ListPool<IDemolishable>.GetIfNull(ref preAlloc);
			for (var i = 0; i < tiles.Count; i++)
			{
				GetDemolishables(actor, tiles[i], preAlloc, lookup);
			}

			HashSetPool<IDemolishable>.Return(lookup);
			return preAlloc;
		}

		/// <summary>
		/// Add demolishable by tile index to a given list
		/// </summary>
		/// <returns>Given list/preAlloc list.</returns>
		public List<IDemolishable> GetDemolishables(IActor actor, int tile, List<IDemolishable> preAlloc = null,
			HashSet<IDemolishable> lookup = null)
		{
			ListPool<IDemolishable>.GetIfNull(ref preAlloc);
			for (int i = 0; i < providers.Count; i++)
			{
				// Providers append to preAlloc. The lookup may be null when this overload is
				// called directly, so providers must handle that.
				providers[i].GetDemolishables(actor, tile, preAlloc, lookup);
			}

			return preAlloc;
		}


		/// <summary>
		/// Check if demolition is valid
		/// </summary>
		public bool AllowDemolish()
		{
			// Every validator must pass. With no validators registered, demolition is always
			// allowed.
			foreach (var demolishValidator in validators)
			{
				if (!demolishValidator.Validate()) return false;
			}

			return true;
		}

		public void RegisterProvider(IDemolishableProvider provider)
		{
			providers.Add(provider);
		}

		public void RegisterValidator(IDemolishValidator validator)
		{
			validators.Add(validator);
		}
	}
}
