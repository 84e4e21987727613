/*
 * Alternate key codes that InputManager.IsDown also accepts for a bound key. Left and right
 * modifiers stand in for each other, and keypad plus and minus pair with the main-row keys.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class InputEquivalent
    {
        /// <summary>
        /// Only one hop is followed, so pairs are not all mutual: a binding on Equals also fires
        /// for KeypadPlus, but a binding on KeypadPlus fires for Plus and not for Equals.
        /// </summary>
        public static Dictionary<KeyCode, KeyCode> equivalent = new Dictionary<KeyCode, KeyCode>
        {
            [KeyCode.LeftAlt] = KeyCode.RightAlt,
            [KeyCode.RightAlt] = KeyCode.LeftAlt,
            [KeyCode.LeftShift] = KeyCode.RightShift,
            [KeyCode.RightShift] = KeyCode.LeftShift,
            [KeyCode.LeftControl] = KeyCode.RightControl,
            [KeyCode.RightControl] = KeyCode.LeftControl,
            [KeyCode.LeftCommand] = KeyCode.RightCommand,
            [KeyCode.RightCommand] = KeyCode.LeftCommand,
            [KeyCode.RightApple] = KeyCode.LeftApple,
            [KeyCode.LeftApple] = KeyCode.RightApple,
            [KeyCode.Equals] = KeyCode.KeypadPlus,
            [KeyCode.KeypadPlus] = KeyCode.Plus,
            [KeyCode.Plus] = KeyCode.KeypadPlus,
            [KeyCode.Minus] = KeyCode.KeypadMinus,
            [KeyCode.KeypadMinus] = KeyCode.Minus,
        };
    }
}
