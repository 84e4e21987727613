/*
 * Declares an empty attribute that can be placed only on fields.
 */
using System;

namespace ProjectAutomata
{
	[AttributeUsage(AttributeTargets.Field)]
	[Serializable]
	public class SavegameAllowNullAttribute : Attribute
	{
	}
}
