/*
 * Maps product and building tags to display names set up in serialized arrays. The lookup is built
 * lazily on first use, and an unmapped tag falls back to its own name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[Serializable]
	public class TagNamesMap
	{
		private readonly IDictionary<object, string> _mappings = new Dictionary<object, string>();

		public ProductTagNameMapping[] products;
		public BuildingTagNameMapping[] buildings;

		public void Initialize()
		{
			foreach (var productPair in products)
			{
				// Building entries are added after product entries, so a tag that is listed twice
				// keeps the last name assigned.
				_mappings[productPair.tag] = productPair.name;
			}
			foreach (var productPair in buildings)
			{
				_mappings[productPair.tag] = productPair.name;
			}
		}

		public string GetTagName<T>(Tag<T> tag) where T : Tag<T>
		{
			// Initialization runs on the first lookup. If both arrays are empty, it runs again on
			// every call.
			if (_mappings.Count == 0)
			{
				Initialize();
			}
			
			if (!_mappings.TryGetValue(tag, out var name))
			{
				return tag.name;
			}

			return name;
		}

		[Serializable]
		public class ProductTagNameMapping
		{
			[GameDataObjectProperty(typeof(ProductTag))]
			public ProductTag tag;
			public string name;
		}
		[Serializable]
		public class BuildingTagNameMapping
		{
			[GameDataObjectProperty(typeof(BuildingTag))]
			public BuildingTag tag;
			public string name;
		}
	}
}
