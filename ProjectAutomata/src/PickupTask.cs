/*
 * In its single update, pulls from the source storage using the reservation handle and puts the
 * amount Pull returns into the vehicle's storage. The task then ends.
 */
namespace ProjectAutomata
{
	public class PickupTask : Task
	{
		private IProductStorage _storage;
		private ProductDefinition _product;
		private int _maxProductAmount;
		private StorageReservationHandle _reservation;

		/// <summary>
		/// Empty constructor for instances reused through Setup. HarvesterJob uses it and passes an
		/// empty reservation handle.
		/// </summary>
		public PickupTask()
		{}

		public PickupTask(IProductStorage storage, ProductDefinition product, int maxProductAmount, StorageReservationHandle reservation)
		{
			Setup(storage, product, maxProductAmount, reservation);
		}

		public void Setup(IProductStorage storage, ProductDefinition product, int maxProductAmount, StorageReservationHandle reservation)
		{
            _storage = storage;
            _product = product;
			_maxProductAmount = maxProductAmount;
			_reservation = reservation;
		}

		protected override bool UpdateTask()
		{
			// Pull product into the vehicles cargo from the target source
			int amount = _storage.Pull(_reservation);
			// The amount comes from Pull's return value.
			vehicle.productStorage.Put(_product, amount);
			return false;
		}
	}
}
