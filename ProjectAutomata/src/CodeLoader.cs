using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using UnityEngine;

namespace ProjectAutomata {
    [RequireComponent(typeof(ModLoader))]
    public class CodeLoader : MonoBehaviour {
        private LazyComponentRef<ModLoader> _modLoader;

        /// <summary>
        /// Mod loader instance of the tree this loaded is in.
        /// </summary>
        public ModLoader modLoader => _modLoader.Get(this);

        private readonly List<Assembly> _loadedAssemblies = new List<Assembly>();

        public ReadOnlyList<Assembly> loadedAssemblies => new ReadOnlyList<Assembly>(_loadedAssemblies);

        /// <summary>
        /// Loads a DLL and checks it for mod types.
        /// </summary>
        /// <param name="path">Path to the DLL.</param>
        /// <param name="preAlloc">List to fill with mod types if not null.</param>
        /// <returns>List of mod types in the assembly.</returns>
        public List<Type> LoadDLL(string path, List<Type> preAlloc = null) {
            // When the caller passes null, a list is taken from the pool and ownership passes to
            // the caller.
            ListPool<Type>.GetIfNull(ref preAlloc);

            var assembly = Assembly.LoadFile(path);
            _loadedAssemblies.Add(assembly);

            foreach (var type in assembly.GetTypes()) {
                // Abstract Mod types also match this check, so callers see every type assignable
                // to Mod.
                if (typeof(Mod).IsAssignableFrom(type)) {
                    preAlloc.Add(type);
                }
            }

            // Both registries scan each assembly, so mod code can add its own content models and
            // asset loaders.
            ContentCreationModelRegistry.ScanAssembly(assembly);
            AssetLoaderRegistry.ScanAssembly(assembly);

            return preAlloc;
        }
    }
}
