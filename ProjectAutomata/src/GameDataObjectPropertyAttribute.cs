/*
 * Inspector property attribute that carries an optional data type and group name; GameModule's
 * theme field uses it with typeof(Theme).
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [Serializable]
    public class GameDataObjectPropertyAttribute : PropertyAttribute
    {
        public GameDataObjectPropertyAttribute(string groupName = null)
        {
            this.groupName = groupName;
        }

        public GameDataObjectPropertyAttribute(Type type, string groupName = null)
        {
            this.type = type;
            this.groupName = groupName;
        }

        public Type type { get; set; }
        public string groupName { get; set; }
    }
}
