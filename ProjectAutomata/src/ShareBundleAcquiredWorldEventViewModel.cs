/*
 * Shows a share bundle acquisition event whose description counts the bundles not held by
 * competitors. The camera does not move for this event.
 */
namespace ProjectAutomata
{
	public class ShareBundleAcquiredWorldEventViewModel : WorldEventViewModel
	{
		public ShareBundleAcquiredWorldEventViewModel(StaticWorldEvent worldEvent) : base(worldEvent) {}

		public override string eventDescription
		{
			get
			{
				if (string.IsNullOrEmpty(worldEvent?.data?.description))
				{
					return string.Empty;
				}

				// {0} is the total bundle count minus the bundles owned by competitors; for
				// example, 10 minus 3 gives 7.
				return string.Format(worldEvent.data.description, localPlayerSharesAgent.bundleCount - localPlayerSharesAgent.CountBundlesOwnedByCompetition());
			}
		}

		private CompanySharesAgent _localPlayerSharesAgent;
		private CompanySharesAgent localPlayerSharesAgent
		{
			get
			{
				if (_localPlayerSharesAgent != null)
				{
					return _localPlayerSharesAgent;
				}

				// The agent is looked up once from the active player and reused for the life of
				// this view model.
				_localPlayerSharesAgent = Player.activeActor.Get<CompanySharesAgent>();

				return _localPlayerSharesAgent;
			}
		}
		
		public override void MoveCamera() {}
	}
}
