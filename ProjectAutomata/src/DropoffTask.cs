/*
 * In its single update, pulls up to the given amount of one product out of the vehicle, then calls
 * Put on the target storage with the reservation handle. The handle, not the pulled amount, is
 * what the storage receives.
 */
namespace ProjectAutomata
{
	public class DropoffTask : Task
	{
		private IProductStorage _storage;
		private ProductDefinition _product;
		private int _maxProductAmount;
		private StorageReservationHandle _reservation;

		/// <summary>
		/// This empty constructor lets a job keep one instance and fill it later through Setup, as
		/// HarvesterJob does with its field.
		/// </summary>
		public DropoffTask()
		{}

		public DropoffTask(IProductStorage storage, ProductDefinition product, int maxProductAmount, StorageReservationHandle reservation)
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
			// Pull product from vehicle into the target storage
			vehicle.productStorage.Pull(_product, _maxProductAmount);
			_storage.Put(_reservation);
			return false;
		}
	}
}
