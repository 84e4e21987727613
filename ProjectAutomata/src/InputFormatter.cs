/*
 * Turns bindings into display text. Key codes and axis types are looked up in two tables, and
 * anything not listed falls back to its enum name. Text formatting replaces each {button:Name}
 * placeholder with the current binding of the named button, asking InputManager for both the
 * lookup and the label.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace ProjectAutomata
{
    public class InputFormatter
    {
        /// <summary>
        /// Left and right variants share one label, so a binding shows "Ctrl" whichever side it
        /// names; KeyCode.None maps to an empty string.
        /// </summary>
        public Dictionary<KeyCode, string> keyStrings = new Dictionary<KeyCode, string>
        {
            {KeyCode.None, ""},
            {KeyCode.Alpha0, "0"},
            {KeyCode.Alpha1, "1"},
            {KeyCode.Alpha2, "2"},
            {KeyCode.Alpha3, "3"},
            {KeyCode.Alpha4, "4"},
            {KeyCode.Alpha5, "5"},
            {KeyCode.Alpha6, "6"},
            {KeyCode.Alpha7, "7"},
            {KeyCode.Alpha8, "8"},
            {KeyCode.Alpha9, "9"},
            {KeyCode.Mouse0, "LMB"},
            {KeyCode.Mouse1, "RMB"},
            {KeyCode.Mouse2, "MMB"},
            {KeyCode.LeftAlt, "Alt"},
            {KeyCode.RightAlt, "Alt"},
            {KeyCode.LeftShift, "Shift"},
            {KeyCode.RightShift, "Shift"},
            {KeyCode.LeftControl, "Ctrl"},
            {KeyCode.RightControl, "Ctrl"},
            {KeyCode.LeftCommand, "Command"},
            {KeyCode.RightCommand, "Command"},
            {KeyCode.UpArrow, "Up"},
            {KeyCode.DownArrow, "Down"},
            {KeyCode.RightArrow, "Right"},
            {KeyCode.LeftArrow, "Left"},
            {KeyCode.LeftBracket, "["},
            {KeyCode.RightBracket, "]"},
            {KeyCode.LeftParen, "("},
            {KeyCode.RightParen, ")"},
            {KeyCode.Plus, "+"},
            {KeyCode.KeypadPlus, "+"},
            {KeyCode.Minus, "-"},
            {KeyCode.KeypadMinus, "-"},
            {KeyCode.Ampersand, "&"},
            {KeyCode.BackQuote, "`"},
            {KeyCode.Comma, ","},
            {KeyCode.DoubleQuote, "\""},
            {KeyCode.Caret, "^"},
            {KeyCode.Dollar, "$"},
            {KeyCode.Equals, "="},
            {KeyCode.Exclaim, "!"},
            {KeyCode.Greater, ">"},
            {KeyCode.Less, "<"},
            {KeyCode.Hash, "#"},
            {KeyCode.Period, "."},
            {KeyCode.Slash, "/"},
            {KeyCode.Semicolon, ";"},
            {KeyCode.Underscore, "_"},
            {KeyCode.Question, "?"},
        };

        /// <summary>
        /// Axis types missing here show their enum name.
        /// </summary>
        public Dictionary<AxisType, string> axisStrings = new Dictionary<AxisType, string>
        {
            {AxisType.ScrollWheel, "Scroll Wheel"} // Only makes sense for axi we actually use.
        };


        /// <summary>
        /// An unlisted axis type, such as MouseX, returns its enum name, "MouseX".
        /// </summary>
        public string Format(AxisType axisType)
        {
            if (!axisStrings.TryGetValue(axisType, out var axisFormat))
                return axisType.ToString();
            return axisFormat;
        }

        /// <summary>
        /// An unlisted key returns its enum name, so KeyCode.F5 gives "F5" and KeyCode.A gives "A".
        /// </summary>
        public string Format(KeyCode keyCode)
        {
            if (!keyStrings.TryGetValue(keyCode, out var keyFormat))
                return keyCode.ToString();
            return keyFormat;
        }

        /// <summary>
        /// Text without placeholders comes back unchanged.
        /// </summary>
        public string Format(string text) =>
            buttonRegex.Replace(text, ReplaceButton);

        /// <summary>
        /// The lazy group stops at the first closing brace, so "{button:A} or {button:B}" gives two
        /// matches, A and B, not one match spanning both.
        /// </summary>
        private static Regex buttonRegex = new Regex(@"\{button:(.*?)\}", RegexOptions.Compiled);

        string ReplaceButton(Match match)
        {
            // An unknown name makes GetInputButton return null, which InputManager.ToString
            // renders as "Null".
            return InputManager.ToString(InputManager.instance.GetInputButton(match.Groups[1].Value));
        }
    }
}
