/*
 * Marker attribute with no members; LazyComponentRef is tagged with it.
 */
using System;

namespace ProjectAutomata
{
	public class IgnoreCopyAttribute : Attribute
	{
	}
}
