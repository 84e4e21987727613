/*
 * Exposes an option's default value as an untyped object.
 */
namespace ProjectAutomata
{
	public interface INewGameOptionGeneric
	{
		object GetDefaultValueObject();
	}
}
