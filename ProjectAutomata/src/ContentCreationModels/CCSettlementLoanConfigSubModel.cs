/*
 * Resolves three formula names into the Formula assets of a SettlementLoanConfig.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	public class CCSettlementLoanConfigSubModel
	{
		/// <summary>
		/// Each alias names the config field this string fills (amount, duration or apr), so
		/// validation can match the model field to that config field.
		/// </summary>
		[CCMValidationFieldAlias("amount")]
	    public string loanAmountFormula;
		[CCMValidationFieldAlias("duration")]
		public string loanDurationFormula;
		[CCMValidationFieldAlias("apr")]
		public string loanAprFormula;

	    public SettlementLoanConfig Get()
		{
			return new SettlementLoanConfig
			{
				amount = ContentCreationUtil.ResolveGameDataAsset<Formula>(loanAmountFormula),
				duration = ContentCreationUtil.ResolveGameDataAsset<Formula>(loanDurationFormula),
				apr = ContentCreationUtil.ResolveGameDataAsset<Formula>(loanAprFormula),
			};
		}
	}
}
