/*
 * Holds a bidder and an amount, both exposed read-only. The parameterless constructor serves
 * savegame loading.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public class Bid
	{
		[SavegameSerialized]
		protected IActor _bidder;

		public IActor bidder => _bidder;

		[SavegameSerialized]
		protected float _amount;

		public float amount => _amount;

		public Bid()
		{
		}

		public Bid(IActor bidder, float amount)
		{
			_amount = amount;
			_bidder = bidder;
		}
	}
}
