/*
 * Expandable view for a new game option, initialized with the option id and a value repository.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public interface INewGameOptionExpandableViewModel
	{
		GameObject gameObject { get; }

		void Initialize(string optionId, IOptionUIValueRepository valueRepository);
	}
}
