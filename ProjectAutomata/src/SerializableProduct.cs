/*
 * The savegame form of a Product: it stores the definition as a prefab identifier alongside the
 * amount. ToProduct builds a new Product rather than a pooled one.
 */
using System;

namespace ProjectAutomata
{
	[Serializable]
	public class SerializableProduct
	{
		public SavegamePrefabIdentifier definitionIdentifier;
		public int amount;

		public static SerializableProduct FromProduct(Product p)
		{
			return new SerializableProduct
			{
				amount = p.amount,
				definitionIdentifier = SavegamePrefabIdentifier.Create(p.definition)
			};
		}

		public Product ToProduct()
		{
			// Goes through Product.Create, so an identifier that resolves to null throws
			// NullReferenceException there.
			return Product.Create((ProductDefinition)definitionIdentifier.GetPrefab(), amount);
		}
	}
}
