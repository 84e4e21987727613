/*
 * A reward that hands a contract to the auction winner and tells the issuing settlement it was
 * accepted, or rejected if the auction is reset. Only the issuer is saved. On load, the contract
 * is looked up again as that settlement's current contract.
 */
namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class ContractAuctionReward : IAuctionReward
    {
        private Contract _contract;

        public Contract contract => _contract;

        public ContractAuctionReward()
        {
        }

        public ContractAuctionReward(Contract contract)
        {
            _contract = contract;
        }

        public void ClaimReward(IActor actor)
        {
            actor.contracts.AcceptContract(_contract);
            // When the issuer is not a Settlement, only the winner's side records the acceptance.
            Settlement s = _contract.issuer as Settlement;
            if (s)
            {
                s.contracts.AcceptContract();
            }
        }

        public void ResetReward()
        {
            (_contract.issuer as SettlementBase)?.contracts.RejectContract();
        }

        public Building GetContext()
        {
            return contract.target?.building;
        }

        [SavegameSerialized]
        private IActor _savegameIssuer;

        /// <summary>
        /// Relies on the issuer still holding this contract as its current one at load time.
        /// </summary>
        public void Deserialize()
        {
            ISettlementContractsManager issuerContractsManager = (_savegameIssuer as SettlementBase)?.contracts;
            _contract = issuerContractsManager.currentContract;
        }

        public void Serialize()
        {
            _savegameIssuer = _contract.issuer;
        }
    }
}
