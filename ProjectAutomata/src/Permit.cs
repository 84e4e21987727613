/*
 * Holds a permit for a region. Its type supplies the network building, demolition and terraforming
 * rights, and the permit also records an owner and the amount paid. The region is fixed at
 * construction; the other fields can change.
 */
namespace ProjectAutomata
{
	public class Permit
	{
		public Region region
		{
			get;
		}

		public PermitType type
		{
			get;
			set;
		}

		public IActor owner
		{
			get;
			set;
		}

		public bool canBuildNetworks => type.canBuildNetworks;

		public bool canDemolishNetworks => type.canDemolishNetworks;

		public bool canTerraform => type.canTerraform;

		public int amountPaid
		{
			get;
			set;
		}

		public Permit(Region region, PermitType type)
		{
			this.region = region;
			this.type = type;
		}
	}
}
