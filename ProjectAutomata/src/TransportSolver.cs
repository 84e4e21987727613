/*
 * Contract for a solver that turns a required product amount and per-sender inputs into solution
 * items, a total size and a total cost.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public abstract class TransportSolver
    {
        #region Child Types

        /// <summary>
        /// index points into the input list given to SolveTransport; in SmartTransportSolver,
        /// amount counts vehicles.
        /// </summary>
        public struct TransportSolutionItem
        {
            public int index;
            public int amount;
        }

        public struct TransportSoverInput
        {
            public int vehicleSize;
            public int available;
            public float cost;
        }

        #endregion

        public abstract ReadOnlyList<TransportSolutionItem> solution { get; }
        public abstract int solutionSize { get; }
        public abstract float solutionCost { get; }

        public abstract void SolveTransport(int requiredAmount, List<TransportSoverInput> input);
    }
}
