/*
 * Covers a requested amount from a list of transport options by taking the cheapest first, in
 * whole vehicle loads. SolveTransport sorts the options by per-unit cost unless the constructor
 * said they arrive sorted. For each option it takes as many full vehicles as fit in the remaining
 * amount and that option's availability, recording the option index, vehicle count and added cost.
 * solutionSize is the amount actually covered, which can be less than requested.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class GreedyTransportSolver : TransportSolver
    {
        private bool _inputIsSorted;
        private List<TransportSolutionItem> _solution = new List<TransportSolutionItem>();
        private int _solutionSize;
        private float _solutionCost;

        public override ReadOnlyList<TransportSolutionItem> solution => new ReadOnlyList<TransportSolutionItem>(_solution);
        public override int solutionSize => _solutionSize;
        public override float solutionCost => _solutionCost;

        public GreedyTransportSolver(bool inputIsSorted)
        {
            _inputIsSorted = inputIsSorted;
        }

        public override void SolveTransport(int amount, List<TransportSoverInput> data)
        {
            _solutionSize = 0;
            _solutionCost = 0;

            if (!_inputIsSorted)
            {
                // The sort is in place, so the caller's list is reordered and solution indices
                // refer to the sorted order.
                data.Sort((sd1, sd2) => sd1.cost.CompareTo(sd2.cost));
            }

            int rest = amount;
            
            _solution.Clear();
            for (int i = 0; i < data.Count; i++)
            {
                var amountLeft = rest;
                var item = data[i];

                // Integer division rounds down to whole vehicles. For example, with 25 left and
                // vehicle size 10 at most 2 vehicles are taken, and the remaining 5 can only go to
                // a later option with smaller vehicles.
                var toTake = Mathf.Min(item.available, amountLeft / item.vehicleSize);

                if (toTake > 0)
                {
                    rest -= toTake * item.vehicleSize;
                    var newItem = new TransportSolutionItem()
                    {
                        index = i,
                        amount = toTake,
                    };

                    _solution.Add(newItem);
                    // cost is per unit, so 2 vehicles of size 10 at cost 1.5 add 30.
                    _solutionCost += item.cost * item.vehicleSize * toTake;
                }

                if (rest <= 0)
                    break;
            }

            // For example, amount 25 served only by size-10 vehicles leaves rest at 5, so
            // solutionSize is 20.
            _solutionSize = amount - rest;
        }
    }
}
