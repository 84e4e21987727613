namespace ProjectAutomata
{
	/// <summary>
	/// Average wraps the Float and Int types.
	/// </summary>
	public enum StatType
	{
		Float,
		Int,
		Average		// To be used to wrap Float and Int
	}
}
