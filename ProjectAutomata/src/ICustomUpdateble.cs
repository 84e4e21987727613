/*
 * Object ticked by a custom update call, which exposes its GameObject and active state.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public interface ICustomUpdateble
	{
		GameObject gameObject { get; }

		bool isActiveAndEnabled { get; }

		void CustomUpdate();
	}
}
