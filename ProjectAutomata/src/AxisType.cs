/*
 * Names the input axis a binding reads: none, mouse X, mouse Y or scroll wheel.
 */
using System;

namespace ProjectAutomata
{
	[Serializable]
	public enum AxisType
	{
		None,
		MouseX,
		MouseY,
		ScrollWheel
	}
}
