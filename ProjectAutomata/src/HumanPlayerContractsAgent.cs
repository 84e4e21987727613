/*
 * Extends contract completion for the human player. Before the base completion runs, a delivery
 * contract records a 0 or 1 stat, reports to analytics and shows a notification. The base call
 * comes last, so the global event and contractCompleted fire after the notification exists.
 */
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    /// <summary>
    /// A contracts agent specifically for the human player with extra functions attached.
    /// </summary>
    [SavegameEntityComponent]
    public class HumanPlayerContractsAgent : ContractsAgent
    {
        [GameDataObjectProperty(typeof(NotificationSpecification))]
        public NotificationSpecification contractCompletedSpec;

        [GameDataObjectProperty(typeof(NotificationSpecification))]
        public NotificationSpecification contractExpiredSpec;

        [FormerlySerializedAs("_completedContractsStat")]
        public Stat completedContractsStat;

        protected override void OnContractCompleted(Contract contract)
        {
            if (contract is DeliveryContract deliveryContract)
            {
                // The stat is set to 1 for a fulfilled delivery and 0 for an unfulfilled one. When
                // no stat is assigned, the null check skips it.
                completedContractsStat?.SetValue(deliveryContract.fulfilled ? 1 : 0);
                CachedManagerBehaviour<AnalyticsManager>.instance?.ContractCompleted(deliveryContract.fulfilled);
                // A fulfilled contract uses the completed spec, and any other uses the expired
                // spec. Both get the product's icon.
                var notificationSpec = deliveryContract.fulfilled ? contractCompletedSpec : contractExpiredSpec;
                var notification = NotificationManager.instance.AddNotification(notificationSpec, null, contract);
                notification.icon = deliveryContract.product.svgIcon;
            }

            base.OnContractCompleted(contract);
        }
    }

}
