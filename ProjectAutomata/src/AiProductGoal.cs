/*
 * Abstract goal of delivering a product to a destination building's logistics, with both kept in
 * the savegame. Subclasses decide when it is satisfied and how large its daily need and urgency
 * are. A goal whose canBePutOnHold is false is only put on hold while its product's daily
 * production is zero or below.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public abstract class AiProductGoal
	{
		[SavegameSerialized] protected ProductDefinition _product;
		public ProductDefinition product { get { return _product; } set { _product = value; } }

		[SavegameSerialized] protected BuildingLogistics _destination;
		public BuildingLogistics destination { get { return _destination; } set { _destination = value; } }
		public virtual bool canBePutOnHold { get { return true; } }

		protected AiProductGoal()
		{
		}

		protected AiProductGoal(ProductDefinition product, BuildingLogistics destination)
		{
			_product = product;
			_destination = destination;
		}

		public abstract bool IsSatisfied(AiPlayer player);
		public abstract float GetDailyNeed(AiPlayer player);
		public abstract float GetUrgency(AiPlayer player);
	}
}
