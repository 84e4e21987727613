/*
 * Switches a production panel between its building view and its product view, which sit on the
 * same GameObject. Showing one view clears the other view's selected category. Awake finds both
 * components and starts the product view with all products shown and its first allowed category
 * selected. BuildingsShown and ProductsShown always return true, whatever panelType holds.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class ProductionPanelUI : MonoBehaviour
    {
        public enum PanelType 
        {
            Buildings,
            Products
        }

        [SerializeField] private PanelType panelType = PanelType.Buildings;

        private BuildingInfoUIView buildings;
        private ProductInfoUIView products;

        public bool BuildingsShown => true;
        public bool ProductsShown => true;

        void Awake()
        {
            buildings = GetComponent<BuildingInfoUIView>();
            products = GetComponent<ProductInfoUIView>();

            InitializeSelectedCategory();
        }

        void InitializeSelectedCategory()
        {
            // With no allowed categories, nothing is selected and ShowAllProducts keeps its value.
            if (products.allowedCategories.Length == 0)
                return;

            var selectedCategory = products.allowedCategories[0].dataCategory;
            products.ShowAllProducts = true;
            products.SelectCategory(selectedCategory);
        }

        public void ShowBuildings()
        {
            panelType = PanelType.Buildings;
            products.SelectCategory(null);
        }

        public void ShowProducts()
        {
            panelType = PanelType.Products;
            buildings.SelectCategory(null);
        }
    }
}
