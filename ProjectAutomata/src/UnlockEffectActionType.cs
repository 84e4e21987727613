/*
 * Serializable unlock effect operations with explicit values 0 to 5: add or subtract, as amounts
 * or percentages, invoke a method, or apply a formula.
 */
using System;

namespace ProjectAutomata
{
    [Serializable]
    public enum UnlockEffectActionType
    {
        ADD = 0,
        SUBTRACT = 1,
        ADD_PERCENTAGE = 2,
        SUBTRACT_PERCENTAGE = 3,
        INVOKE_METHOD = 4,
        FORMULA = 5
    }
}
