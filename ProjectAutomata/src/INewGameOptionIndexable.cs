/*
 * Option with indexed values: an id, the initial index, the value names and the untyped value at
 * each index.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface INewGameOptionIndexable
	{
		int initialValueIndex { get; }

		IEnumerable<string> GetValueNames();

		string id { get; }

		object GetObjectValue(int index);
	}
}
