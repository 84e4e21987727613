/*
 * Formats one delivery target's progress as "name - delivered / amount" and passes it through the
 * checker's GetFullStatusString. SetProductTarget must be called first. Until then, or without a
 * checker, the status is an empty string.
 */
using System.Text;

namespace ProjectAutomata
{
    public class WorldEventObjectiveStatusSettlementDelivery : WorldEventObjectiveStatusViewModelBase
    {
        private ObjectiveProductTarget _productTarget;
        private string _defaultTargetName;

        /// <summary>
        /// Reused on every read and cleared each time, so reading the status does not create a new
        /// builder.
        /// </summary>
        private StringBuilder _statusDetailsBuilder = new StringBuilder();

        public void SetProductTarget(ObjectiveProductTarget productTarget, string defaultTargetName)
        {
            _defaultTargetName = defaultTargetName;
            _productTarget = productTarget;
        }

        public override string currentStatus 
        { 
            get
            {
                if (checker == null || _productTarget == null)
                {
                    return string.Empty;
                }

                // The delivered count cannot pass the target amount, because OnTargetStoragePut
                // only adds amounts that fit. A target with no name falls back to the default
                // name.
                int deliveries = checker.GetDeliveries(_worldEvent, _productTarget);
                _statusDetailsBuilder.Clear();

                if (string.IsNullOrEmpty(_productTarget.targetName))
                {
                    _statusDetailsBuilder.Append(_defaultTargetName);
                }
                else
                {
                    _statusDetailsBuilder.Append(_productTarget.targetName);
                }

                _statusDetailsBuilder.Append($" - {deliveries} / {_productTarget.amount}");
                return checker.GetFullStatusString(_statusDetailsBuilder.ToString());
            }
        }

        public WorldEventObjectiveCheckerSettlementDelivery checker => GetChecker<WorldEventObjectiveCheckerSettlementDelivery>();

        public WorldEventObjectiveStatusSettlementDelivery(DynamicWorldEvent worldEvent) : base(worldEvent)
        {
        }
    }
}
