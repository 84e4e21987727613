/*
 * Object ticked by a custom late-update call, which exposes its GameObject and active state.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public interface ICustomLateUpdatable
	{
		GameObject gameObject { get; }

		bool isActiveAndEnabled { get; }

		void CustomLateUpdate();
	}
}
