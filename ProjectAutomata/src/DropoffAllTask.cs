/*
 * At start, puts each product from the vehicle's storage into the target storage, passing the
 * fleet owner. It can pass a pooled product list to the target's StorageOverflow component, and it
 * finishes in that same update.
 */
namespace ProjectAutomata
{
	public class DropoffAllTask : Task
	{
		private IProductStorage productStorage;
		private bool allowOverflow;

		public DropoffAllTask(IProductStorage target, bool allowOverflow = false)
		{
			productStorage = target;
			this.allowOverflow = allowOverflow;
		}

		protected override void StartTask()
		{
			var store = vehicle.GetComponent<IProductStorage>();
			var pl = ProductList.GetPooled();
			foreach (var product in store)
			{
				var rest = productStorage.Put(product.definition, product.amount, vehicle.fleet.owner);
				if (rest < product.amount)
				{
					pl.Add(product.definition, product.amount - rest);
				}
			}

			if (allowOverflow)
			{
				// The cast throws unless the target storage is a MonoBehaviour. A target without
				// StorageOverflow gets nothing here.
				var overflow = ((UnityEngine.MonoBehaviour)productStorage).GetComponent<StorageOverflow>();
				if (overflow != null)
				{
					overflow.Put(pl);
				}
			}

			// The vehicle's cargo is cleared even if the target refused part of it.
			store.Clear();
			ProductList.ReturnPooled(pl);
		}

	}
}
