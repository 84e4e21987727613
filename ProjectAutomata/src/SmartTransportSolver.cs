/*
 * Chooses which vehicles to send by solving a 0/1 knapsack over product units. ProcessInput
 * expands each input's available vehicle count into one item per vehicle, keeping at most
 * MAX_VEHICLES items in input order, and records the largest whole cost for scoring. SolveKnapsack
 * fills _solutionMatrix with a capacity equal to the required amount, capped at MAX_PRODUCT. Items
 * are weighted by vehicle size, and cheaper vehicles score higher. UnwrapSolution walks the table
 * back to count the chosen vehicles per input index, and SolveTransport turns those counts into
 * solution items.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class SmartTransportSolver : TransportSolver
    {
        #region Child Types

        private struct ProcessedInput
        {
            /// <summary>
            /// Shared by every item and reset in ProcessInput, so value only makes sense for the
            /// current solve.
            /// </summary>
            public static int maxCost = 0;

            public const int ACCURACY = 100;
            public int originalIndex;
            public int size;
            public float cost;

            /// <summary>
            /// Cost of one whole vehicle, rounded down; e.g. size 5 at cost 2.4 gives 12.
            /// </summary>
            public int vehicleCost => Mathf.FloorToInt(size * cost);
            /// <summary>
            /// Higher for cheaper items: maxCost / cost × size × ACCURACY, rounded down; e.g.
            /// maxCost 10, cost 2 and size 5 give 2500. ACCURACY keeps small cost differences from
            /// vanishing in the rounding.
            /// </summary>
            public int value => Mathf.FloorToInt(maxCost / cost * size * ACCURACY);
        }

        #endregion

        private const int MAX_VEHICLES = 50;
        private const int MAX_PRODUCT = 100;

        private List<TransportSolutionItem> _solution = new List<TransportSolutionItem>();
        private int _solutionSize;
        private float _solutionCost;

        private Dictionary<int, int> _solutionMapping = new Dictionary<int, int>();

        private List<ProcessedInput> _processedInput = new List<ProcessedInput>();
        /// <summary>
        /// Preallocated (MAX_VEHICLES + 1) × (MAX_PRODUCT + 1) table; row i, column j holds the
        /// best value using the first i items within j units.
        /// </summary>
        private int[][] _solutionMatrix;

        /// <summary>
        /// Wraps the internal list, whose contents change on the next SolveTransport.
        /// </summary>
        public override ReadOnlyList<TransportSolutionItem> solution => new ReadOnlyList<TransportSolutionItem>(_solution);
        public override int solutionSize => _solutionSize;
        public override float solutionCost => _solutionCost;

        public SmartTransportSolver()
        {
            _solutionMatrix = new int[MAX_VEHICLES + 1][];
            for (int i = 0; i <= MAX_VEHICLES; i++)
            {
                _solutionMatrix[i] = new int[MAX_PRODUCT + 1];
            }
        }

        public override void SolveTransport(int requiredAmount, List<TransportSoverInput> input)
        {
            _solution.Clear();
            _solutionCost = 0;
            _solutionSize = 0;

            if (input.Count == 0)
            {
                return;
            }

            // Larger requests are solved for MAX_PRODUCT only, so solutionSize never exceeds it.
            requiredAmount = Mathf.Min(requiredAmount, MAX_PRODUCT);

            ProcessInput(input, _processedInput);
            SolveKnapsack(requiredAmount, _processedInput, ref _solutionMatrix);
            UnwrapSolution(requiredAmount, _solutionMatrix, _processedInput, _solutionMapping, out _solutionCost, out _solutionSize);

            foreach (var entry in _solutionMapping)
            {
                _solution.Add(new TransportSolutionItem()
                {
                    amount = entry.Value,
                    index = entry.Key
                });
            }
        }

        private void ProcessInput(List<TransportSoverInput> input, List<ProcessedInput> processedInput)
        {
            processedInput.Clear();
            ProcessedInput.maxCost = 0;

            for (int i = 0; i < input.Count; i++)
            {
                ProcessedInput.maxCost = Mathf.Max(ProcessedInput.maxCost, Mathf.FloorToInt(input[i].cost));

                for (int j = 0; j < input[i].available; j++)
                {
                    processedInput.Add(new ProcessedInput()
                    {
                        originalIndex = i,
                        cost = input[i].cost,
                        size = input[i].vehicleSize
                    });

                    // Vehicles beyond MAX_VEHICLES are dropped, so later inputs can end up with no
                    // items at all.
                    if (processedInput.Count == MAX_VEHICLES) return;
                }
            }
        }
        /// <summary>
        /// Row-by-row 0/1 knapsack: an item larger than j cannot be taken; otherwise the better of
        /// skipping it or adding its value to the best fit of the remaining capacity is kept.
        /// </summary>
        private void SolveKnapsack(int knapsackSize, List<ProcessedInput> input, ref int[][] matrix)
        {
            for (int i = 0; i <= input.Count; i++)
            {
                for (int j = 0; j <= knapsackSize; j++)
                {
                    if (i == 0 || j == 0)
                    {
                        matrix[i][j] = 0;
                    }
                    else if (input[i - 1].size > j)
                    {
                        matrix[i][j] = matrix[i - 1][j];
                    }
                    else
                    {
                        matrix[i][j] = Mathf.Max(matrix[i - 1][j], matrix[i - 1][j - input[i - 1].size] + input[i - 1].value);
                    }
                }
            }
        }

        /// <summary>
        /// Walks back from the last row: if the value equals the row above, item i-1 was skipped;
        /// otherwise it was taken, so its value and size are removed and one vehicle is counted for
        /// its original index. solutionAmount is the capacity actually used.
        /// </summary>
        private void UnwrapSolution(int requiredAmount, int[][] matrix, List<ProcessedInput> input, Dictionary<int, int> mapping, out float solutionCost, out int solutionAmount)
        {
            mapping.Clear();
            solutionCost = 0;
            solutionAmount = 0;

            var currentCost = matrix[input.Count][requiredAmount];
            var currentSize = requiredAmount;

            for (int i = input.Count; i >= 0 && currentCost > 0; i--)
            {
                if (i > 0 && currentCost == matrix[i - 1][currentSize])
                    continue;

                var currentInput = input[i - 1];

                currentCost -= input[i - 1].value;
                solutionCost += currentInput.vehicleCost;
                currentSize -= currentInput.size;

                mapping[currentInput.originalIndex] = mapping.GetSafe(currentInput.originalIndex, 0) + 1;

                if(i == 0 && currentCost > 0)
                {
                    UnityEngine.Debug.LogError("Error unwrapping knapsack solution");
                }
            }
            solutionAmount = requiredAmount - currentSize;
        }
    }
}
