/*
 * Central contract for a game actor: an id, a name and a colour, plus access to the actor's
 * pathfinder, buildings, money, tech tree, contracts, loans, modifiers, world events and logistic
 * network. Further components are found by type through Get and Has. Because it extends
 * IDemolishAuthorization, each actor also answers whether another actor may demolish its buildings
 * or networks or change their traversability.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameEntityObject]
	public interface IActor : IDemolishAuthorization
	{
		int id { get; }

		string actorName { get; set; }

		Color color { get; set; }

		bool infiniteManualDestinations { get; }

		IAiSharedPathfinder sharedPathfinder { get; }

		IActorBuildingCollection buildings { get; }

		IMoneyAgent money { get; }

		ITechTreeAgent techTree { get; }

		ITechTreeLogistics techTreeLogistics { get; }

		IContractsAgent contracts { get; }

		ILoansAgent loans { get; }

		IActorModifiers modifiers { get; }

		IWorldEventAgent worldEvents { get; }

		ILogisticNetworkAgent logisticNetwork { get; }

		/// <summary>
		/// Get and Has look up an actor component by a runtime Type; the generic overloads take the
		/// type as a type argument instead.
		/// </summary>
		IActorComponent Get(Type actorComponentType);

		T Get<T>();

		bool Has(Type actorComponentType);

		bool Has<T>();

		void Kill();

		bool TryGetDifficultyParametersOverride(out DifficultyParameters difficultyParametersOverride);
	}
}
