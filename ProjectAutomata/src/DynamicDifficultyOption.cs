/*
 * Difficulty option whose entries are all GameData assets of type T. They are loaded by
 * Initialize, which ConfigurableOptionsUI calls before building the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class DynamicDifficultyOption<T> : DifficultyOption<T>, IDynamicNewGameOption, IDisposable
        where T : UnityEngine.Object
    {
        private readonly List<T> _assets = new List<T>();
        public abstract string GetAssetName(T asset);

        public void Initialize()
        {
            _assets.Clear();

            GameData.instance.GetAssets(_assets);
            // Uses T's default comparer, so T must be comparable. For Preset this gives descending
            // uiOrder, the same order ImportPresetValues uses.
            _assets.Sort();

            valueNames = _assets.Select(GetAssetName).ToArray();
        }

        public void Dispose()
        {
            _assets.Clear();
        }

        /// <summary>
        /// Returns the asset itself, not an entry of values, and works only after Initialize.
        /// </summary>
        public override object GetObjectValue(int index)
        {
            return _assets[index];
        }
    }

    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/Difficulty/Dynamic (preset)")]
    public class DynamicDifficultyOptionPreset : DynamicDifficultyOption<Preset>
    {
        public override string GetAssetName(Preset asset)
        {
            return asset.displayName;
        }
    }
}
