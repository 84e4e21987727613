/*
 * Holds one expression string as a data asset, compiles it after game data loads, and evaluates it
 * against named variables. OnGameDataLoaded must run before any evaluation, because it builds the
 * delegate that EvaluateWithArguments calls. Evaluate borrows a case-insensitive dictionary from a
 * shared pool, lets a provider struct fill it, evaluates, and hands the dictionary back.
 */
using System;
using System.Collections.Generic;


using UnityEngine;

using Debug = UnityEngine.Debug;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Formula", menuName = "Rise of Industry/Formula")]
    [GameDataLoadedListener(int.MinValue)]
    public class Formula : ScriptableObject, IGameDataObject, IGameDataLoadedListener
    {
        [SerializeField]
        [GameDataObjectProperty(null)]
        public FormulaCategory _category;
        /// <summary>
        /// Shared by every Formula. The cleanup callback clears a dictionary, so keys from one
        /// provider never reach a later evaluation.
        /// </summary>
        private static ObjectPool<Dictionary<string, double>> _pool = new
            ObjectPool<Dictionary<string, double>>(MakeArgumetDictionary, CleanupArgumentDictionary);

        private Func<IDictionary<string, double>, double> _evaluateFunction;

        [TextArea]
        [NonLocalizedField]
        public string formula;

        public string groupName => null;
        public DataCategory category => _category;

        public double EvaluateWithArguments(IDictionary<string, double> arguments)
        {
            return _evaluateFunction(arguments);
        }

        public double Evaluate<TArgumentsProvider>(TArgumentsProvider argumentsProvider) where TArgumentsProvider : IFormulaArgumentsProvider
        {
            var dict = _pool.Get();

            argumentsProvider.GetFormulaArguments(dict);

            var result = EvaluateWithArguments(dict);

            _pool.Return(dict);

            return result;
        }

        public void OnGameDataLoaded()
        {
            try
            {
                // Build compiles the expression once, at load. A parse failure is logged with the
                // asset name and leaves _evaluateFunction unchanged.
                _evaluateFunction = CalculationEngine.instance.Build(formula);
            }
            catch (Exception e)
            {
                Debug.LogError("Error parsing formula '" + name + "'.");
                Debug.LogException(e);
            }
        }

        private static Dictionary<string, double> MakeArgumetDictionary()
        {
            // Ordinal ignore-case comparer: "recipeDays" and "RECIPEDAYS" address the same entry.
            return new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        }

        private static void CleanupArgumentDictionary(Dictionary<string, double> dict)
        {
            dict.Clear();
        }
    }
}
