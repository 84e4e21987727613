/*
 * An actor's contracts: accept, relinquish or transfer a contract, or look one up by product and
 * originator. It exposes maxContracts, canAcceptContracts and the active contracts as a read-only
 * list, and raises events when a contract is accepted or completed.
 */
using System;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public interface IContractsAgent : IActorComponent
	{
		int maxContracts { get; }

		bool canAcceptContracts { get; }

		ReadOnlyList<Contract> activeContracts { get; }

		event Action<Contract> contractAccepted;

		event Action<Contract> contractCompleted;

		void AcceptContract(Contract contract);

		void RelinquishContract(Contract contract);

		void TransferContract(Contract contract);

		bool TryGetContract(ProductDefinition product, IActor originator, out Contract contract);

		bool HasContract(ProductDefinition product);
	}
}
