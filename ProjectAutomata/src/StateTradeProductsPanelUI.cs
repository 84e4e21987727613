/*
 * Shows global-market products grouped by product category. Awake loads the categories, orders
 * them by uiOrder, selects the first and subscribes to market price updates. Selecting a category
 * rebuilds the product view models, resets the bound list and replays the content animation. Price
 * updates and re-enabling only refresh prices on the existing view models.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class StateTradeProductsPanelUI : MonoBehaviour
	{
		public class CategoryViewModel
		{
			public DataCategory category;
			public bool isSelected;
			public string categoryName => category.categoryName;
			public SVGImporter.SVGAsset icon => ( SVGImporter.SVGAsset ) category.svgIcon;
		}

		public List< DataCategory > productCategories { get; } = new List< DataCategory >();
		public List<CategoryViewModel> categoryViewModels { get; } = new List< CategoryViewModel >();
		
		public List< GlobalMarketProductViewModel > productViewModels { get; } = new List< GlobalMarketProductViewModel >();

		public AnimationSet contentAnimationSet;
		public UI.DataBindings.DataBindingListLeaf listBinding;
		
		public void SelectCategory( CategoryViewModel categoryViewModel )
		{
			SelectCategoryInternal( categoryViewModel );
			// The public path also dispatches StateCategorySelectEvent; Awake calls the internal
			// one, so the initial selection sends no event.
			ManagerBehaviour<EventDispatcher>.instance.DispatchEvent( new StateCategorySelectEvent( categoryViewModel.category ) );
		}
		
		private void SelectCategoryInternal( CategoryViewModel categoryViewModel )
		{
			foreach ( var cat in categoryViewModels )
			{
				// Reference equality marks only the chosen view model as selected.
				cat.isSelected = cat == categoryViewModel;
			}

			var products = GameData.instance.GetAssets<ProductDefinition>( categoryViewModel.category );

			productViewModels.Clear();
			foreach ( var product in products )
			{
				var pricingInfo = ManagerBehaviour< GlobalMarket >.instance.GetPricingInfo( product );
				// Modifier and trend are fixed at zero and STABLE, here and in UpdateProducts;
				// only the price follows the market.
				productViewModels.Add( new GlobalMarketProductViewModel
				{
					product = product,
					price = pricingInfo.price,
					priceModifier = 0.0f,
					trend = PriceTrend.STABLE
				} );
			}

			ListPool<ProductDefinition>.Return( products );

			// The bound list is cleared and forced to update so it reflects the replaced view
			// models.
			listBinding.Clear();
			listBinding.ForceUpdate();
			
			contentAnimationSet.Restart();
		}

		private void OnGlobalMarketPricesUpdated()
		{
			// Price updates are skipped while the component is disabled; OnEnable refreshes the
			// prices instead.
			if ( !enabled )
				return;

			UpdateProducts();
		}

		private void UpdateProducts()
		{
			foreach ( GlobalMarketProductViewModel productViewModel in productViewModels )
			{
				var product = productViewModel.product;
				var pricingInfo = ManagerBehaviour< GlobalMarket >.instance.GetPricingInfo( product );
				productViewModel.price = pricingInfo.price;
				productViewModel.priceModifier = 0.0f;
				productViewModel.trend = PriceTrend.STABLE;
			}
		}

		public void Awake()
		{
			foreach ( var productCategory in GameData.instance.GetAssetsRO( typeof( DataCategory ), "productCategories" ) )
			{
				productCategories.Add( ( DataCategory ) productCategory );
			}

			foreach ( var category in productCategories )
			{
				categoryViewModels.Add( new CategoryViewModel { category = category } );
			}

			categoryViewModels.Sort( ( x, y ) => x.category.uiOrder.CompareTo( y.category.uiOrder ) );
			// Needs at least one product category, since index 0 is read without a check.
			SelectCategoryInternal( categoryViewModels[ 0 ] );

			ManagerBehaviour<GlobalMarket>.instance.pricesUpdated += OnGlobalMarketPricesUpdated;
		}

		private void OnEnable()
		{
			UpdateProducts();
		}
	}
}
