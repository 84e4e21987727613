/*
 * Connectivity modes: Direct (0) or Diagonal (1).
 */
namespace ProjectAutomata
{
	public enum ConnectivityMode
	{
		Direct,
		Diagonal
	}
}
