/*
 * Serializable choice of which objects show a button: none, initialized objects or uninitialized
 * objects.
 */
using System;

namespace RuntimeInspectorNamespace
{
	[Serializable]
	public enum ButtonVisibility
	{
		None, InitializedObjects, UninitializedObjects
	}
}
