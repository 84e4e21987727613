/*
 * A construction bar menu entry: normal and locked images, name, description and cost text, active
 * and locked flags, and an Invoke action.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public interface IConstructionBarMenuEntry
	{
		Sprite image { get; }

		Sprite lockedImage { get; }

		bool desaturateLockedImage { get; }

		string name { get; }

		string description { get; }

		string cost { get; }

		bool isActive { get; }

		bool isLocked { get; }

		void Invoke();
	}
}
