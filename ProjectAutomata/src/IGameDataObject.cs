/*
 * Game data object with a group name and a data category.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public interface IGameDataObject
	{
		string groupName { get; }

		DataCategory category { get; }
	}
}
