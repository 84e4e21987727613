/*
 * Wraps one BuyRequest together with the Wholesaler that owns it, so that a UI row can read price,
 * stock and amounts and can edit the request. A null request marks an empty row: the guarded
 * getters then return 0, false or null. SetProduct creates a request through the wholesaler, and
 * Clear cancels it there. The increment and decrement methods move the requested amount within 0
 * to storage capacity, and use int.MaxValue as the step past either end.
 */
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;
namespace ProjectAutomata
{
	public class BuyRequestViewModel
	{
		public BuyRequest request;
		public Wholesaler wholesaler;
		public ProductDefinition product => request?.product;
		public SVGAsset productIcon => product?.svgIcon;
		public bool hasRequest => request != null;
		/// <summary>
		/// Uses the implicit bool conversion of product, so this is false both with no request and
		/// with a missing product.
		/// </summary>
		public bool hasProduct => product;
		public float price
		{
			get
			{
				if (request == null)
				{
					return 0f;
				}
				return wholesaler.GetProductPrice(request.product);
			}
		}
		public string priceString => Currency.ToString(price);
		public float markup => wholesaler.GetMarkup();
		public string markupString => markup.ToString("P2");
		public string requestName => request?.product.productName;
		public int storedAmount
		{
			get
			{
				if (request == null)
				{
					return 0;
				}
				return wholesaler.GetStoredAmount(request.product);
			}
		}
		public int amountBeingMoved
		{
			get
			{
				if (request == null)
				{
					return 0;
				}
				return wholesaler.GetReservedInStorage(request.product);
			}
		}
		public int requestedAmount
		{
			get
			{
				return request?.amount ?? 0;
			}
			set
			{
				if (request != null)
				{
					request.amount = value;
				}
			}
		}
		public bool infiniteAmount => request?.infinite ?? false;
		public int storageCapacity => wholesaler.storage.GetSlots(request.product);
		public bool isRequestActive => request?.active ?? false;
		public void ToggleActive()
		{
			if (request != null)
			{
				request.active = !request.active;
			}
		}
		public List<ProductDefinition> selectableProducts => wholesaler?.logistics.acceptedProducts;
		public void SetProduct(ProductDefinition product)
		{
			// A null or destroyed product empties the row, using the same bool conversion.
			if (!product)
			{
				Clear();
			}
			else if (request == null)
			{
				// An empty row gets a new request from the wholesaler, starting at amount 0.
				request = wholesaler.MakeRequest(product, 0);
			}
			else
			{
				request.product = product;
			}
		}
		public void Clear()
		{
			if (request != null)
			{
				wholesaler.CancelRequest(request);
				// Dropping the reference turns this row back into an empty one.
				request = null;
			}
		}
		/// <summary>
		/// With capacity 100 and a step of 5, repeated calls go 0 → int.MaxValue → 100 → 95.
		/// int.MaxValue minus 5 is never below 0, so the second branch catches it.
		/// </summary>
		public void DecrementRequestAmount(int amount)
		{
			if (requestedAmount - amount < 0)
			{
				requestedAmount = int.MaxValue;
			}
			else if (requestedAmount == int.MaxValue)
			{
				requestedAmount = storageCapacity;
			}
			else
			{
				requestedAmount -= amount;
			}
		}
		public void SetRequestedAmountFromInputString(string inputString)
		{
			if (int.TryParse(inputString, out var result))
			{
				// Unparseable input is ignored. With no request, the setter drops the value.
				requestedAmount = Mathf.Clamp(result, 0, storageCapacity);
			}
		}
		/// <summary>
		/// With capacity 100 and a step of 5, a value of 98 jumps to int.MaxValue instead of 100.
		/// At int.MaxValue the sum wraps negative in unchecked arithmetic, the first test fails,
		/// and the second branch resets the value to 0.
		/// </summary>
		public void IncrementRequestAmount(int amount)
		{
			if (requestedAmount + amount > storageCapacity)
			{
				requestedAmount = int.MaxValue;
			}
			else if (requestedAmount == int.MaxValue)
			{
				requestedAmount = 0;
			}
			else
			{
				requestedAmount += amount;
			}
		}
	}
}
