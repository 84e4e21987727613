using System.Linq;

using UnityEngine;

namespace ProjectAutomata {
    /// <summary>
    /// Used in order to preview filenames in editor before scene is loaded (which removes the filenames)
    /// </summary>
    public class GameDataDebug : MonoBehaviour {
        public Object[] objects;

        /// <summary>
        /// Runs every frame, so the array always reflects the current asset list, keeping only
        /// exact ProductDefinition types and not subclasses.
        /// </summary>
        private void Update() {
            objects = GameData.instance.assets.Where(o => o.GetType() == typeof(ProductDefinition)).ToArray();
        }
    }
}
