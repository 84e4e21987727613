/*
 * Registers LogisticNetworkEndpoint using only the shared transport manager user settings.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(LogisticNetworkEndpoint))]
	public class CCCLogisticNetworkEndpointModel : CCCTransportManagerUserModel<LogisticNetworkEndpoint>
	{
	}
}
