/*
 * Lets a job subclass return itself to the JobPool of its own type.
 */
namespace ProjectAutomata
{
	public abstract class JobPoolJob<T> : Job where T : JobPoolJob<T>, new()
	{
		public override void ReturnToPool()
		{
			JobPool<T>.Return((T)this);
		}
	}
}
