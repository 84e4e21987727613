/*
 * Lists views of the active player's delivery contracts. The contracts agent is fetched lazily
 * from the active actor and subscribed to once found. The list is cleared and rebuilt from the
 * agent's active contracts on enable and on every frame. Accepted-contract events also append a
 * view, which the next rebuild replaces.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class PlayerContractsUIView : MonoBehaviour
    {
        public List<ContractUIView> contracts { get; } =new List<ContractUIView>();

        public int maxContracts {
            get {
                // 0 until an agent has been found.
                return _playerContracts?.maxContracts ?? 0;
            }
        }

        public int contractsCount {
            get {
                return contracts.Count;
            }
        }

        public bool hasContracts {
            get {
                return contracts.Count > 0;
            }
        }

        private void UpdatePlayerContracts()
        {
            // The lookup is retried on each call until the active actor and its agent exist.
            if (_playerContracts == null) {
                _playerContracts = Player.activeActor?.Get<IContractsAgent>();
                if (_playerContracts != null) {
                    _playerContracts.contractAccepted += OnPlayerAcceptedContract;
                }
            }
            if(_playerContracts != null) {
                // Rebuilt from scratch each call, so views never accumulate, but new view objects
                // are made every frame.
                contracts.Clear();
                for (int i = 0; i < _playerContracts.activeContracts.count; i++) {
                    Contract c = _playerContracts.activeContracts[i];
                    // Only DeliveryContract entries are kept.
                    if(c is DeliveryContract){
                    contracts.Add(new ContractUIView(c));
                }
            }
            }
        }

        private void OnPlayerAcceptedContract(Contract contract)
        {
            // Appends any contract type; the next rebuild filters the list again.
            contracts.Add(new ContractUIView(contract));
        }

        void OnEnable()
        {
            UpdatePlayerContracts();
        }

        void OnDisable()
        {
            if(_playerContracts != null) {
                _playerContracts.contractAccepted -= OnPlayerAcceptedContract;
            }
        }

        void Update()
        {
            UpdatePlayerContracts();
        }

        IContractsAgent _playerContracts;
    }
}
