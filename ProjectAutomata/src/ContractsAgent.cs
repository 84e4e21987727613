/*
 * Holds the contracts that one actor has taken on and moves them through accept, transfer,
 * relinquish and completion. AcceptContract limits delivery contracts to maxContracts.
 * TransferContract first makes the previous holder relinquish the contract. Update polls the
 * contracts each frame and, for each completed one, raises the completion events, applies it,
 * clears it and drops it. After the settlement manager's initial build, the list is rebuilt from
 * the settlements' own contract records, so those records decide which contracts this agent holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Allows anyone properly derived from this component to accept and complete contracts.
    /// </summary>
    [SavegameEntityComponent]
    public class ContractsAgent : ActorComponent, IContractsAgent
    {
        public event Action<Contract> contractAccepted;
        public event Action<Contract> contractCompleted;
        
	    public int maxContracts
	    {
		    get
		    {
			    return _maxContracts;
		    }
	    }

	    public bool canAcceptContracts
	    {
		    get
		    {
			    // Only DeliveryContract instances count toward the limit; other contract types
			    // don't use up a slot.
			    return _activeContracts.Count(contract => contract is DeliveryContract) < _maxContracts;
		    }
	    }
        
	    /// <summary>
	    /// All contracts currently held by this agent.
	    /// </summary>
	    public ReadOnlyList<Contract> activeContracts
	    {
		    get
		    {
			    return new ReadOnlyList<Contract>(_activeContracts);
		    }
	    }

	    /// <summary>
	    /// Serialized both in the inspector and in savegames. The default is 3.
	    /// </summary>
	    [SerializeField]
        [SavegameSerialized]
        protected int _maxContracts = 3;

        protected List<Contract> _activeContracts = new List<Contract>();

	    /// <summary>
	    /// Accepts a new contract.
	    /// </summary>
	    public void AcceptContract(Contract contract)
	    {
		    // Capacity is checked before duplicates, so a full agent logs the capacity error even
		    // for a contract it already holds.
		    if(!canAcceptContracts)
		    {
			    Debug.LogError($"{actor} cannot accept anymore contracts!");
			    return;
		    }

		    if(_activeContracts.Contains(contract))
		    {
			    Debug.LogError($"{actor} already accepted this contract!");
			    return;
		    }
		    
		    // The contract is registered to this actor before it is stored and before
		    // contractAccepted fires, so handlers see it as owned.
		    contract.RegisterContract(actor);
		    _activeContracts.Add(contract);
		    OnContractAccepted(contract);
		    Debug.Log($"{actor} accepted {contract.GetType().Name} issued by {contract.issuer}.");
	    }
	    
	    /// <summary>
	    /// Relinquishes a contract which is thus returned to the list of free contracts.
	    /// </summary>
	    public void RelinquishContract(Contract contract)
	    {
		    // Remove returns false for a contract this agent doesn't hold. That case logs an
		    // error, and the contract keeps its owner.
		    if(!_activeContracts.Remove(contract))
		    {
			    Debug.LogError($"Contract was not accepted by {actor} and cannot be relinquished!");
			    return;
		    }

		    // Passing null clears the contract's owner after it leaves this list.
		    contract.TransferContract(null);
		    Debug.Log($"{actor} relinquished {contract.GetType().Name} issued by {contract.issuer}.");
	    }
	    
	    /// <summary>
	    /// Transfers a contract from one actor to another.
	    /// </summary>
	    public void TransferContract(Contract contract)
	    {
		    if(_activeContracts.Contains(contract))
		    {
			    Debug.LogError($"Contract already accepted by {actor} and cannot be transferred!");
			    return;
		    }

		    // The previous holder, if any, removes the contract from its own list first, so the
		    // contract doesn't appear in two agents' lists.
		    contract.acceptedActor?.contracts.RelinquishContract(contract);
		    
		    contract.TransferContract(actor);
		    _activeContracts.Add(contract);
		    OnContractAccepted(contract);

		    Debug.Log($"{contract.GetType().Name} issued by {contract.issuer} transferred to {actor}.");
	    }

	    /// <summary>
	    /// Try to get an active Contract of the given product by the given issuer
	    /// </summary>
	    public bool TryGetContract(ProductDefinition product, IActor issuer, out Contract contract)
	    {
		    // Returns the first held contract for this product and issuer that still has an
		    // undelivered amount. For example, 3 of 5 delivered still matches.
		    contract = null;
		    for(int i = 0; i < _activeContracts.Count; i++)
		    {
			    contract = _activeContracts[i];
			    if(contract.product == product && contract.issuer == issuer && contract.delivered < contract.amount)
			    {
				    return true;
			    }
		    }

		    return false;
	    }
	    
	    /// <summary>
	    /// Check whether we hold a contract for the given product.
	    /// </summary>
	    public bool HasContract(ProductDefinition product)
	    {
		    foreach(var contract in activeContracts)
		    {
			    if(contract.product == product)
				    return true;
		    }
		    
		    return false;
	    }

        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);
            // The handler is registered only once the world is ready. OnDestroy removes it again.
            SettlementManager.instance.initialBuildCompleted += OnInitialBuildCompleted;
        }

        private void OnDestroy()
        {
            // The manager may already be destroyed during teardown, and in that case there is
            // nothing to unsubscribe from.
            if (SettlementManager.instance == null)
                return;

            SettlementManager.instance.initialBuildCompleted -= OnInitialBuildCompleted;
        }

        private void OnInitialBuildCompleted(bool isFromSave)
        {
            // The list is cleared first, so rebuilding after a load or a repeated build doesn't
            // duplicate entries. Only active contracts assigned to this actor are collected, from
            // each settlement's current contract and its advancement contracts.
            _activeContracts.Clear();
            foreach (var settlement in SettlementManager.instance.settlements)
            {
                var contractsManager = settlement.contracts;
                if (contractsManager.hasContract && contractsManager.currentContract.active &&
                    contractsManager.currentContract.acceptedActor == actor)
                {
                    _activeContracts.Add(contractsManager.currentContract);
                }

                var advancement = settlement.advancement;
                // Settlements without an advancement component are skipped.
                if (!advancement)
                    continue;

                foreach (var contract in advancement.contracts)
                {
                    if (contract.active && contract.acceptedActor == actor)
                        _activeContracts.Add(contract);
                }
            }
        }

        protected virtual void Update()
        {
            // The loop runs backwards so that RemoveAt(i) doesn't shift contracts that haven't
            // been checked yet.
            for(int i = _activeContracts.Count - 1; i >= 0; i--)
            {
                var contract = _activeContracts[i];
                if(!contract.completed)
                    continue;
                
                // Completion is reported before Apply and ClearContract, so handlers still see the
                // contract's final data.
                OnContractCompleted(contract);
                contract.Apply();
                contract.ClearContract();
                _activeContracts.RemoveAt(i);
            }
        }

        protected virtual void OnContractAccepted(Contract contract)
        {
            contractAccepted?.Invoke(contract);
        }

        protected virtual void OnContractCompleted(Contract contract)
        {
            // The global ContractCompletedEvent is dispatched before the local contractCompleted
            // subscribers run.
            EventDispatcher.instance.DispatchEvent(new ContractCompletedEvent(contract));
            contractCompleted?.Invoke(contract);
        }
    }
}
