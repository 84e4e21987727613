/*
 * Maps authored names and delay ranges onto a SettlementContractManager. The five sound names are
 * resolved with ResolveAsset<AudioEvent>. The contract generator and the icon prefab go through
 * ResolveGameDataAsset. The two month ranges are copied unchanged.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	/// <summary>
	/// The component's OnContractOffered field has no counterpart in this model, and validation is
	/// told not to report it.
	/// </summary>
	[CCMValidationSupressMissingFields(new[] { "OnContractOffered" })]
	[ContentCreationComponentModel(componentType = typeof(SettlementContractManager))]
	public class CCCSettlementContractManagerModel : ContentCreationComponentModel<SettlementContractManager>
	{
		public string contractOfferedEvent;
		public string contractAcceptedEvent;
		public string contractRejectedEvent;
		public string contractCompletedEvent;
		public string contractFailedEvent;
		public RangedInt regularContractDelayMonths;
		public RangedInt homeContractDelayMonths;
		public string contractGenerator;
		public string iconPrefab;

		#region implemented abstract members of ContentCreationComponentModel

		protected override void _LoadData(SettlementContractManager component)
		{
			// Sound events and game data use different resolvers, so moving a field from one group
			// to the other changes where its name is looked up.
			component.contractOfferedEvent = ContentCreationUtil.ResolveAsset<AudioEvent>(contractOfferedEvent);
			component.contractAcceptedEvent = ContentCreationUtil.ResolveAsset<AudioEvent>(contractAcceptedEvent);
			component.contractRejectedEvent = ContentCreationUtil.ResolveAsset<AudioEvent>(contractRejectedEvent);
			component.contractCompletedEvent = ContentCreationUtil.ResolveAsset<AudioEvent>(contractCompletedEvent);
			component.contractFailedEvent = ContentCreationUtil.ResolveAsset<AudioEvent>(contractFailedEvent);
			component.regularContractDelayMonths = regularContractDelayMonths;
			component.homeContractDelayMonths = homeContractDelayMonths;
			component.contractGenerator = ContentCreationUtil.ResolveGameDataAsset<ContractGenerator>(contractGenerator);
			component.iconPrefab = ContentCreationUtil.ResolveGameDataAsset<SettlementActionIcon>(iconPrefab);
		}

		#endregion
	}
}
