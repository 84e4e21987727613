/*
 * Builds a StaticWorldEventData object from an event definition. LoadData copies the name,
 * description, resolved icon, type and timing. It then converts the easy, normal and hard
 * difficulty blocks through their Get methods. Each difficulty turns its effect list into runtime
 * WorldEventEffectData. Each effect converts its product, building, recipe and network filters,
 * resolving their name arrays to game data assets where the filter has them.
 */
using Newtonsoft.Json;
using ProjectAutomata;
using ProjectAutomata.ContentCreationModels;
using System.Collections.Generic;
using System.Linq;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(StaticWorldEventData))]
    public class CCWorldEventDataModel : CCSingleSOModel<StaticWorldEventData>
    {
        [CCMValidationFieldAlias("eventName")]
        public string displayName;
        public string description;
        [CCMValidationFieldAlias("icon")]
        public string svgIcon;
        public WorldEventType type = WorldEventType.Neutral;
        /// <summary>
        /// type defaults to Neutral and when to 0 if the definition omits them.
        /// </summary>
        public int when = 0;
        public WorldEventDataDifficulty easy;
        public WorldEventDataDifficulty normal;
        public WorldEventDataDifficulty hard;

        public override void LoadData()
        {
            obj.eventName = displayName;
            obj.description = description;
            obj.icon = ContentCreationUtil.ResolveAsset<SVGImporter.SVGAsset>(svgIcon);
            obj.type = type;
            obj.when = when;

            // easy, normal and hard are each dereferenced directly, so all three must be present
            // in the definition.
            obj.easy = easy.Get();
            obj.normal = normal.Get();
            obj.hard = hard.Get();
        }

        /// <summary>
        /// Empty root of the filter types. WorldEventNetworkFilter derives from it directly and so
        /// carries no amount.
        /// </summary>
        public class WorldEventEffectFilter
		{

		}

        /// <summary>
        /// Adds an amount that the JSON can give by enum name. The product, building and recipe
        /// filters inherit it and pass it through unchanged in their Get methods.
        /// </summary>
        public class WorldEventEffectFilterWithAmount : WorldEventEffectFilter
        {
            [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
            public WorldEventEffectFilterAmount amount;



        }

        /// <summary>
        /// Product filter. fromAll is copied, and the product, tag and category names are resolved
        /// to ProductDefinition, ProductTag and DataCategory assets and stored as arrays.
        /// </summary>
        public class WorldEventProductFilter : WorldEventEffectFilterWithAmount
        {
            public bool fromAll;
            public string[]fromProducts;
            public string[]fromTags;
            public string[]categoryRestrictions;

            public ProjectAutomata.WorldEventProductFilter Get()
            {
                return new ProjectAutomata.WorldEventProductFilter()
                {
                     fromAll = fromAll,
                     amount = amount,
                     categoryRestrictions = ContentCreationUtil.ResolveGameDataAssets<DataCategory>(categoryRestrictions).ToArray(),
                     fromProducts = ContentCreationUtil.ResolveGameDataAssets<ProductDefinition>(fromProducts).ToArray(),
                     fromTags = ContentCreationUtil.ResolveGameDataAssets<ProductTag>(fromTags).ToArray()
                };
            }
        }
        /// <summary>
        /// Building filter. Building names and tag names are resolved to Building and BuildingTag
        /// assets.
        /// </summary>
        public class WorldEventBuildingFilter : WorldEventEffectFilterWithAmount
        {
            public bool fromAll;
            public string[] fromBuildings;
            public string[] fromTags;

            public ProjectAutomata.WorldEventBuildingFilter Get()
            {
                return new ProjectAutomata.WorldEventBuildingFilter()
                {
                    fromAll = fromAll,
                    amount = amount,
                    fromBuildings = ContentCreationUtil.ResolveGameDataAssets<Building>(fromBuildings).ToArray(),
                    fromTags = ContentCreationUtil.ResolveGameDataAssets<BuildingTag>(fromTags).ToArray(),
                };
            }
        }
        /// <summary>
        /// Recipe filter. Recipe names are resolved to Recipe assets.
        /// </summary>
        public class WorldEventRecipeFilter : WorldEventEffectFilterWithAmount
        {
            public bool fromAll;
            public string[] fromRecipes;

            public ProjectAutomata.WorldEventRecipeFilter Get()
            {
                return new ProjectAutomata.WorldEventRecipeFilter()
                {
                    fromAll = fromAll,
                    amount = amount,
                    fromRecipes = ContentCreationUtil.ResolveGameDataAssets<Recipe>(fromRecipes).ToArray()
                };
            }
        }
        public class WorldEventNetworkFilter : WorldEventEffectFilter
        {
            /// <summary>
            /// Kept as a plain name and copied as it is, without resolving it to an asset.
            /// </summary>
            public string network;

            public ProjectAutomata.WorldEventNetworkFilter Get()
            {
                return new ProjectAutomata.WorldEventNetworkFilter()
                {
                    network = network
                };
            }
        }

        /// <summary>
        /// One effect of an event. type and whereFilter can be given by enum name, and modifier is
        /// copied as an integer.
        /// </summary>
        public class WorldEventEffectData
        {
            [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
            public WorldEventEffectType type;
            public int modifier;

            [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
            public WorldEventEffectWhereFilter whereFilter;
            public WorldEventProductFilter productFilter;
            public WorldEventBuildingFilter buildingFilter;
            public WorldEventRecipeFilter recipeFilter;
            public WorldEventNetworkFilter networkFilter;

            /// <summary>
            /// All four filters are converted every time; a filter left out of the JSON becomes an
            /// empty filter.
            /// </summary>
            public ProjectAutomata.WorldEventEffectData Get()
            {
                // A missing network filter is replaced directly by a default runtime filter. The
                // other three missing filters get an empty model that still goes through its own
                // Get.
                return new ProjectAutomata.WorldEventEffectData()
                {
                    type = type,
                    modifier = modifier,
                    whereFilter = whereFilter,
                    productFilter = (productFilter ?? new WorldEventProductFilter()).Get(),
                    buildingFilter = (buildingFilter ?? new WorldEventBuildingFilter()).Get(),
                    networkFilter = networkFilter?.Get() ?? new ProjectAutomata.WorldEventNetworkFilter(),
                    recipeFilter = (recipeFilter ?? new WorldEventRecipeFilter()).Get()
                };
            }
        }

        /// <summary>
        /// Settings for one difficulty level. Both duration bounds default to 1 when omitted.
        /// </summary>
        public class WorldEventDataDifficulty
        {

            public int durationMin = 1;
            public int durationMax = 1;

            public WorldEventEffectData[] effects;

            public ProjectAutomata.WorldEventDataDifficulty Get()
            {
                // effects is enumerated directly, so it must be present. An empty array gives an
                // empty list, and otherwise each effect is converted in order.
                return new ProjectAutomata.WorldEventDataDifficulty()
                {
                    durationMin = durationMin,
                    durationMax = durationMax,
                    effects = new List<ProjectAutomata.WorldEventEffectData>(effects.Select(x => x.Get()))
                };
            }
        }
    }
}
