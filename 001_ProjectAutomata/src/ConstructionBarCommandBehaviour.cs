namespace ProjectAutomata
{
	/// <summary>
	/// Explicit values leave 2 and 10 unassigned. The members after them keep their numbers, so
	/// inserting a member shifts every value that follows it.
	/// </summary>
	public enum ConstructionBarCommandBehaviour
	{
		CUSTOM_BEHAVIOUR,
		OPEN_ADMINISTRATIVE_BUILDINGS_MENU,
		/// <summary>
		/// Set to 3, so the value 2 stays free.
		/// </summary>
		OPEN_FACTORIES_MENU = 3,
		OPEN_FARMS_MENU,
		OPEN_GATHERERS_MENU,
		OPEN_LOGISTICS_MENU,
		OPEN_NETWORKS_MENU,
		OPEN_PROTOTYPE_FACILITIES_MENU,
		OPEN_TERRAFORMING_MENU,
		/// <summary>
		/// Set to 11, so the value 10 stays free.
		/// </summary>
		START_DEMOLISH_MODE = 11,
		START_EYEDROPPER_MODE,
		UNDO,
		OPEN_POLLUTION_MENU,
		OPEN_OVERPASSES_AND_TUNNELS_MENU,
		START_QUERY_TOOL,
		TOGGLE_BLUEPRINTS_MENU,
		OPEN_RESOURCE_NODES_MENU,
		OPEN_SHOPS_MENU,
		EDIT_MODE_PLACEHOLDER
	}
}
