/*
 * Parses an SVG file's text into a vector image using the shared importer settings. The image is
 * named after the file without its extension.
 */
using System.Collections.Generic;
using System.IO;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
    [AssetLoader(fileEnding="svg")]
    public class SVGAssetLoader : IAssetLoader
    {
        public void Load(string file, List<Object> loadedAssets)
        {
            SVGAsset vectorImage = SVGAsset.Load(File.ReadAllText(file), SVGImporterSettings.Get);
            vectorImage.name = System.IO.Path.GetFileNameWithoutExtension(file);
            loadedAssets.Add(vectorImage);
        }
    }
}
