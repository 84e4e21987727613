/*
 * Content model built from JSON: validate it, construct it in a context, load data and load a
 * component array.
 */
using Newtonsoft.Json.Linq;

namespace ProjectAutomata
{
	public interface IContentCreationModel
	{
		void Validate();

		void Construct(ContentCreationContext context);

		void LoadData();

		void LoadComponents(JArray components);
	}
}
