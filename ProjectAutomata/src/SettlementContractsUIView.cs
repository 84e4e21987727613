/*
 * Shows, accepts and rejects the contract a settlement currently offers. currentContractView
 * reuses one ContractUIView, and rewardUIView and penaltyUIView read from that same view.
 * Accepting goes through the active player's contracts agent.
 */
namespace ProjectAutomata;

public class SettlementContractsUIView : BuildingPanelModuleViewModel
{
	private ContractUIView _currentContractView;

	public SettlementBase settlement => building?.settlement;

	public bool hasContract => contracts?.currentContract?.active ?? false;

	public ContractResultUIView rewardUIView => currentContractView?.reward;

	public ContractResultUIView penaltyUIView => currentContractView?.penalty;

	public bool canAcceptContract => Player.activeActor.Get<IContractsAgent>().canAcceptContracts;

	/// <summary>
	/// One view object is reused; the settlement's current contract is bound whenever it differs
	/// from the one the view shows.
	/// </summary>
	public ContractUIView currentContractView
	{
		get
		{
			if (contracts == null)
			{
				return null;
			}
			if (_currentContractView == null)
			{
				_currentContractView = new ContractUIView(null);
			}
			// With no active contract, the view is returned still bound to whichever contract it
			// held last.
			if (hasContract && _currentContractView.contract != contracts.currentContract)
			{
				_currentContractView.SetContract(contracts.currentContract);
			}
			return _currentContractView;
		}
	}

	private ISettlementContractsManager contracts => settlement?.contracts;

	public void AcceptContract()
	{
		IContractsAgent iContractsAgent = Player.activeActor.Get<IContractsAgent>();
		if (iContractsAgent.canAcceptContracts)
		{
			// The settlement's AcceptContract runs only when the agent allows it, and its result
			// is handed to the agent.
			iContractsAgent.AcceptContract(settlement.contracts.AcceptContract());
		}
	}

	public void RejectContract()
	{
		settlement.contracts.RejectContract();
	}
}
