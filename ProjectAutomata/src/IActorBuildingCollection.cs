/*
 * Collection of one actor's buildings: it can be enumerated and counted, filtered or counted by
 * prefab or tag, and checked for a prefab, optionally within a zone. Add and Remove change the set
 * and raise onBuildingAdded and onBuildingRemoved. Reads are bracketed by the EnterReadLock and
 * ExitReadLock pair.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public interface IActorBuildingCollection : IEnumerable<Building>, IEnumerable
	{
		int count { get; }

		List<RecipeUser> recipeUsers { get; }

		List<BuildingPollutionEffect> affectedByPollution { get; }

		event Action<Building> onBuildingAdded;

		event Action<Building> onBuildingRemoved;

		void EnterReadLock();

		void ExitReadLock();

		void Add(Building building);

		void Remove(Building building);

		List<Building> Filter(Building prefab);

		List<Building> Filter(BuildingTag tag);

		int Count(Building prefab);

		int Count(BuildingTag tag);

		bool Contains(Building prefab, RegionZone zone = null);

		/// <summary>
		/// A separate step that runs once a savegame has been loaded into the collection.
		/// </summary>
		void InitializeAfterSavegameLoad();
	}
}
