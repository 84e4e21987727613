/*
 * Finds asset loader classes by reflection and maps each declared file extension, lowercased, to
 * one instance of that class. The first lookup clears the map and scans this class's own assembly.
 * Extra assemblies should therefore be passed to ScanAssembly only after that first lookup.
 * GetLoadOrder reads the order value from the attribute of whichever loader serves a file's
 * extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace ProjectAutomata
{
    public static class AssetLoaderRegistry
    {
        private static bool _isInitialized = false;

        private static Dictionary<string, IAssetLoader> assetLoaders = new Dictionary<string, IAssetLoader>();

        private static HashSet<Assembly> scannedAssemblies = new HashSet<Assembly>();

        private static void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }
            
            _Initialize();
            _isInitialized = true;
        }

        private static void _Initialize()
        {
            assetLoaders.Clear();
            ScanAssembly(typeof(AssetLoaderRegistry).Assembly);
        }

        public static void ScanAssembly(Assembly asm)
        {
            foreach (var type in asm.GetTypes())
            {
                if (typeof(IAssetLoader).IsAssignableFrom(type))
                {
                    var attr = ReflectionHelper.GetAttribute(type, typeof(AssetLoaderAttribute)) as AssetLoaderAttribute;
                    // Types without the attribute are ignored. Two loaders declaring the same
                    // extension in any letter case make Dictionary.Add throw. Each loader needs a
                    // public parameterless constructor for Activator.
                    if (attr != null)
                        assetLoaders.Add(attr.fileEnding.ToLower(), Activator.CreateInstance(type) as IAssetLoader);
                }
            }
        }

        public static int GetLoadOrder(string file)
        {
            Initialize();
            // For example, "maps/a.World" gives ".World", then "World", which GetLoaderFor
            // lowercases. The extension must have a registered loader, because a null loader here
            // throws on GetType.
            return (ReflectionHelper.GetAttribute(GetLoaderFor(System.IO.Path.GetExtension(file).Replace(".", "")).GetType(), typeof(AssetLoaderAttribute)) as AssetLoaderAttribute).order;
        }

        public static IAssetLoader GetLoaderFor(string fileEnding)
        {
            Initialize();
            IAssetLoader loader = null;
            if (assetLoaders.TryGetValue(fileEnding.ToLower(), out loader))
            {
                return loader;
            }
            return null;
        }
    }
}
