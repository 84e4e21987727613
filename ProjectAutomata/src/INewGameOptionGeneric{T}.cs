/*
 * Typed, covariant form that returns the default value as T.
 */
namespace ProjectAutomata
{
	public interface INewGameOptionGeneric<out T> : INewGameOptionGeneric
	{
		T GetDefaultValue();
	}
}
