/*
 * Configures a LogisticNetworkUser on top of the transport manager user settings. After
 * base._LoadData, it picks a payment handler and two fleets from the same object by index, then
 * resolves the graph icon as an SVG asset.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(LogisticNetworkUser))]
	public class CCCLogisticNetworUserModel : CCCTransportManagerUserModel<LogisticNetworkUser>
	{
		public int logisticPaymentHandler;
		public int logisticFleet;
		public int endpointFleet;
		public string graphIcon;

		protected override void _LoadData(LogisticNetworkUser component)
		{
			base._LoadData(component);
			component.logisticPaymentHandler = GetComponentByIndex<TransportRequestPaymentHandlerBehaviour>(component, this.logisticPaymentHandler);
			// Fleet indexes follow GetComponents order: logisticFleet 0 and endpointFleet 1 pick
			// the first and second JITVehicleFleet.
			component.logisticFleet = component.GetComponents<JITVehicleFleet>()[this.logisticFleet];
			component.endpointFleet = component.GetComponents<JITVehicleFleet>()[this.endpointFleet];
			component.graphIcon = ContentCreationUtil.ResolveAsset<SVGImporter.SVGAsset>(this.graphIcon);
		}
	}
}
