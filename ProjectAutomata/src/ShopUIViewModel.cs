/*
 * Keeps a sorted list of product view models for the shop's sold products, rebuilt every frame
 * from Update. Products are ordered by their combined market and shop price modifier, and existing
 * view models are reused by position and refilled. Extras are trimmed, and all child data-binding
 * leaves are forced to refresh so the panel shows the new values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UI.DataBindings;

namespace ProjectAutomata
{
	public class ShopUIViewModel : MonoBehaviour
	{
		public Shop shop { get; set; }

		private Comparison<ProductDefinition> _productComparison;

		private void UpdateProducts()
		{
			// With no shop assigned, the existing view models are left as they are.
			if ( !shop )
				return;

			var products = ListPool<ProductDefinition>.Get();
			foreach ( ProductDefinition product in ( shop.sold ) )
			{
				products.Add( product );
			}

			// The comparison delegate is created once and cached, so the per-frame sort does not
			// allocate a new delegate.
			_productComparison = _productComparison ?? new Comparison<ProductDefinition>( ProductComparison );
			products.Sort( _productComparison );

			for ( int i = 0; i < products.Count; i++ )
			{
				var product = products[ i ];
				var pricingInfo = ManagerBehaviour<GlobalMarket>.instance.GetPricingInfo( product );

				ShopProductViewModel productViewModel;
				// View models beyond products.Count are removed after this loop, so a shop that sells
				// fewer products drops the extra entries.
				if ( i < this.products.Count )
				{
					productViewModel = this.products[ i ];
				}
				else
				{
					productViewModel = new ShopProductViewModel { shop = shop };
					this.products.Add( productViewModel );
				}

				productViewModel.shop = shop;
				productViewModel.product = product;
				productViewModel.price = shop.GetPrice( product, Player.activeActor );
				productViewModel.priceModifier = pricingInfo.modifier + shop.GetShopModifier( product, Player.activeActor );
				productViewModel.trend = pricingInfo.trend;
			}

			while ( this.products.Count > products.Count )
			{
				this.products.RemoveAt( this.products.Count - 1 );
			}

			ListPool<ProductDefinition>.Return( products );
			if ( this.products.Count > 0 )
			{
				// Leaves are gathered into a pooled list and refreshed only when at least one
				// product is shown.
				var leaves = ListPool<DataBindingLeaf>.Get();
				GetComponentsInChildren( leaves );
				foreach ( var l in leaves )
				{
					l.ForceUpdate();
				}

				ListPool<DataBindingLeaf>.Return( leaves );
			}
		}

		private int ProductComparison( ProductDefinition product, ProductDefinition otherProduct )
		{
			var productInfo = ManagerBehaviour<GlobalMarket>.instance.GetPricingInfo( product );
			var otherProductInfo = ManagerBehaviour<GlobalMarket>.instance.GetPricingInfo( otherProduct );

			var productModifier = productInfo.modifier + shop.GetShopModifier( product, Player.activeActor );
			var otherProductVariation = otherProductInfo.modifier + shop.GetShopModifier( otherProduct, Player.activeActor );
			// The other product is compared first, giving descending order: modifiers 0.3 and 0.1
			// put the 0.3 product ahead.
			return otherProductVariation.CompareTo( productModifier );
		}

		/// <summary>
		/// The same list instance lasts for the component's life, so bindings can keep a reference
		/// to it.
		/// </summary>
		public IList<ShopProductViewModel> products { get; } = new List<ShopProductViewModel>();

		public void OpenRecipeBook( ProductDefinition product )
		{
			RecipeBookUI.instance.SelectProduct( product );
		}

		private void Update()
		{
			UpdateProducts();
		}
	}
}
