/*
 * Holds one static pool per job type. The pool is built with the parameterless constructor and a
 * callback that calls Job.Reset.
 */
namespace ProjectAutomata
{
	public static class JobPool<T> where T : Job, new()
	{
		public static T GetPooled()
		{
			return _pool.Get();
		}

		public static void Return(T job)
		{
			_pool.Return(job);
		}

		private static ObjectPool<T> _pool = new ObjectPool<T>(() => new T(), (T job) => job.Reset());
	}
}
