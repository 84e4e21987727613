/*
 * Names the MoneyAgent that pays the cost of a dispatch.
 */
namespace ProjectAutomata
{
	public interface IDefaultTransportRequestPaymentHandlerInfoProvider
	{
		MoneyAgent GetDispatchCostPayer();
	}
}
