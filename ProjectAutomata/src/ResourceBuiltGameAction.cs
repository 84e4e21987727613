namespace ProjectAutomata
{
	/// <summary>
	/// A resource node was built.
	/// </summary>
	public class ResourceBuiltGameAction
	{
		/// <summary>
		/// The property is get-only and is set only in the constructor.
		/// </summary>
		public ResourceNode resource { get; }

		public ResourceBuiltGameAction(ResourceNode resource)
		{
			this.resource = resource;
		}
	}
}
