/*
 * Handles a settlement's delivery contract: offering, accepting, rejecting and completing it.
 * OfferNewContract reports success as a bool and has a product-specific overload, and Initialize
 * is told whether state comes from a savegame.
 */
using System;

namespace ProjectAutomata
{
    public interface ISettlementContractsManager
    {
        DeliveryContract currentContract { get; }
        bool hasContract { get; }

        event Action<Contract> OnContractOffered;

        void Initialize(bool loadFromSavegame);
        DeliveryContract AcceptContract();
        void CompleteContract();
        void RejectContract();
        bool OfferNewContract(OfferContractOptions options = OfferContractOptions.Default);
        bool OfferNewContract(ProductDefinition product);
    }
}
