/*
 * Reasons a permit purchase can be denied, with NONE at 0.
 */
namespace ProjectAutomata
{
	public enum PermitPurchaseDeniedReason
	{
		NONE,
		OWNED_ALREADY,
		CANNOT_AFFORD,
		NO_HEADQUARTERS,
		ALREADY_TAKEN
	}
}
