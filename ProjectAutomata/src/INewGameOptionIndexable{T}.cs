/*
 * Typed, covariant access to the option value at an index.
 */
namespace ProjectAutomata
{
	public interface INewGameOptionIndexable<out T> : INewGameOptionIndexable
	{
		T GetValue(int index);
	}
}
