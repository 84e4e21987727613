/*
 * Single hook that tells an object to cache its dependencies.
 */
namespace ProjectAutomata
{
	public interface ICacheDependencyObject
	{
		void CacheDependencies();
	}
}
