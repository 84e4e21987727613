namespace ProjectAutomata
{
	/// <summary>
	/// Direction of a price: stable, going up or going down.
	/// </summary>
	public enum PriceTrend
	{
		STABLE, GOING_UP, GOING_DOWN
	}
}
