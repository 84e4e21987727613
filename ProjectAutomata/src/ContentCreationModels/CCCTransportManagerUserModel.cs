/*
 * Generic base for models of TransportManagerUser components. It resolves the pathing and
 * reservation error names to TransportErrorType assets and stores pathingError as
 * cannotReachDestinationError. It then selects the payment handler by index among the object's
 * TransportRequestPaymentHandlerBehaviour components.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	public class CCCTransportManagerUserModel<T> : ContentCreationComponentModel<T> where T : TransportManagerUser
    {
        public string pathingError;
        public string reservationError;
        public int paymentHandler;

        protected override void _LoadData(T component)
        {
            component.cannotReachDestinationError = ContentCreationUtil.ResolveGameDataAsset<TransportErrorType>(pathingError);
            component.reservationError = ContentCreationUtil.ResolveGameDataAsset<TransportErrorType>(reservationError);
            component.paymentHandler = GetComponentByIndex<TransportRequestPaymentHandlerBehaviour>(component, paymentHandler);
        }
    }
}
