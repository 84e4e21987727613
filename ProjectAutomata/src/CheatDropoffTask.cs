/*
 * At start, pulls up to maxAmount of one product out of the vehicle's storage without putting it
 * anywhere, then ends.
 */
namespace ProjectAutomata
{
	using UnityEngine;

	public class CheatDropoffTask : Task
	{
		protected ProductDefinition product;

		public int maxAmount;

		public CheatDropoffTask(ProductDefinition p, int maxAmount)
		{
			product = p;
			this.maxAmount = maxAmount;
		}

		protected override void StartTask()
		{
			vehicle.GetComponent<IProductStorage>().Pull(product, maxAmount);
		}
	}
}
