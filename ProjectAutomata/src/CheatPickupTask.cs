/*
 * On its single update, puts maxAmount of one product into the vehicle's storage from no source,
 * then reports that it is done.
 */
namespace ProjectAutomata
{
	using UnityEngine;

	public class CheatPickupTask : Task
	{
		protected ProductDefinition definition;
		protected int maxAmount;

		public CheatPickupTask(ProductDefinition definition, int maxAmount)
		{
			this.definition = definition;
			this.maxAmount = maxAmount;
		}

		protected override bool UpdateTask()
		{
			vehicle.productStorage.Put(definition, maxAmount);
			return false;
		}
	}
}
