/*
 * Resolves the notification name of a TransportErrorType entity model to a
 * NotificationSpecification asset and assigns it to obj in LoadData.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType=typeof(TransportErrorType))]
	public class CCTransportErrorTypeModel : CCSingleSOModel<TransportErrorType>
	{
		public string notification;

		public override void LoadData() {
			obj.notification = ContentCreationUtil.ResolveGameDataAsset<NotificationSpecification>(notification);
		}
	}
}
