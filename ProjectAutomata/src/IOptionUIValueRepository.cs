/*
 * Store of named option values with typed get and set and an existence check.
 */
namespace ProjectAutomata
{
	public interface IOptionUIValueRepository
	{
		T GetOptionValue<T>(string name);

		void SetOptionValue<T>(string name, T value);

		bool HasOption(string name);
	}
}
