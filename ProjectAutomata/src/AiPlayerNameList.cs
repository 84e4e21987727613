using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// ScriptableObject containing lists of names and suffixed to be
    /// used for generating AI names.
    /// </summary>
    [CreateAssetMenu(menuName = "Rise of Industry/AI/AI Player Name List")]
    public class AiPlayerNameList : ScriptableObject, IComparable<AiPlayerNameList>, IComparable
    {
        public string displayName;

        /// <summary>
        /// The UI order among other same-category name lists.
        /// </summary>
        public int uiOrder;

        /// <summary>
        /// The game module required to access this name list.
        /// </summary>
        public GameModule defaultModule;

        [NonLocalizedField]
        public List<string> names;

        [NonLocalizedField]
        public List<string> suffixes;

        /// <summary>
        /// Lists from the current game module sort first. Otherwise the order is by uiOrder.
        /// </summary>
        public int CompareTo(AiPlayerNameList other)
        {
            if (defaultModule != other.defaultModule)
            {
                if (defaultModule == CachedManagerBehaviour<GameModuleRepository>.instance.currentModule)
                {
                    return -1;
                }

                if (other.defaultModule == CachedManagerBehaviour<GameModuleRepository>.instance.currentModule)
                {
                    return 1;
                }
            }

            return uiOrder.CompareTo(other.uiOrder);
        }

        public int CompareTo(object obj)
        {
            if (obj is AiPlayerNameList list)
            {
                return CompareTo(list);
            }

            // Objects that are not name lists sort after this one.
            return 1;
        }
        /// <summary>
        /// Appends to the given lists without clearing them, so calling it twice duplicates the
        /// entries.
        /// </summary>
        public void LoadNames(List<string> names, List<string> suffixes)
        {
            names.AddRange(this.names);
            suffixes.AddRange(this.suffixes);
        }
    }
}
