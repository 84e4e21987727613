/*
 * Formats one product target's progress for a generation objective as "name - generated / amount"
 * and passes it through the checker's GetFullStatusString. SetProductTarget must be called first.
 * Until then, or without a checker, the status is an empty string.
 */
using System.Text;
using UnityEngine;

namespace ProjectAutomata
{
    public class WorldEventObjectiveStatusProductGeneration : WorldEventObjectiveStatusViewModelBase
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

                int generatedAmount = checker.GetGeneratedProduct(worldEvent, _productTarget);
                _statusDetailsBuilder.Clear();

                // A target with no name of its own shows the default name given to
                // SetProductTarget. The checker clamps generated counts, so the number shown never
                // exceeds the amount.
                if (string.IsNullOrEmpty(_productTarget.targetName))
                {
                    _statusDetailsBuilder.Append(_defaultTargetName);
                }
                else
                {
                    _statusDetailsBuilder.Append(_productTarget.targetName);
                }

                _statusDetailsBuilder.Append($" - {generatedAmount} / {_productTarget.amount}");
                return checker.GetFullStatusString(_statusDetailsBuilder.ToString());
            }
        }

        public WorldEventObjectiveCheckerProductGeneration checker => GetChecker<WorldEventObjectiveCheckerProductGeneration>();

        public WorldEventObjectiveStatusProductGeneration(DynamicWorldEvent worldEvent) : base(worldEvent)
        {
        }
    }
}
