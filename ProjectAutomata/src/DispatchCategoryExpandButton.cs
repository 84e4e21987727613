/*
 * Sets up one category expand button in Awake. It picks an icon from the building category asset
 * that matches its category type, then finds the container on its direct parent, registers with it
 * and routes its own clicks there. If the parent has no container, the button is never registered
 * and clicks go nowhere.
 */
using UnityEngine;
using UnityEngine.UI;
using SVGImporter;

namespace ProjectAutomata
{
    [RequireComponent(typeof(Button))]
    public class DispatchCategoryExpandButton : MonoBehaviour
    {
        public DispatchCategoryType categoryType;

        /// <summary>
        /// Filled in Awake from the required Button; the container reads it when recoloring this
        /// button.
        /// </summary>
        [HideInInspector] public Button buttonComponent;

        /// <summary>
        /// Stays null when the parent lacks the container, and then no click listener is added.
        /// </summary>
        private DispatchCategoriesExpandButtonsContainer _container;

        public SVGImage iconImage;

        [HideInInspector] public SVGAsset icon;

        private void Awake()
        {
            // Types with no case here, such as the issues category, log an error and leave icon as
            // it was.
            switch (categoryType)
            {
                case DispatchCategoryType.Factories:
                    icon = GameData.instance.GetAsset<BuildingCategory>("Factories").svgIcon.value;
                    break;
                case DispatchCategoryType.Farms:
                    icon = GameData.instance.GetAsset<BuildingCategory>("Farms").svgIcon.value;
                    break;
                case DispatchCategoryType.Shops:
                    icon = GameData.instance.GetAsset<BuildingCategory>("Commercial").svgIcon.value;
                    break;
                case DispatchCategoryType.Pollution:
                    icon = GameData.instance.GetAsset<BuildingCategory>("PollutionManagement").svgIcon.value;
                    break;
                case DispatchCategoryType.Gatherers:
                    icon = GameData.instance.GetAsset<BuildingCategory>("GathererBuildings").svgIcon.value;
                    break;
                default:
                    Debug.LogError($"No icon logic for category: {categoryType}");
                    break;
            }

            // When no icon was found, iconImage keeps whatever graphic it already had.
            if (icon != null)
            {
                iconImage.vectorGraphics = icon;
            }

            buttonComponent = GetComponent<Button>();
            // Only the immediate parent is searched, so the button must be a direct child of the
            // container.
            _container = transform.parent.GetComponent<DispatchCategoriesExpandButtonsContainer>();
            if (_container != null)
            {
                _container.RegisterButton(this);
                buttonComponent.onClick.AddListener(OnClick);
            }
            else
            {
                Debug.LogError("Parent must have DispatchCategoriesExpandButtonsContainer component!");
            }
        }
        
        private void OnClick()
        {
            // Unity's object truth test also treats a destroyed container as missing.
            if (!_container)
            {
                return;
            }

            _container.OnButtonClick(this);
        }
    }
}
