/*
 * Building component that receives contract deliveries and keeps this building's list of active
 * contracts. It listens to its storage's reservation and put events. Each event credits the
 * reserved or delivered count of the first unfinished contract matching the delivering actor and
 * product. CanAccept serves the logistics interface: an actor may deliver a product only if one of
 * its contracts here names that product. A contract is added only when its issuer owns the
 * building and its target is this building.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class ContractsTarget : BuildingBehaviour, ILogisticsAcceptControl
    {
        /// <summary>
        /// Filled by Contract.RegisterContract, and again by Contract.OnSavegameDeserialize after a
        /// load.
        /// </summary>
        private List<Contract> _contracts = new List<Contract>();

        public IActor owner => building.buildingOwner;

        public void OnReservationReleased(StorageReservationHandle reservation)
        {
            if (TryGetContract(reservation.reserver, reservation.definition, out Contract contract))
            {
                // Releasing undoes what OnReserved added, so reserved holds only reservations not
                // yet released.
                contract.reserved -= reservation.amount;
            }
        }

        public void OnReserved(StorageReservationHandle reservation)
        {
            if (TryGetContract(reservation.reserver, reservation.definition, out Contract contract))
            {
                contract.reserved += reservation.amount;
            }
        }

        public void OnPut(ProductDefinition definition, int amount, IActor deliverer)
        {
            // Units from an actor with no matching unfinished contract are credited to no
            // contract.
            if (TryGetContract(deliverer, definition, out Contract contract))
            {
                // Once delivered reaches amount, the contract is completed and stops matching, so
                // later units are not credited to it.
                contract.delivered += amount;
            }
        }

        public void AddContract(Contract contract)
        {
            // Each check logs an error and skips the add instead of throwing.
            if (contract.issuer != building.buildingOwner)
            {
                Debug.LogError("Contracts owner: " + contract.issuer.actorName + " differs from building owner: " + building.buildingOwner.actorName);
                return;
            }

            if (contract.target != this)
            {
                Debug.LogError("Trying to add to " + buildingName + " a contract for a different target: " + contract.target.buildingName);
                return;
            }

            if (_contracts.Contains(contract))
            {
                Debug.LogError($"Trying to add the same contract {contract} twice to {buildingName}");
                return;
            }

            _contracts.Add(contract);
        }

        public void RemoveContract(Contract contract)
        {
            _contracts.Remove(contract);
        }

        public bool TryGetContract(IActor deliverer, ProductDefinition product, out Contract contract)
        {
            contract = null;
            for (int i = 0; i < _contracts.Count; ++i)
            {
                // Returns the first match in list order; completed contracts are passed over, so a
                // later contract for the same actor and product can still receive units.
                if (_contracts[i].acceptedActor == deliverer && _contracts[i].product == product && !_contracts[i].completed)
                {
                    contract = _contracts[i];
                    return true;
                }
            }

            return false;
        }

        public bool CanAccept(IActor actor, ProductDefinition product)
        {
            foreach (Contract contract in _contracts)
            {
                // Unlike TryGetContract, completed contracts still count here.
                if (contract.acceptedActor == actor && contract.product == product)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Storage events are hooked in Start; nothing is credited before it runs.
        /// </summary>
        private void Start()
        {
            storage.onReserved += OnReserved;
            storage.onReservationReleased += OnReservationReleased;
            storage.onPut += OnPut;
        }
    }
}
