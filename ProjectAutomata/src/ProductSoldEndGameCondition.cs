/*
 * End condition that is met once the active player's sales of one product reach amount. Sales are
 * summed for checkPeriod over every shop in every settlement.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "New Product Sold Condition", menuName = "Rise of Industry/End Game/Product Realized Condition")]
	public class ProductSoldEndGameCondition: EndGameCondition
	{
		private const string PRODUCT_FORMAT_PARAM = "%p";
		private const string AMOUNT_FORMAT_PARAM = "%a";

		[GameDataObjectProperty(typeof(ProductDefinition))]
		public ProductDefinition product;

		public GamePeriod checkPeriod;
		
		public int amount = 1;
		
		[TextArea] public string title;
		[Tooltip("Description- %p: Product Name- %a: Product Amount")]
		[TextArea(3, 10)] public string description;

		private string _description;

		public override bool Check()
		{
			var sold = 0;
			foreach (var settlement in ManagerBehaviour<SettlementManager>.instance.settlements)
			{
				foreach (var shop in settlement.buildings.shops)
				{
					// Shops that do not list the product are skipped.
					if (shop.sold.Contains(product))
					{
						sold += shop.GetSoldCount(Player.activeActor, product, checkPeriod);
					}
				}
			}

			return sold >= amount;
		}

		public override string GetTitle()
		{
			return title;
		}

		public override string GetDescription()
		{
			// The description is built once and cached. With amount 500 and product name "Steel",
			// "Sell %a %p" becomes "Sell 500 Steel". An empty result is rebuilt on every call.
			if (string.IsNullOrEmpty(_description))
			{
				_description = description.Replace(PRODUCT_FORMAT_PARAM, product.productName)
					.Replace(AMOUNT_FORMAT_PARAM, amount.ToString());
			}

			return _description;
		}
	}
}
