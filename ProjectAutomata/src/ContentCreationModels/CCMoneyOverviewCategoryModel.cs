/*
 * Fills a money overview category with its name, enum type and UI order, and turns its list of
 * bill category names into MoneyBillCategory assets.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(MoneyOverviewCategory))]
    public class CCMoneyOverviewCategoryModel : CCSingleSOModel<MoneyOverviewCategory>
    {
        public string                         displayName;
        
        /// <summary>
        /// The type is read from JSON by its enum member name.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public MoneyOverviewCategory.Type     type;
        
        public int                          uiOrder;
        public string[] billCategories;

        public override void LoadData()
        {
            obj.displayName       = this.displayName;
            obj.type              = this.type;
            obj.uiOrder           = this.uiOrder;
            // ToList copies the resolved sequence into a new List.
            obj.billCategories    = ContentCreationUtil.ResolveGameDataAssets<MoneyBillCategory>(this.billCategories).ToList();
        }
    }
}
