/*
 * Exposes one shop product's demand, its stock split between the active player and everyone else,
 * and its capacity as values for panel bindings, all read live from the shop on each access.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

namespace ProjectAutomata
{
	public class ShopProductViewModel : ProductPriceViewModel
	{

		public Shop shop { get; set; }

		public int demand
		{
			get { return shop.GetDemand( product, Player.activeActor ); }
		}

		public int consumeInterval => shop.settlement.config.growth.consumeProductsInterval;
		
		public int storedCount
		{
			get { return shop.storage.Count( product ); }
		}

		public int storedByPlayer
		{
			get { return shop.GetDeliveredByActorCount( product, Player.activeActor ); }
		}

		public int storedByAi
		{
			// Everything stored that the active player did not deliver counts as AI stock.
			get { return storedCount - storedByPlayer; }
		}

		/// <summary>
		/// Assumes the shop uses ProductSpecificProductStorage, as the cast throws otherwise.
		/// Capacity 20 with 15 stored leaves spaceLeft 5.
		/// </summary>
		public int storageCapacity => ( ( ProductSpecificProductStorage ) shop.storage ).slots;

		public int spaceLeft => storageCapacity - storedCount;
		
		public float storedByPlayerSliderValue => Mathf.Clamp01( storedByPlayer / ( float ) storageCapacity );
		/// <summary>
		/// Fills to the total stored fraction, player and AI together, clamped to 0..1; 15 of 20
		/// gives 0.75.
		/// </summary>
		public float storedByAiSliderValue => Mathf.Clamp01( storedCount / ( float ) storageCapacity );

		public string storageTooltip {
			get
			{
				var sb = new StringBuilder();
				sb.AppendFormat( "<color=#C87C0D>{0} UNITS</color> DEMANDED", demand ).AppendLine();
				sb.AppendFormat( "<color=#C87C0D>{0} UNITS</color> STORED BY THE PLAYER", storedByPlayer ).AppendLine();
				sb.AppendFormat( "<color=#C87C0D>{0} UNITS</color> STORED BY THE AI", storedByAi ).AppendLine();
				sb.AppendFormat( "<color=#C87C0D>{0} UNITS</color> AVAILABLE CAPACITY", spaceLeft );
				return sb.ToString();
			}
		}

		private Recipe GetProductRecipe( ProductDefinition product )
		{
			return RecipeDatabase.instance.GetRecipes( product ).FirstOrDefault();
		}
	}
}
