/*
 * Fills a notification specification from JSON. It resolves the category name to a
 * NotificationCategorySpecification and the icon to an SVG asset, copies the text and click
 * behaviour, and reads the priority by enum name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SVGImporter;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(NotificationSpecification))]
    public class CCNotificationSpecificationModel : CCSingleSOModel<NotificationSpecification>
    {
        public string category;
        public string description;
        public bool dismissWhenClicked;
        
        /// <summary>
        /// Alias for the icon field on the runtime object, which receives the resolved SVG.
        /// </summary>
        [CCMValidationFieldAlias("icon")]
        public string svgIcon;
        public string message;

        [JsonConverter(typeof(StringEnumConverter))]
        public NotificationPriority priority;
        
        public override void LoadData()
        {
            obj.category           = ContentCreationUtil.ResolveGameDataAsset<NotificationCategorySpecification>(this.category);
            obj.icon             = ContentCreationUtil.ResolveAsset<SVGAsset>(this.svgIcon);
            obj.description        = this.description;
            obj.dismissWhenClicked = this.dismissWhenClicked;
            obj.message            = this.message;
            obj.priority           = this.priority;
        }
    }
}
