/*
 * Copies the money agent settings onto the component. Both flags start as false, and
 * startingBalance starts at 10000000 unless content overrides it.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(MoneyAgent))]
	public class CCCMoneyAgentModel : ContentCreationComponentModel<MoneyAgent>
	{
		public bool infiniteMoney;
		public bool canGoNegative;
		public int startingBalance = 10000000;
		
		
		/* load data */
		protected override void _LoadData(MoneyAgent component) {
			
			component.infiniteMoney = infiniteMoney;
			component.canGoNegative = canGoNegative;
			component.startingBalance = startingBalance;
		}
	}
}
