/*
 * Something that can be demolished: it has a refund amount, a visualization, popup and sound
 * settings, and a highlight renderer, plus OnDemolish, which receives the demolishing actor, and a
 * destroy call.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public interface IDemolishable
	{
		Transform transform { get; }

		double refundAmount { get; }

		GameObject visualization { get; }

		bool requiresPopup { get; }

		string demolishSound { get; }

		IDemolishableRenderer demolishableRenderer { get; }

		void OnDemolish(IActor demolisher);

		void DestroyDemolishable();
	}
}
