/*
 * Difficulty options. The base carries per-entry scoreModifiers, which ConfigurableOptionsUI sums
 * into the score and shows per entry. The generic form returns values by selection index, and the
 * concrete classes fix the value type for asset creation menus.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class DifficultyOption : NewGameOptionIndexable
    {
        /// <summary>
        /// Indexed like the option's entries. If this array is shorter, the UI skips or shows 0 for
        /// the missing entries.
        /// </summary>
        public float[] scoreModifiers;
        public float[] difficultyModifiers;
    }

    public class DifficultyOption<T> : DifficultyOption, INewGameOptionIndexable<T>
    {
        public T[] values;

        public override object GetObjectValue(int index)
        {
            return GetValue(index);
        }

        /// <summary>
        /// Throws IndexOutOfRangeException for an index outside values, including -1.
        /// </summary>
        public virtual T GetValue(int index)
        {
            return values[index];
        }
    }

    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/Difficulty/bool")]
    public class DifficultyOptionBool : DifficultyOption<bool>
    {
    }

    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/Difficulty/float")]
    public class DifficultyOptionFloat : DifficultyOption<float>
    {
    }

    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/Difficulty/int")]
    public class DifficultyOptionInt : DifficultyOption<int>
    {
    }

    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/Difficulty/PollutionIntensity")]
    public class DifficultyOptionPollutionIntensity : DifficultyOption<PollutionIntensity>
    {
    }

    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/Difficulty/WorldEventDifficultyValue")]
    public class DifficultyOptionWorldEventDifficultyValue : DifficultyOption<WorldEventDifficultyValue>
    {
    }
}
