/*
 * Writes this object's settings onto another object, which is passed untyped.
 */
namespace ProjectAutomata
{
	public interface ICopyableSettings
	{
		void WriteMySettingsTo(object other);
	}
}
