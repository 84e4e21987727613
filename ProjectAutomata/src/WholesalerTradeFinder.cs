/*
 * A coroutine runs every one to two real seconds and queues delivery requests from this building's
 * storage to settlement shops and recipe users that lack products it holds. Callers take the
 * requests one at a time through GetRequest. New requests are generated only once the queue has
 * drained, and RemoveFromPendingDispatch drops those for a given destination. A recipe user short
 * on an ingredient this building has none of may trigger a single free unit into storage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata;

public class WholesalerTradeFinder : BuildingBehaviour
{
	public struct DispatchRequest
	{
		public ProductDefinition product;

		public ILogisticsUser destination;

		public DispatchRequest(ProductDefinition product, ILogisticsUser destination)
		{
			this.product = product;
			this.destination = destination;
		}
	}

	private IProductStorage _storage;

	/// <summary>
	/// FIFO shared by the coroutine, which fills it, and GetRequest and RemoveFromPendingDispatch,
	/// which drain it.
	/// </summary>
	private Queue<DispatchRequest> _dispatchQueue = new Queue<DispatchRequest>();

	private List<ProductDefinition> _availableProducts = new List<ProductDefinition>();

	[FormerlySerializedAs("_magicIngredientChance")]
	[Range(0f, 1f)]
	public float magicIngredientChance = 0.05f;

	private IProductStorage storage
	{
		get
		{
			if (_storage == null)
			{
				_storage = GetComponent<IProductStorage>();
			}
			return _storage;
		}
	}

	private void Start()
	{
		StartCoroutine(CreateRequestsAsync());
	}

	private IEnumerator CreateRequestsAsync()
	{
		while (true)
		{
			// Real-time wait, so the game's time scale does not affect it; the random extra second
			// spreads the scan timing.
			yield return new WaitForSecondsRealtime(1f + UnityEngine.Random.value);
			// Nothing is regenerated while undelivered requests remain.
			if (_dispatchQueue.Count > 0)
			{
				continue;
			}
			_availableProducts.Clear();
			storage.WriteAvailableProducts(_availableProducts);
			foreach (Shop shop in settlement.buildings.shops)
			{
				foreach (ProductDefinition availableProduct in _availableProducts)
				{
					// Queues a request only when the shop sells the product, its stock is zero,
					// and this building has some.
					if (shop.sold.Contains(availableProduct) && shop.storage.Count(availableProduct) == 0 && storage.Count(availableProduct) > 0)
					{
						_dispatchQueue.Enqueue(new DispatchRequest(availableProduct, shop.logistics));
						if (_dispatchQueue.Count > 0)
						{
							// Yields a frame after each queued request, spreading the scan over
							// several frames.
							yield return null;
						}
					}
				}
			}
			foreach (RecipeUser recipeUser in settlement.buildings.recipeUsers)
			{
				if (recipeUser.currentRecipe)
				{
					foreach (Product entry in recipeUser.currentRecipe.ingredients)
					{
						// An ingredient counts as short when the recipe user's storage holds less
						// than the recipe amount.
						if (recipeUser.productStorage.Count(entry.definition) < entry.amount)
						{
							// With the default chance of 0.05, about one in twenty short
							// ingredients that this building lacks adds a free unit here.
							if (storage.Count(entry.definition) == 0 && UnityEngine.Random.value < magicIngredientChance)
							{
								storage.Put(entry.definition, 1, null);
							}
							if (storage.Count(entry.definition) > 0)
							{
								_dispatchQueue.Enqueue(new DispatchRequest(entry.definition, recipeUser.logistics));
								if (_dispatchQueue.Count > 0)
								{
									yield return null;
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Rotates the queue exactly once: every request is dequeued and re-enqueued unless it targets
	/// the destination, so the remaining order is kept.
	/// </summary>
	public void RemoveFromPendingDispatch(ILogisticsUser destination)
	{
		int count = _dispatchQueue.Count;
		for (int i = 0; i < count; i++)
		{
			DispatchRequest request = _dispatchQueue.Dequeue();
			if (request.destination != destination)
			{
				_dispatchQueue.Enqueue(request);
			}
		}
	}

	/// <summary>
	/// Returns false with a default request when the queue is empty.
	/// </summary>
	public bool GetRequest(out DispatchRequest dispatchRequest)
	{
		dispatchRequest = default(DispatchRequest);
		if (_dispatchQueue.Count == 0)
		{
			return false;
		}
		dispatchRequest = _dispatchQueue.Dequeue();
		return true;
	}
}
