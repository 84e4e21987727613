/*
 * Holds a list of settlement names and hands them out in order, wrapping around at the end;
 * Shuffle reorders the list and restarts at the first name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata;

[CreateAssetMenu(menuName = "Rise of Industry/Settlements/Settlement Name List")]
public class SettlementNameList : ScriptableObject
{
	public string displayName;

	public int uiOrder;

	[NonLocalizedField]
	public List<string> names;

	private int _nextNameIndex;

	public void Shuffle()
	{
		Utils.Shuffle(names, true);
		_nextNameIndex = 0;
	}

	public string Next()
	{
		if (names.Count == 0)
		{
			return string.Empty;
		}
		// The index keeps growing and wraps through modulo: with 3 names, the fourth call returns
		// names[0].
		return names[_nextNameIndex++ % names.Count];
	}
}
