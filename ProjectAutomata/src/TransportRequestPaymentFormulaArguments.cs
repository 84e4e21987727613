/*
 * Carries the four numbers a dispatch-cost formula is evaluated with and writes them into the
 * argument dictionary under the names distance, productAmount, actor and difficulty. The actor
 * field holds the origin owner's vehicle dispatch cost modifier, as filled in by
 * TransportRequestPaymentHandlerBehaviour.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public struct TransportRequestPaymentFormulaArguments : IFormulaArgumentsProvider
    {
        public int distance;
        public int productAmount;
        public float actor;
        public float difficulty;

        public TransportRequestPaymentFormulaArguments(int distance, int productAmount, float actor, float difficulty)
        {
            this.distance = distance;
            this.productAmount = productAmount;
            this.actor = actor;
            this.difficulty = difficulty;
        }

        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            // Any existing entries with these keys are overwritten; the int fields are widened to
            // double.
            arguments["distance"] = distance;
            arguments["productAmount"] = productAmount;
            arguments["actor"] = actor;
            arguments["difficulty"] = difficulty;
        }
    }
}
