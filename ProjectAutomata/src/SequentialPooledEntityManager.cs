
/*
 * Issues entity ids from a saved counter that rises by one per entity, so numbering continues
 * across save and load.
 */
namespace ProjectAutomata {
	public abstract class SequentialPooledEntityManager<THandle, TEntity> : AdvancedPooledEntityManager<THandle, TEntity>, IWorldReadyListener {
		public static ulong INVALID_ID = ulong.MaxValue;

		[SavegameSerialized]
		protected ulong _idCounter;

		protected override ulong CreateId(TEntity entity) {
			// The modulo maps a counter value of ulong.MaxValue to 0, so INVALID_ID is never
			// returned.
			return _idCounter++ % ulong.MaxValue;
		}
	}
}
