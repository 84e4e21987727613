/*
 * Sets a notification category's name from displayName, which its alias ties to categoryName.
 * Notification specifications refer to such categories by name.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(NotificationCategorySpecification))]
    public class CCNotificationCategorySpecificationModel : CCSingleSOModel<NotificationCategorySpecification>
    {
        [CCMValidationFieldAlias("categoryName")]
        public string displayName;
        
        public override void LoadData()
        {
            obj.categoryName = this.displayName;
        }

    }
}
