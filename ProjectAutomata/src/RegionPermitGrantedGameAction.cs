namespace ProjectAutomata
{
	/// <summary>
	/// A permit to create a new settlement in a region was granted.
	/// </summary>
	public class RegionPermitGrantedGameAction
	{
		private Region _region;

		/// <summary>
		/// This holds the region the permit was granted for.
		/// </summary>
		public RegionPermitGrantedGameAction(Region region)
		{
			_region = region;
		}
	}
}
