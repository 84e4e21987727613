/*
 * Describes one product as a game data asset: its name, icons, tags, category and price formula.
 * After game data loads, OnGameDataLoaded records the instance ID as AssetId, asks the optional
 * categoryProvider for an override category and reports the result to GameData. From then on the
 * category property returns that override whenever one was produced. Tag queries go through a
 * Tagsonomy built lazily from the tags array.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Product/Definition")]
    [SavegameGameDataObject(gameDataType = "products")]
    [GameDataLoadedListener(2)]
    public class ProductDefinition : ScriptableObject, IGameDataObject, IGameDataAssetWithId, IGameDataLoadedListener
    {
        private Tagsonomy<ProductTag> _tagsonomy;
        private DataCategory _categoryOverride;

        /// <summary>
        /// Cannot be sold. Global market will ignore it.
        /// </summary>
        [Tooltip("Cannot be sold. Global market will ignore it.")] public bool endGameProduct;

        public bool disableContracts;

        [SerializeField, FormerlySerializedAs("category"), GameDataObjectProperty(typeof(DataCategory), "productCategories")]
        private DataCategory _category;

        [FormerlySerializedAs("ProductName")] public string productName;
        [GameDataObjectProperty(typeof(ProductDefinitionDataCategoryProvider))] public ProductDefinitionDataCategoryProvider categoryProvider;
        [GameDataObjectProperty(typeof(ProductTag))] public ProductTag[] tags;

        public Sprite icon;
        public SVGImporter.SVGAsset svgIcon;

        public GameObject visualRepresentation;

        public float demandModifier = 1f;
        [GameDataObjectProperty(typeof(Formula))] public Formula price;

        /// <summary>
        /// Returns this so that setup calls can be chained.
        /// </summary>
        public ProductDefinition SetVisualRepresentation(GameObject visualRepresentation)
        {
            this.visualRepresentation = visualRepresentation;
            return this;
        }

        public ProductDefinition SetIcon(Sprite icon)
        {
            this.icon = icon;
            return this;
        }

        public ProductCategory productCategory => category as ProductCategory;

        /// <summary>
        /// Built once, on the first tag query; later changes to the tags array are not seen by
        /// HasTag.
        /// </summary>
        private Tagsonomy<ProductTag> tagsonomy => _tagsonomy ?? (_tagsonomy = new Tagsonomy<ProductTag>(tags));

        public bool HasTag(ProductTag tag)
        {
            return tagsonomy.HasTag(tag);
        }

        /// <summary>
        /// Returns true on the first tag found and false for an empty list; the parameter hides the
        /// tags field.
        /// </summary>
        public bool HasAnyTag(IList<ProductTag> tags)
        {
            for (int i = 0; i < tags.Count; i++)
            {
                if (HasTag(tags[i])) 
                    return true;
            }

            return false;
        }

        public void OnGameDataLoaded()
        {
            AssetId = GetInstanceID();

            // With no provider the override becomes null, so category falls back to the serialized
            // _category.
            _categoryOverride = categoryProvider?.GetOverrideCategory(this);
            GameData.instance.UpdateAssetCategory(this);
        }

        public string groupName => category?.categoryGroupName;

        public int AssetId { get; private set; }

        public DataCategory category
        {
            // Uses Unity's object truth test, so the override applies only when it is non-null and
            // not destroyed. The setter writes only _category and so has no visible effect while
            // an override is present.
            get => _categoryOverride ? _categoryOverride : _category;
            set => _category = value;
        }
    }
}
