/*
 * Serializable binding data. A Key is a key code or an axis type with an optional modifier key,
 * and KeyCode.None or AxisType.None marks a part as unused.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [Serializable]
    public struct Key
    {
        public KeyCode keyCode;
        public AxisType axisType;
        public ModifierKey modifier;

        public KeyCode GetKeyCode()
        {
            return keyCode;
        }
    }

    [Serializable]
    public struct ModifierKey
    {
        public KeyCode keyCode;

        public KeyCode GetKeyCode()
        {
            return keyCode;
        }
    }
}
