using UnityEngine;

namespace ProjectAutomata {
    /// <summary>
    /// Base class for mod entry points; CodeLoader collects every type assignable to it.
    /// </summary>
    public abstract class Mod : MonoBehaviour {
        private LazyComponentRef<ModLoader> _modLoader;

        /// <summary>
        /// Mod loader instance of the tree this loaded is in.
        /// </summary>
        public ModLoader modLoader => _modLoader.Get(this);

        /// <summary>
        /// Called after the mod was loaded.
        /// </summary>
        public virtual void OnModWasLoaded() { }

        /// <summary>
        /// Called after all mods have loaded.
        /// </summary>
        public virtual void OnAllModsLoaded() { }
    }

    /// <summary>
    /// Description of a mod: name, author, version and the mods it depends on.
    /// </summary>
    public class ModDesc {
        public string   author;
        public string   name;
        public string   description;
        public int      version;
        public string   versionString;
        public string[] dependencies;
    }
}
