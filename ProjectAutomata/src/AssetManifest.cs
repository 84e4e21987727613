using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Contain list of assets that is part asset-bundle.
    /// </summary>
    [CreateAssetMenu(menuName = "Rise of Industry/Asset Manifest")]
    public class AssetManifest : ScriptableObject
    {
        /// <summary>
        /// Asset types a manifest may list: audio clips, game objects and SVG assets.
        /// </summary>
        private static readonly List<Type> _allowedAssetTypes = new List<Type>()
        {
            typeof(AudioClip),
            typeof(GameObject),
            typeof(SVGImporter.SVGAsset),
        };

        /// <summary>
        /// When null, the manifest belongs to the base content and can always be loaded.
        /// </summary>
        public GameModule gameModule;

        /// <summary>
        /// List of assets that are contained by the manifest.
        /// </summary>
        [HideInInspector] public List<UnityEngine.Object> assets = new List<UnityEngine.Object>();
    }
}
