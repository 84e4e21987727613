/*
 * Asset holding the initial population ranges for generated settlements. The array is serialized
 * privately and exposed through a getter-only property.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Settlement Generator Config", menuName = "Rise of Industry/Settlements/Settlement Generator Config")]
    public class SettlementGeneratorConfig : ScriptableObject
    {
        [SerializeField] private SettlementPopulationRange[] _initialPopulation;
        public SettlementPopulationRange[] initialPopulation => _initialPopulation;
    }
}
