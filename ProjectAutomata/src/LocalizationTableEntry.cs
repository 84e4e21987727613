/*
 * Pairs a Unity object to localize with the key a localizer assigned it and an optional key group.
 * GetExportedKeys copies that group onto each exported key.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ProjectAutomata
{
    [Serializable]
    public class LocalizationTableEntry
    {
        public string key;
        public Object target;
        public string keyGroup;

        public LocalizationTableEntry(string key, Object target, string keyGroup = null)
        {
            this.key = key;
            this.target = target;
            this.keyGroup = keyGroup;
        }
    }
}
