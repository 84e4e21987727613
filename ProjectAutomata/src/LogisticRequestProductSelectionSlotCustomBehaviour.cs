/*
 * Supplies a product selection slot's tooltip, enabled state and stored amount from one logistic
 * network endpoint. Products the endpoint already requests are disabled and show
 * disabledProductTooltip; others show their name. With no endpoint, the tooltip is empty and the
 * stored amount is zero.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
	[LocalizedType]
	public class LogisticRequestProductSelectionSlotCustomBehaviour : MonoBehaviour, IProductSelectionSlotCustomBehaviour
	{
		[TextArea]
		public string disabledProductTooltip;
		
		[Header("DEBUG")]
		public LogisticNetworkEndpoint endpoint;
		
		public string GetTooltip(ProductDefinition product)
		{
			if (!endpoint) return String.Empty;
			if (endpoint.HasRequestForProduct(product)) return disabledProductTooltip;
			return product.productName;
		}

		public bool IsEnabled(ProductDefinition product)
		{
			return endpoint?.HasRequestForProduct(product) != true;
		}

		public int GetStoredAmount(ProductDefinition product)
		{
			if (!endpoint) return 0;
			return endpoint.storage.Count(product);
		}
	}
}
