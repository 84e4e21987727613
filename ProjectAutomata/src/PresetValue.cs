/*
 * One preset setting, giving the value index a preset assigns to one indexable option.
 * ImportPresetValues groups these by preset, and ApplyPreset skips negative indices.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/Preset Value")]
    public class PresetValue : ScriptableObject
    {
        [GameDataObjectProperty(typeof(Preset))]
        public Preset preset;

        [GameDataObjectProperty(typeof(NewGameOptionIndexable))]
        public NewGameOptionIndexable option;

        public int valueIndex;
    }
}
